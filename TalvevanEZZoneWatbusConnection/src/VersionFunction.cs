/*
 * Requests the Watbus version from a zone with a caller-chosen options byte. ProcessResponse turns
 * the reply or a timeout into a pooled status and passes bytes 2 to 4 of the packet to the
 * VersionResponse delegate as major version, minor version and options.
 */
using System;

namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// Get the Watbus Version
    /// </summary>
    internal class VersionFunction : BaseValueFunction
    {
        internal VersionFunction(IWatbusLink link, WatbusConnection connection)
            : base(link, connection) { }

        internal void AsyncGet(DeviceType deviceType, int zoneId, byte options, VersionResponse response)
        {
            byte watbusFunctionCode = (byte)0x1;
            byte watbusSubFunction = (byte)0x1;

            byte[] writebuffer = new byte[] { watbusFunctionCode, watbusSubFunction, options };

            // Registered under option 0, whatever options byte was sent, so the reply is matched
            // on the sub-function alone.
            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, writebuffer, connection.RegisterCallback(watbusSubFunction, 0, response));
        }


        /// <summary>
        /// Copies the status into the instance fields and releases waitForCompletion; the version
        /// bytes are not kept.
        /// </summary>
        private void ResponseHandler(byte MajorVersion, byte MinorVersion, byte Options, CallbackStatusInfo statusInfo)
        {
            callbackStatus.Status = statusInfo.Status;
            callbackStatus.Message = statusInfo.Message;

            // Tell the sync request process that we're done
            waitForCompletion.Set();
        }

        internal void ProcessResponse(int packetLength, byte[] packet, ResponseData originalRequest, bool timeout)
        {
            CallbackStatusInfo callbackStatus = BaseFunction.callbackStatusPool.Get();
            // Set first as a default; each branch below assigns the final status.
            callbackStatus.Status = CallbackStatus.CompletedSuccessfully;

            if (!timeout)
            {
                byte watbusFunction = packet[BaseFunction.FUNCTION];
                // Only the function byte is compared with the request, and no length check is made
                // before bytes 2 to 4 are read.
                if (watbusFunction == originalRequest.WatbusFunction)
                {
                    callbackStatus.Status = CallbackStatus.CompletedSuccessfully;
                }
                else
                {
                    callbackStatus.Status = CallbackStatus.CompletedException;
                    if (watbusFunction >= BaseFunction.EXCEPTION_RESPONSE)
                    {
                        callbackStatus.Message = String.Format("Exception response in ProcessGetValueResponse, code: {0}", watbusFunction);
                    }
                    else // incorrect watbusFunction code
                    {
                        callbackStatus.Message = String.Format("Unexpected Function code: got: {0}, expected: {1}", watbusFunction, originalRequest.WatbusFunction);
                    }
                }
            }
            else // timeout
            {
                callbackStatus.Status = CallbackStatus.Incomplete;
                callbackStatus.Message = "Time out";
            }

            // Call the delegate to respond to the request
            VersionResponse theDelegate = (VersionResponse)originalRequest.ResponseHandler;
            try
            {
                // Bytes 2, 3 and 4 are passed on every path, whatever the status.
                theDelegate(packet[2], packet[3], packet[4], callbackStatus);
            }
            catch (Exception ex)
            {
                // Handler exceptions are caught so that the status below is always returned to the
                // pool.
                DebugException(ex);
            }

            // return the callbackStatus to the pool
            BaseFunction.callbackStatusPool.Free(callbackStatus);
        }
    }
}
