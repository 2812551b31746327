using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
    #region Get Classes Function

    /// <summary>
    /// Implements the Watbus Get Classes request and response
    /// </summary>
    internal class GetClassesFunction : BaseValueFunction
    {
        /// <summary>
        /// If a synchronous function is used, this property will hold the information returned in the response
        /// </summary>
        private Dictionary<int, WatbusAttributes> myWatbusAttributes;

        internal GetClassesFunction(IWatbusLink link, WatbusConnection connection)
            : base(link, connection) { }

        /// <summary>
        /// Sends the four-byte request: function, sub-function, class, instance. The reply reaches
        /// response through the callback registered under the sub-function.
        /// </summary>
        internal void AsyncGet(DeviceType deviceType, int zoneId, int classId, int instanceId, eTemperatureUnits temperatureUnits, GetAllValueResponse response)
        {
            // Member id is passed as 1 because the whole class is requested.
            PerformRangeChecks("GetClass", zoneId, classId, instanceId, 1);

            byte WatbusFunctionCode = 0x1;
            byte WatbusSubFunction = 0x05;
            byte WatbusOption = 0x00;
            // 0x05 selects native units and 0x15 Celsius. The initial 0x05 is always replaced here
            // or the call throws.
            switch (temperatureUnits)
            {
                case eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE:
                    WatbusSubFunction = 0x05;
                    break;
                case eTemperatureUnits.eTEMPERATURE_UNITS_CELSIUS:
                    WatbusSubFunction = 0x15;
                    break;
                default:
                    throw new NotImplementedException(String.Format("Temperature units {0} not implemented", temperatureUnits));
            }

            byte[] writebuffer = new byte[] { WatbusFunctionCode, WatbusSubFunction, (byte)classId, (byte)instanceId };
            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, writebuffer, connection.RegisterCallback(WatbusSubFunction, WatbusOption, response));
        }

        /// <summary>
        /// Request a Class, wait for the response, and return the attribute members of the specified class
        /// </summary>
        /// <remarks>Use this in a test situation or by a utility and not by an application</remarks>
        internal Dictionary<int, WatbusAttributes> SyncGet(DeviceType deviceType, int zoneId, int classId, int instanceId, eTemperatureUnits temperatureUnits)
        {
            // A reply that came after an earlier call timed out left the handle set.
            waitForCompletion.Reset();
            // Cleared so a failed call never returns an earlier call's result.
            myWatbusAttributes = null;

            // Exceptions from the range check or from sending are rethrown unchanged, before any
            // wait starts.
            try
            {
                this.AsyncGet(deviceType, zoneId, classId, instanceId, temperatureUnits, new GetAllValueResponse(ResponseHandler));
            }
            catch
            {
                throw;
            }

            // Wait for the callback
            bool callbackReceived = waitForCompletion.WaitOne(WAIT_FOR_TIMEOUT);
            // A timeout becomes an ApplicationException that reports whether the connection is
            // open.
            if (callbackReceived == false)
            {
                throw new System.ApplicationException("timed out on response. Connection.IsOpen == " + connection.IsOpen().ToString());
            }

            if (CallbackStatus.CompletedSuccessfully == callbackStatus.Status)
                return (myWatbusAttributes);
            else
                throw new System.ApplicationException(callbackStatus.Message);
        }

        /// <summary>
        /// Handle the Synchronous Response
        /// </summary>
        private void ResponseHandler(DeviceType deviceType, int zoneId, Dictionary<int, WatbusAttributes> memberCollection, CallbackStatusInfo statusInfo)
        {
            callbackStatus.Status = statusInfo.Status;
            callbackStatus.Message = statusInfo.Message;

            if (CallbackStatus.CompletedSuccessfully == statusInfo.Status)
            {
                // A new dictionary of copies is built because ProcessResponse clears allMembers and
                // returns its attributes to the pool once this handler returns.
                myWatbusAttributes = new Dictionary<int, WatbusAttributes>();
                foreach (KeyValuePair<int, WatbusAttributes> member in memberCollection)
                {
                    myWatbusAttributes.Add(member.Key, new WatbusAttributes(member.Value));
                }
            }
            // Tell the sync request process that we're done
            waitForCompletion.Set();

            // The Dictionary will be cleared and the WatbusAttributes will be returned to the pool below
        }

        /// <summary>
        /// Decodes a Get Classes reply: byte 1 function, 2 class, 3 instance, 4 member count, then
        /// per member an id byte and its encoded value. The handler is called exactly once, then
        /// pooled objects are returned.
        /// </summary>
        internal void ProcessResponse(DeviceType deviceType, int zoneId, int packetLength, byte[] packet, ResponseData originalRequest, bool timeout)
        {
            CallbackStatusInfo callbackStatus = BaseFunction.callbackStatusPool.Get();

            // To return all of the attributes
            Dictionary<int, WatbusAttributes> allMembers = new Dictionary<int, WatbusAttributes>();

            // On timeout the packet is never read.
            if (!timeout)
            {
                byte watbusFunction = packet[BaseFunction.FUNCTION];
                // A reply echoing the request's function is a normal reply. Codes of 0x50 and
                // above are reported as device exception responses.
                if (watbusFunction == originalRequest.WatbusFunction)
                {
                    // Five bytes are needed to reach the member count.
                    if (packetLength >= 5)
                    {
                        callbackStatus.Status = CallbackStatus.CompletedSuccessfully;
                        // Process data here
                        int classId = packet[2];
                        int instance = packet[3];
                        int numberOfmembers = packet[4];
                        // DecodeMemberValue advances nextPosition past each value, so members are
                        // read strictly in order.
                        int nextPosition = 5;
                        for (int memberCounter = 0; memberCounter < numberOfmembers; memberCounter++)
                        {
                            // Pooled objects are returned at the end of this method, after the
                            // handler has run.
                            WatbusAttributes memberAttributes = BaseFunction.attributesPool.Get();
                            memberAttributes.ClassId = classId;
                            memberAttributes.Instance = instance;
                            memberAttributes.MemberId = packet[nextPosition++];
                            DecodeError decodeError = this.DecodeMemberValue(packet, ref nextPosition, ref memberAttributes);
                            // A repeated member id makes Dictionary.Add throw ArgumentException.
                            if (decodeError == DecodeError.None)
                            {
                                // Store this member attributes in the Dictionary
                                allMembers.Add(memberAttributes.MemberId, memberAttributes);
                            }
                            else if (decodeError == DecodeError.UnhandledRepresentation)
                            {
                                callbackStatus.Status = CallbackStatus.CompletedException;
                                callbackStatus.Message = String.Format("Unhandled data representation in ProcessGetAllValueResponse, got:{0} for C:{1}, M:{2}, I{3}"
                                    , (byte)memberAttributes.Representation, memberAttributes.ClassId, memberAttributes.MemberId, memberAttributes.Instance);
                                // Stops at the first bad member. Members already decoded are still
                                // passed to the handler with the exception status.
                                break;
                            }
                            else if (decodeError == DecodeError.InvalidPacket)
                            {
                                callbackStatus.Status = CallbackStatus.CompletedException;
                                callbackStatus.Message = String.Format("Incorrect packet size in ProcessGetAllValueResponse, got {0} bytes for C:{1}, I{2}"
                                    , packetLength, memberAttributes.ClassId, memberAttributes.Instance);
                                break;
                            }
                        } // for numberOfMembers
                    }
                    else // packet length too short
                    {
                        callbackStatus.Status = CallbackStatus.CompletedException;
                        callbackStatus.Message = String.Format("Incorrect packet size in ProcessGetAllValueResponse, got:{0}, need at least 5", packetLength);
                    }
                }
                else
                {
                    callbackStatus.Status = CallbackStatus.CompletedException;
                    if (watbusFunction >= BaseFunction.EXCEPTION_RESPONSE)
                    {
                        callbackStatus.Message = String.Format("Exception response in ProcessGetAllValueResponse, code: {0}", watbusFunction);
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

            // Call the delegate
            GetAllValueResponse theDelegate = (GetAllValueResponse)originalRequest.ResponseHandler;
            // Handler exceptions are caught so the pool returns below always run.
            try
            {
                theDelegate(deviceType, zoneId, allMembers, callbackStatus);
            }
            catch (Exception ex)
            {
                DebugException(ex);
            }

            // return the callbackStatus to the pool
            BaseFunction.callbackStatusPool.Free(callbackStatus);

            // Wipeout the Dictionary and return the WatbusAttributes to the pool
            foreach (var member in allMembers.Values)
            {
                // Attributes are cleaned and pooled right after the handler, so a handler must
                // copy anything it keeps.
                this.CleanupWatbusAttributes(member);
                BaseFunction.attributesPool.Free(member);
            }
            allMembers.Clear();
        }
    }

    #endregion
}
