using System;
using ExtendedObjectPool;
namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// Reads one member value. SyncGet keeps its result and status in instance fields, so
    /// concurrent SyncGet calls on one instance share them.
    /// </summary>
    internal class GetValueFunction : BaseValueFunction
    {
        internal GetValueFunction(IWatbusLink link, WatbusConnection connection)
            : base(link, connection)
        {
        }

        /// <summary>
        /// Get a value using the default value-only read type and temperature units.
        /// other methods exist to change these. This only exists for backwards compatibility.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zoneId"></param>
        /// <param name="classId"></param>
        /// <param name="instanceId"></param>
        /// <param name="memberId"></param>
        /// <param name="response"></param>
        internal void AsyncGet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, GetSetValueResponse response)
        {
            // Forwards with the value-only read type and native temperature units.
            this.AsyncGet(deviceType, zoneId, classId, instanceId, memberId, eReadType.eREAD_TYPE_VALUE_ONLY, eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE, response);
        }

        /// <summary>
        /// reads a member from any class with a specified read type
        /// </summary>
        /// <param name="deviceType">the device type to get the value from</param>
        /// <param name="zoneId">the zone the requested device is running</param>
        /// <param name="classId">the class to be read from</param>
        /// <param name="instanceId">the instance of the class to read from</param>
        /// <param name="memberId">the member value you wish to read</param>
        /// <param name="readType">the read type you wish to use to read the member value</param>
        /// <param name="response">the asynchronous response delegate</param>
        internal void AsyncGet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, eReadType readType, eTemperatureUnits temperatureUnits, Delegate response)
        {
            PerformRangeChecks("GetValue", zoneId, classId, instanceId, memberId);

            byte function = 1;
            byte WatbusFunctionCode;
            // The read type's enum value is sent directly as the sub-function byte.
            byte WatbusSubFunction = (byte)readType;
            // The units choose the function code byte: 3 for native, 19 for Celsius. Any other unit
            // throws before a callback is registered or a packet sent.
            switch (temperatureUnits)
            {
                case eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE:
                    WatbusFunctionCode = 3;
                    break;
                case eTemperatureUnits.eTEMPERATURE_UNITS_CELSIUS:
                    WatbusFunctionCode = 19;
                    break;
                default:
                    throw new NotImplementedException(String.Format("Temperature units {0} not implemented", temperatureUnits));
            }

            // On the wire the order is class, member, instance, which differs from the parameter
            // order. Each id is cut to one byte.
            byte[] packet =
                {
                    function,				//	Function number
                    WatbusFunctionCode,	//	Watbus function code, send a 19 for celsius temperature or 3 for native temperature
                    WatbusSubFunction,	//	function number
                    (byte)classId,		//	Class ID of the value you are reading
                    (byte)memberId,		//	Member ID of the value you are reading
                    (byte)instanceId	//	Instance ID of the value you are reading
                };

            // The transaction id has to exist before sending, since it goes out with the packet.
            uint transactionId = connection.RegisterCallback(WatbusFunctionCode, WatbusSubFunction, response);

            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, packet, transactionId);
        }

        internal WatbusAttributes SyncGet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId)
        {
            // Cleared first so no result or signal from an earlier call, such as a reply that came
            // after its caller timed out, survives into this one.
            this.watbusAttributes = null;
            waitForCompletion.Reset();

            try
            {
                // The empty catch only rethrows with the original stack. Argument errors from
                // AsyncGet reach the caller before any wait.
                AsyncGet(deviceType, zoneId, classId, instanceId, memberId, ResponseHandler);
            }
            catch
            {
                throw;
            }

            // Waits at most WAIT_FOR_TIMEOUT. The time-out message includes whether the connection
            // is still open.
            bool success = waitForCompletion.WaitOne(WAIT_FOR_TIMEOUT);
            if (!success)
            {
                throw new ApplicationException(String.Concat("timed out on response. Connection.IsOpen == ", connection.IsOpen().ToString()));
            }
            else if (callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
            {
                return watbusAttributes;
            }
            else
            {
                throw new ApplicationException(callbackStatus.Message);
            }
        }

        private void ResponseHandler(WatbusAttributes memberAttributes, CallbackStatusInfo statusInfo)
        {
            callbackStatus.Status = statusInfo.Status;
            callbackStatus.Message = statusInfo.Message;
            if (statusInfo.Status == CallbackStatus.CompletedSuccessfully)
            {
                // Copied because ProcessResponse cleans up and returns its pooled attributes as
                // soon as this handler returns.
                watbusAttributes = new WatbusAttributes(memberAttributes);
            }
            // Set last, so the waiting SyncGet sees status and result already written.
            waitForCompletion.Set();
        }

        /// <summary>
        /// To be called from MessageProcessor, this method process the response to a GetValue request.
        /// </summary>
        /// <param name="packetLength">the packet length of this packet</param>
        /// <param name="packet">the packet containing data for this response</param>
        /// <param name="originalRequest">the original request being handled by this response</param>
        /// <param name="timeout">true if the request timed out without a response</param>
        internal void ProcessResponse(int packetLength, byte[] packet, ResponseData originalRequest, bool timeout)
        {
            // Both objects come from pools and are returned after the callback.
            WatbusAttributes attributes = attributesPool.Get();
            CallbackStatusInfo statusInfo = callbackStatusPool.Get();

            // Stays successful unless one of the checks below reports an error.
            statusInfo.Status = CallbackStatus.CompletedSuccessfully;

            if (!timeout)
            {
                byte WatbusFunction = packet[BaseFunction.FUNCTION];
                byte WatbusSubFunction = packet[BaseFunction.SUB_FUNCTION];

                //Check if the function code in the response corresponds with the function code 
                //   in the original request. If it does, this is the response we want and we can
                //   continue processing
                if (WatbusFunction == originalRequest.WatbusFunction && WatbusSubFunction == originalRequest.WatbusSubFunction)
                {
                    // Reply layout: [1] function, [2] sub-function, [3] class, [4] member, [5]
                    // instance, [6] data representation followed by the value. Seven bytes is the
                    // least that includes the representation byte.
                    if (packetLength >= 7)    // check message size
                    {
                        //Message size OK
                        statusInfo.Status = CallbackStatus.CompletedSuccessfully;

                        // extra check on class etc., to see if it's the expected response
                        attributes.ClassId = packet[3];
                        attributes.MemberId = packet[4];
                        attributes.Instance = packet[5];

                        // Offset 6 is the representation byte, where decoding starts.
                        int offset = 6;	// starting, type of value

                        var ret = DecodeMemberValue(packet, ref offset, ref attributes);
                        // Any decode result other than the three errors tested here leaves the
                        // status successful.
                        if (ret == DecodeError.UnhandledRepresentation)
                        {
                            statusInfo.Status = CallbackStatus.CompletedException;
                            statusInfo.Message = String.Format("Unhandled data representation in ProcessGetValueResponse, got:{0} for C:{1}, M:{2}, I{3}",
                                packet[6], attributes.ClassId, attributes.MemberId, attributes.Instance);
                        }
                        else if (ret == DecodeError.InvalidPacket)
                        {
                            statusInfo.Status = CallbackStatus.CompletedException;
                            statusInfo.Message = String.Format("Incorrect packet size in ProcessGetValueResponse, got {0} bytes for C:{1}, M:{2}, I{3}",
                                packetLength, attributes.ClassId, attributes.MemberId, attributes.Instance);
                        }
                        else if (ret == DecodeError.MemberReadError)
                        {
                            statusInfo.Status = CallbackStatus.CompletedException;
                            statusInfo.Message = String.Format("Member Read Error in ProcessGetValueResponse for C:{0}, M:{1}, I{2}",
                                attributes.ClassId, attributes.MemberId, attributes.Instance);
                        }
                    }// check message size
                    else
                    {
                        //Incorrect response packet size
                        statusInfo.Status = CallbackStatus.CompletedException;
                        statusInfo.Message = String.Format("Incorrect packet size in ProcessGetValueResponse, got:{0}, need at least 7",
                            packetLength);
                    }
                }
                else //function code mismatch in response
                {
                    statusInfo.Status = CallbackStatus.CompletedException;
                    if (WatbusFunction >= BaseFunction.EXCEPTION_RESPONSE)
                    {
                        //Exception response
                        statusInfo.Message = String.Format("Exception response in ProcessGetValueResponse, code: {0}",
                            WatbusFunction);
                    }
                    else
                    {
                        //Unexpected function code
                        statusInfo.Message = String.Format("Unexpected Function code: got: {0}, expected: {1}",
                            WatbusFunction, originalRequest.WatbusFunction);
                    }
                }
            }
            else //Response timed out
            {
                statusInfo.Status = CallbackStatus.Incomplete;
                statusInfo.Message = "Time out";
            }

            // Exceptions from the callback are caught, so the pooled objects are still returned.
            GetSetValueResponse callbackmethod = (GetSetValueResponse)originalRequest.ResponseHandler;
            try
            {
                callbackmethod(attributes, statusInfo);
            }
            catch (Exception ex)
            {
                DebugException(ex);
            }
            callbackStatusPool.Free(statusInfo);
            // Attributes are cleaned up and pooled right after the callback, so a handler must
            // copy them, as ResponseHandler does.
            CleanupWatbusAttributes(attributes);
            attributesPool.Free(attributes);
        }
    } // class GetValueFunction
} // namespace Talvevan.EZZone.Watbus.Connection
