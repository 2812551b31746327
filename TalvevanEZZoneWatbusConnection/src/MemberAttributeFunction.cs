/*
 * Asks a zone for the attributes of one member, identified by class, member and instance, and
 * decodes the reply into a pooled WatbusAttributes. AsyncGet builds the request and registers the
 * caller's DiscoverAttributeResponse. ProcessResponse receives the matching reply or a timeout,
 * reads the fixed header and then three encoded values in turn: a maximum, a minimum and a third
 * value left in the decoded value fields. For enumerated representations it also reads a trailing
 * list, then calls the delegate once with a pooled status. SyncGet wraps this for blocking callers
 * through its own ResponseHandler. The attributes and status go back to their pools only after the
 * delegate returns.
 */
using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// Member Attribute
    /// </summary>
    internal class MemberAttributeFunction : BaseValueFunction
    {
        internal MemberAttributeFunction(IWatbusLink link, WatbusConnection connection)
            : base(link, connection) { }

        /// <summary>
        /// Fire-and-forget request; the result reaches the response delegate later, through
        /// ProcessResponse.
        /// </summary>
        internal void AsyncGet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, AttributeId attribute, DiscoverAttributeResponse response)
        {
            PerformRangeChecks("MemberAttribute", zoneId, classId, instanceId, memberId);

            byte WatbusFunctionCode = 0x1;
            // DeviceFunctionsFunction uses the same sub-function 0x02, but with option 0x01; the
            // option keeps the two registrations apart.
            byte WatbusSubFunction = 0x02;
            byte WatbusOption = 0x06;

            // Request layout: function, sub-function, option, attribute, class, member, instance.
            // Member comes before instance here, while the reply carries class, member and
            // instance at bytes 3 to 5. Each int is cast to byte, so only its low 8 bits are sent,
            // e.g. 300 becomes 44.
            byte[] writebuffer = new byte[] { WatbusFunctionCode, WatbusSubFunction, WatbusOption, (byte)attribute
                            , (byte)classId, (byte)memberId, (byte)instanceId };
            // The value RegisterCallback returns for this sub-function and option pair travels
            // with the frame, so the reply can be matched back to this request.
            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, writebuffer, connection.RegisterCallback(WatbusSubFunction, WatbusOption, response));
        }

        /// <summary>
        /// Blocks the calling thread for up to WAIT_FOR_TIMEOUT. It sends through AsyncGet with
        /// ResponseHandler, then waits on waitForCompletion, which that handler sets. It throws on
        /// a timeout or on any status other than CompletedSuccessfully, and otherwise returns the
        /// copy the handler stored.
        /// </summary>
        internal WatbusAttributes SyncGet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, AttributeId attribute)
        {
            // A reply that came after an earlier call timed out left the handle set.
            this.waitForCompletion.Reset();
            // Cleared so a failed call cannot hand back the attributes left by an earlier call.
            this.watbusAttributes = null;

            try
            {
                // Exceptions from the range checks, the units or the send reach the caller
                // unchanged.
                this.AsyncGet(deviceType, zoneId, classId, instanceId, memberId, attribute, new DiscoverAttributeResponse(ResponseHandler));
            }
            catch
            {
                throw;
            }

            // Wait for the callback
            bool callbackReceived = waitForCompletion.WaitOne(WAIT_FOR_TIMEOUT);
            // The timeout message includes whether the connection is open, to tell a lost link
            // from a silent device.
            if (callbackReceived == false)
            {
                throw new System.ApplicationException("timed out on response. Connection.IsOpen == " + connection.IsOpen().ToString());
            }

            // callbackStatus here is the instance field that ResponseHandler fills, not the pooled
            // object used in ProcessResponse.
            if (CallbackStatus.CompletedSuccessfully == callbackStatus.Status)
                return watbusAttributes;
            else
                throw new System.ApplicationException(callbackStatus.Message);
        }

        /// <summary>
        /// Runs on the thread that delivers the reply. It copies the status and message into the
        /// instance fields before setting the event, so SyncGet reads complete values once WaitOne
        /// returns.
        /// </summary>
        private void ResponseHandler(AttributeId Attribute, WatbusAttributes memberAttributes, CallbackStatusInfo statusInfo)
        {
            callbackStatus.Status = statusInfo.Status;
            callbackStatus.Message = statusInfo.Message;

            if (CallbackStatus.CompletedSuccessfully == statusInfo.Status)
            {
                // A copy is required because ProcessResponse cleans the passed object and returns
                // it to the pool as soon as this handler returns.
                watbusAttributes = new WatbusAttributes(memberAttributes);
            }
            // Tell the sync request process that we're done
            waitForCompletion.Set();
        }

        /// <summary>
        /// timeout true means no reply arrived, and packet is then not read before the delegate
        /// call.
        /// </summary>
        internal void ProcessResponse(int packetLength, byte[] packet, ResponseData originalRequest, bool timeout)
        {
            // Taken from the pool on every path, including timeout, so that the single Free at the
            // end balances it.
            WatbusAttributes memberAttributes = BaseFunction.attributesPool.Get();
            // This local shadows the instance field of the same name; the delegate receives it,
            // and ResponseHandler copies its contents out.
            CallbackStatusInfo callbackStatus = BaseFunction.callbackStatusPool.Get();

            if (!timeout)
            {
                byte watbusFunction = packet[BaseFunction.FUNCTION];
                byte watbusOption = packet[BaseFunction.SUB_FUNCTION];
                // Both the function byte and the sub-function byte must echo the request. A
                // mismatch is reported either as an exception response or as an unexpected
                // function code.
                if (watbusFunction == originalRequest.WatbusFunction &&
                    watbusOption == originalRequest.WatbusSubFunction)
                {
                    // Checked before any fixed-offset read, since the header alone reaches byte
                    // 12.
                    if (packetLength >= 19) // ack response length always >= 19
                    {
                        callbackStatus.Status = CallbackStatus.CompletedSuccessfully;
                        // Process data here
                        memberAttributes.ClassId = packet[3];
                        memberAttributes.MemberId = packet[4];
                        memberAttributes.Instance = packet[5];
                        // Big-endian 16-bit id, e.g. bytes 0x01 and 0x2C give 256 + 44 = 300.
                        memberAttributes.NameId = (packet[6] << 8) + packet[7];
                        // Kept apart from memberAttributes.Representation, because each
                        // DecodeMemberValue call overwrites that field with the representation of
                        // the value it decoded.
                        DataRepresentation representation = (DataRepresentation)packet[8];
                        memberAttributes.Access = packet[9];
                        memberAttributes.Security = packet[10];
                        memberAttributes.Active = packet[11];
                        memberAttributes.Presentation = packet[12];
                        // The encoded values start right after the 13 header bytes; each
                        // DecodeMemberValue call advances nextPosition past the value it read.
                        int nextPosition = 13;

                        // The decoded value is taken as the maximum. Only the integer
                        // representations and the floating-point representation are accepted for
                        // it.
                        DecodeError decodeError = this.DecodeMemberValue(packet, ref nextPosition, ref memberAttributes);
                        switch (memberAttributes.Representation)
                        {
                            case DataRepresentation.Unsigned8Bit:
                            case DataRepresentation.Signed8Bit:
                            case DataRepresentation.Unsigned16Bit:
                            case DataRepresentation.Signed16Bit:
                            case DataRepresentation.Unsigned32Bit:
                            case DataRepresentation.Signed32Bit:
                                memberAttributes.MaxLongValue = memberAttributes.ValueAsLong;
                                break;
                            case DataRepresentation.FloatingPoint:
                                memberAttributes.MaxFloatValue = memberAttributes.ValueAsFloat;
                                break;
                            case DataRepresentation.EnumeratedList:
                            default:
                                // Any other representation of the maximum, enumerated lists
                                // included, ends decoding. Its decode error is replaced by
                                // UnhandledRepresentation.
                                decodeError = DecodeError.UnhandledRepresentation;
                                break;
                        } 

                        if (decodeError == DecodeError.None)
                        {
                            // The second value is taken as the minimum, with the same accepted
                            // representations as the maximum.
                            decodeError = this.DecodeMemberValue(packet, ref nextPosition, ref memberAttributes);
                            switch (memberAttributes.Representation)
                            {
                                case DataRepresentation.Unsigned8Bit:
                                case DataRepresentation.Signed8Bit:
                                case DataRepresentation.Unsigned16Bit:
                                case DataRepresentation.Signed16Bit:
                                case DataRepresentation.Unsigned32Bit:
                                case DataRepresentation.Signed32Bit:
                                    memberAttributes.MinLongValue = memberAttributes.ValueAsLong;
                                    break;
                                case DataRepresentation.FloatingPoint:
                                    memberAttributes.MinFloatValue = memberAttributes.ValueAsFloat;
                                    break;
                                default:
                                    decodeError = DecodeError.UnhandledRepresentation;
                                    break;
                            }
                        }

                        if (decodeError == DecodeError.None)
                        {
                            // The third value stays in the value fields. Its representation must
                            // equal byte 8, e.g. a member whose byte 8 is FloatingPoint fails as
                            // InvalidPacket if this value decodes as a 16-bit integer.
                            decodeError = this.DecodeMemberValue(packet, ref nextPosition, ref memberAttributes);
                            if (memberAttributes.Representation != representation)
                            {
                                decodeError = DecodeError.InvalidPacket;
                            }
                        }

                        if (decodeError == DecodeError.None)
                        {
                            // Enumerated members carry a further block: a repeat of the
                            // representation byte, a count, then that many one-byte entries.
                            if (representation == DataRepresentation.EnumeratedList)
                            {                                
                                // At least two bytes (the repeated representation and the count)
                                // must remain. For example, with packetLength 20 and nextPosition
                                // 19, the block is rejected.
                                if (nextPosition + 1 >= packetLength)
                                {
                                    decodeError = DecodeError.InvalidPacket;
                                }

                                // A mismatched repeated byte is reported through the status, as is
                                // short data.
                                else if ((int)representation != packet[nextPosition])
                                {
                                    decodeError = DecodeError.InvalidPacket;
                                }
                                else
                                {
                                    // The list comes from a shared pool and is attached to
                                    // memberAttributes, which is cleaned up and freed at the end
                                    // of this method.
                                    List<int> EnumerationList = BaseFunction.intListPool.Get();                                    
                                    nextPosition++;                                                                       
                                    // The count is one byte, so the list holds at most 255
                                    // entries.
                                    int EnumListSize = packet[nextPosition++];
                                    // Fewer entries than the count make the packet invalid, and
                                    // none is read.
                                    if (nextPosition + EnumListSize > packetLength)
                                    {
                                        decodeError = DecodeError.InvalidPacket;
                                    } 

                                    for(int counter = 0; counter < EnumListSize && decodeError == DecodeError.None; counter ++)
                                    {
                                        EnumerationList.Add(packet[nextPosition++]);
                                    }
                                    // Attached even when the count check failed, in which case the
                                    // list is empty.
                                    memberAttributes.EnumerationList = EnumerationList;                                    
                                }
                            }
                            else if (representation == DataRepresentation.WideEnumerationList)
                            {                                
                                // Same block layout as above, except that each entry is two bytes.
                                if (nextPosition + 1 >= packetLength)
                                {
                                    decodeError = DecodeError.InvalidPacket;
                                }

                                else if ((int)representation != packet[nextPosition])
                                {
                                    decodeError = DecodeError.InvalidPacket;
                                }
                                else
                                {
                                    List<int> EnumerationList = BaseFunction.intListPool.Get();
                                    nextPosition++;                                    
                                    int EnumListSize = packet[nextPosition++];
                                    // Each entry takes two bytes, e.g. a count of 3 needs 6 bytes
                                    // after the count byte.
                                    if (nextPosition + (EnumListSize*2) > packetLength)
                                    {
                                        decodeError = DecodeError.InvalidPacket;
                                    }

                                    for (int counter = 0; counter < EnumListSize && decodeError == DecodeError.None; counter++)
                                    {
                                        // Big-endian entry, e.g. bytes 0x02 and 0x10 give 528.
                                        EnumerationList.Add((packet[nextPosition] << 8) + packet[nextPosition + 1]);
                                        nextPosition += 2;
                                    }
                                    memberAttributes.EnumerationList = EnumerationList;                                    
                                }
                            }
                        }

                        // Only the error codes listed here change the status. Any other value
                        // leaves the CompletedSuccessfully set at the start of this block.
                        if (decodeError == DecodeError.UnhandledRepresentation)
                        {
                            callbackStatus.Status = CallbackStatus.CompletedException;
                            callbackStatus.Message = String.Format("Unhandled data representation in ProcessGetAllAttributesResponse, got:{0} for C:{1}, M:{2}, I{3}"
                                , (byte)memberAttributes.Representation, memberAttributes.ClassId, memberAttributes.MemberId, memberAttributes.Instance);
                        }
                        else if (decodeError == DecodeError.InvalidPacket)
                        {
                            callbackStatus.Status = CallbackStatus.CompletedException;
                            callbackStatus.Message = String.Format("Invalid packet in ProcessGetAllAttributesResponse, got {0} bytes for C:{1}, M:{2}, I{3}"
                                , packetLength, memberAttributes.ClassId, memberAttributes.MemberId, memberAttributes.Instance);
                        }
                        else if (decodeError == DecodeError.MemberReadError)
                        {
                            callbackStatus.Status = CallbackStatus.CompletedException;
                            callbackStatus.Message = String.Format("Member Read Error in ProcessGetAllAttributesResponse for C:{0}, M:{1}, I{2}"
                                , memberAttributes.ClassId, memberAttributes.MemberId, memberAttributes.Instance);
                        }

                    }
                    else // length too short
                    {
                        // Nothing past the function bytes is read for a short reply; the delegate
                        // still receives the pooled, empty attributes.
                        callbackStatus.Status = CallbackStatus.CompletedException;
                        callbackStatus.Message = String.Format("Incorrect packet size in ProcessGetAllAttributesResponse, got:{0}, need at least 19", packetLength);
                    }
                }
                else
                {
                    // Values at or above EXCEPTION_RESPONSE are reported as device exception
                    // codes. Values below it are reported as an unexpected function.
                    callbackStatus.Status = CallbackStatus.CompletedException;
                    if (watbusFunction >= BaseFunction.EXCEPTION_RESPONSE)
                    {
                        callbackStatus.Message = String.Format("Exception response in ProcessGetAllAttributesResponse, code: {0}", watbusFunction);
                    }
                    else 
                    {
                        callbackStatus.Message = String.Format("Unexpected Function code: got: {0}, expected: {1}", watbusFunction, originalRequest.WatbusFunction);
                    }
                }
            }
            else // timeout
            {
                // On timeout the status is Incomplete rather than CompletedException, which lets
                // callers tell a silent device from an error reply.
                callbackStatus.Status = CallbackStatus.Incomplete;
                callbackStatus.Message = "Time out";
            }

            // Call the delegate to respond to the request
            DiscoverAttributeResponse theDelegate = (DiscoverAttributeResponse)originalRequest.ResponseHandler;
            // Handler exceptions are caught so the pool returns below always run. The reply does
            // not name the attribute asked for, so 0 is passed for it.
            try
            {
                theDelegate((AttributeId)0, memberAttributes, callbackStatus);
            }
            catch (Exception ex)
            {
                DebugException(ex);
            }

            // return the callbackStatus to the pool
            BaseFunction.callbackStatusPool.Free(callbackStatus);

            // Cleanup comes after the delegate call, so a handler that keeps the data must copy it
            // before it returns, as ResponseHandler does.
            this.CleanupWatbusAttributes(memberAttributes);

            BaseFunction.attributesPool.Free(memberAttributes);
        }


    }
}
