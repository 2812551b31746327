using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// Implements the GetMultipleAttributes
    /// </summary>
    internal class GetRandomAttributesFunction : BaseValueFunction
    {
        #region Variables
        /// <summary>
        /// Filled by ResponseHandler and returned by SyncGet. ProcessResponse declares a local with
        /// the same name and never touches this field.
        /// </summary>
        private List<WatbusAttributes> listOfMemberAttributes;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="link">the point of departure and arrival</param>
        /// <param name="connection">the class responsible for maintaining requests made</param>
        internal GetRandomAttributesFunction(IWatbusLink link, WatbusConnection connection)
            : base(link, connection)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// A non blocking call to obtain attributes of a random collection of members (class.member.instance) in units 
        /// of Celsius. Results are passed to a delegate method.
        /// </summary>
        /// <param name="deviceType">the device type value</param>
        /// <param name="zoneId">the zone for processing the call</param>
        /// <param name="members">the list of collections to receive responses</param>
        /// <param name="attributes">the list of attributes to get from a list of collections</param>
        /// <param name="response">the destination when a response is returned called within the context of the send thread method</param>
        internal void AsyncGet(DeviceType deviceType, int zoneId, List<Cmi> members, List<AttributeId> attributes, GetMultipleAttributesResponse response)
        {
            // Celsius is the default unit for this overload.
            AsyncGet(deviceType, zoneId, members, attributes, eTemperatureUnits.eTEMPERATURE_UNITS_CELSIUS, response);
        }

        /// <summary>
        /// A non blocking call to obtain attributes of a random collection of members (class.member.instance) in units 
        /// of Celsius or the native unit depending on the value passed in. Results are passed to a delegate method.
        /// </summary>
        /// <param name="deviceType">the device type value</param>
        /// <param name="zoneId">the zone for processing the call</param>
        /// <param name="members">the list of collections to receive responses</param>
        /// <param name="attributes">the list of attributes to get from a list of collections</param>
        /// <param name="temperatureUnits">The units in which temperatures should be returned</param>
        /// <param name="response">the destination when a response is returned called within the context of the send thread method</param>
        internal void AsyncGet(DeviceType deviceType, int zoneId
            , List<Cmi> members, List<AttributeId> attributes
            , eTemperatureUnits temperatureUnits
            , GetMultipleAttributesResponse response)
        {
            // validate
            PerformRangeChecks("GetRandomAttributes", zoneId, 1, 1, 1);

            // A null or empty list is rejected with ArgumentOutOfRangeException rather than
            // ArgumentNullException.
            if (members == null || members.Count == 0)
            {
                throw new ArgumentOutOfRangeException("Members", "List needs at least one element passed into GetRandomAttributes");
            }
            if (attributes == null || attributes.Count == 0)
            {
                throw new ArgumentOutOfRangeException("Attributes", "List needs at least one element passed into GetRandomAttributes");
            }

            // allocate space for the buffer
            int bufferSize = 4 + members.Count * 3 + attributes.Count;
            byte bufferIndex = 0;
            byte WatbusFunction = 0x01;
            byte WatbusFunctionCode;
            byte subChannel = 0;


            switch (temperatureUnits)
            {
                case eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE:
                    // The unit byte is sent in the frame and also passed to RegisterCallback.
                    // These codes differ from the ones the write request uses.
                    WatbusFunctionCode = 0x1d;
                    break;
                case eTemperatureUnits.eTEMPERATURE_UNITS_CELSIUS:
                    WatbusFunctionCode = 0x1e;
                    break;
                default:
                    throw new NotImplementedException(string.Format("Temperature units {0} not implemented", temperatureUnits));
            }

            // create the packet send buffer
            byte[] buffer = new byte[bufferSize];

            // Request layout: function, function code, attribute count, attribute ids, member
            // count, then class, member and instance for each member. With 2 members and 3
            // attributes the frame is 4 + 2*3 + 3 = 13 bytes.
            buffer[0] = WatbusFunction;
            buffer[1] = WatbusFunctionCode;
            buffer[2] = (byte)attributes.Count;
            bufferIndex = 3;
            foreach (AttributeId attributeId in attributes)
            {
                // The enum value itself is the id on the wire. The reply carries each member's
                // attribute data in the same order as these ids.
                buffer[bufferIndex++] = (byte)attributeId;
            }
            buffer[bufferIndex++] = (byte)members.Count;
            foreach (Cmi member in members)
            {
                buffer[bufferIndex++] = (byte)member.ClassId;
                buffer[bufferIndex++] = (byte)member.MemberId;
                buffer[bufferIndex++] = (byte)member.InstanceId;
            }
            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, buffer, connection.RegisterCallback(WatbusFunctionCode, subChannel, response));
        }

        /// <summary>
        /// Receiving result for GetMemberAttributes (blocking call)
        /// </summary>
        /// <param name="deviceType">device type on the bus</param>
        /// <param name="zoneId">zone on the processor</param>
        /// <param name="members">collections to gather attributes from</param>
        /// <param name="attributes">the attributes to gather</param>
        /// <returns>resulting list of collections and requested attributes organized. Although
        /// similare to ProcessGetInstanceAttributes where a list of collections are returned, this one allows for a multitude
        /// instance representations ranging from floating point values and the next entry to integer, but does not allow an array in the 
        /// collection's instance</returns>
        internal List<WatbusAttributes> SyncGet(DeviceType deviceType, int zoneId, List<Cmi> members, List<AttributeId> attributes)
        {
            // Each call gets a new list for ResponseHandler to append to. The list, the event and
            // the status are per instance, so concurrent SyncGet calls on one instance share them.
            listOfMemberAttributes = new List<WatbusAttributes>();

            // Create our callback
            try
            {
                // Validation failures throw here, before the wait, so a rejected request never
                // blocks.
                AsyncGet(deviceType, zoneId, members, attributes, new GetMultipleAttributesResponse(ResponseHandler));
            }
            catch
            {
                throw;
            }

            // wait for response to arrive
            bool retVal = waitForCompletion.WaitOne();
            if (!retVal)
            {
                // time out and throw an exception
                throw new ApplicationException("timed out on response. Connection.IsOpen == " + connection.IsOpen().ToString());
            }
            // The status was copied into this instance by ResponseHandler before it set the event.
            if (callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
            {
                return (listOfMemberAttributes);
            }
            else
            {
                throw new ApplicationException(callbackStatus.Message);
            }
        }

        /// <summary>
        /// ProcessResponse returns statusInfo and every item of memberAttributes to their pools
        /// right after this handler returns. That is why both the status fields and the attributes
        /// are copied here, not kept by reference.
        /// </summary>
        private void ResponseHandler(List<WatbusAttributes> memberAttributes, CallbackStatusInfo statusInfo)
        {
            // set the state
            callbackStatus.Status = statusInfo.Status;
            callbackStatus.Message = statusInfo.Message;

            if (statusInfo.Status == CallbackStatus.CompletedSuccessfully)
            {
                // copy to the new list
                foreach (WatbusAttributes attributes in memberAttributes)
                {
                    // This copy outlives the pooled original, which is freed once the handler
                    // returns.
                    WatbusAttributes attributesCopy = new WatbusAttributes(attributes);
                    listOfMemberAttributes.Add(attributesCopy);
                }
            }

            // set the event, inform waiting thread that did a sync call
            waitForCompletion.Set();
        }
        /// <summary>
        /// Packet returned for a get multiple attributes request (class.member.instance)
        /// </summary>
        /// <param name="packetLength"></param>
        /// <param name="packet"></param>
        /// <param name="originalRequest"></param>
        internal void ProcessResponse(int packetLength, byte[] packet, ResponseData originalRequest, bool timeout)
        {
            // aquire the callback status object (memory-net conservation method) from the uper layer
            CallbackStatusInfo callbackStatus = callbackStatusPool.Get();
            // The status starts as success, and any check below that fails overwrites it.
            callbackStatus.Status = CallbackStatus.CompletedSuccessfully;

            // protect the upper layer from any data the may be invalid since we are going to lie on returned packets length
            List<WatbusAttributes> listOfMemberAttributes = new List<WatbusAttributes>();
            // A reply shorter than 3 bytes that did not time out is still reported as "Time out"
            // with status Incomplete.
            if (timeout == false && packetLength >= 3)
            {
                byte ackFunction = packet[BaseFunction.FUNCTION];
                byte attributesCount = packet[2];
                byte[] attrEnumCache = new byte[attributesCount];

                // Only the header is checked against packetLength: 3 bytes, the attribute ids and
                // the member count byte. With 2 attributes the minimum is 6 bytes. Member bodies
                // are not checked, and a read past the end of packet throws and becomes
                // InvalidPacket in the catch below.
                int minimumPacketSize = 3 + attributesCount + 1; // +1 for member count
                DecodeError decodeError = DecodeError.None;

                // The reply must echo the request's function code. Otherwise it is an error, and
                // codes of 0x50 and above are reported as exception responses.
                if (ackFunction == originalRequest.WatbusFunction)
                {
                    if (packetLength >= minimumPacketSize)
                    {
                        int currentIndex = 3;
                        // collect the attributes to unpack
                        for (int i = 0; i < attributesCount; i++)
                        {
                            attrEnumCache[i] = packet[currentIndex++];
                        }
                        byte numberOfMembers = packet[currentIndex++];
                        WatbusAttributes attributes;

                        // populate the response params with the returned CMI and attribute values
                        attributes = attributesPool.Get();
                        for (int i = 0; i < numberOfMembers; i++)
                        {
                            WatbusAttributes memberAttributes = attributesPool.Get();
                            decodeError = DecodeError.None;
                            try
                            {
                                memberAttributes.ClassId = packet[currentIndex++];
                                memberAttributes.MemberId = packet[currentIndex++];
                                memberAttributes.Instance = packet[currentIndex++];

                                // Each member's data holds one field per requested attribute, in
                                // request order. Access, Active, Presentation, Security and
                                // Representation take one byte each.
                                for (byte attribute = 0; attribute < attributesCount; attribute++)
                                {
                                    AttributeId attrKey = (AttributeId)attrEnumCache[attribute];
                                    switch (attrKey)
                                    {
                                        case AttributeId.Access:
                                            memberAttributes.Access = packet[currentIndex++];
                                            break;
                                        case AttributeId.Active:
                                            memberAttributes.Active = packet[currentIndex++];
                                            break;
                                        case AttributeId.Presentation:
                                            memberAttributes.Presentation = packet[currentIndex++];
                                            break;
                                        case AttributeId.Security:
                                            memberAttributes.Security = packet[currentIndex++];
                                            break;
                                        case AttributeId.Name:
                                            // The name id is two bytes, most significant first: 01
                                            // 2C gives 300.
                                            int nameFromPacket = packet[currentIndex] * 256 + packet[currentIndex + 1];
                                            currentIndex += 2;
                                            memberAttributes.NameId = nameFromPacket;
                                            break;
                                        case AttributeId.Representation:
                                            memberAttributes.Representation = (DataRepresentation)packet[currentIndex++];
                                            break;
                                        case AttributeId.MaxValue:
                                            decodeError = DecodeMemberValue(packet, ref currentIndex, ref attributes);
                                            // Only integer and floating point limits are accepted,
                                            // and any other representation stops decoding.
                                            switch (attributes.Representation)
                                            {
                                                case DataRepresentation.Unsigned8Bit:
                                                case DataRepresentation.Signed8Bit:
                                                case DataRepresentation.Unsigned16Bit:
                                                case DataRepresentation.Signed16Bit:
                                                case DataRepresentation.Unsigned32Bit:
                                                case DataRepresentation.Signed32Bit:
                                                    memberAttributes.MaxLongValue = attributes.ValueAsLong;
                                                    break;
                                                case DataRepresentation.FloatingPoint:
                                                    memberAttributes.MaxFloatValue = attributes.ValueAsFloat;
                                                    break;
                                                default:
                                                    decodeError = DecodeError.UnhandledRepresentation;
                                                    break;
                                            }
                                            break;
                                        case AttributeId.MinValue:
                                            decodeError = DecodeMemberValue(packet, ref currentIndex, ref attributes);
                                            switch (attributes.Representation)
                                            {
                                                case DataRepresentation.Unsigned8Bit:
                                                case DataRepresentation.Signed8Bit:
                                                case DataRepresentation.Unsigned16Bit:
                                                case DataRepresentation.Signed16Bit:
                                                case DataRepresentation.Unsigned32Bit:
                                                case DataRepresentation.Signed32Bit:
                                                    memberAttributes.MinLongValue = attributes.ValueAsLong;
                                                    break;
                                                case DataRepresentation.FloatingPoint:
                                                    memberAttributes.MinFloatValue = attributes.ValueAsFloat;
                                                    break;
                                                default:
                                                    decodeError = DecodeError.UnhandledRepresentation;
                                                    break;
                                            }
                                            break;
                                        case AttributeId.Value:
                                            decodeError = DecodeMemberValue(packet, ref currentIndex, ref memberAttributes);
                                            break;
                                        // A tag byte comes first. 0x07 means one byte per entry,
                                        // 0x0f means two bytes per entry (most significant first),
                                        // and 0x00 means no list and no count. Each non-empty list
                                        // then has a count byte, so 0F 02 00 0A 01 F4 gives [10,
                                        // 500].
                                        case AttributeId.EnumerationList:
                                            if (packet[currentIndex] == (byte)DataRepresentation.EnumeratedList)
                                            {
                                                List<int> list = intListPool.Get();
                                                memberAttributes.EnumerationList = list;
                                                currentIndex++;
                                                int count = packet[currentIndex++];
                                                for (int j = 0; j < count; j++)
                                                {
                                                    list.Add(packet[currentIndex++]);
                                                }
                                            }
                                            else if (packet[currentIndex] == (byte)DataRepresentation.WideEnumerationList)
                                            {
                                                List<int> list = intListPool.Get();
                                                memberAttributes.EnumerationList = list;
                                                currentIndex++;
                                                int count = packet[currentIndex++];
                                                for (int j = 0; j < count; j++)
                                                {
                                                    list.Add(packet[currentIndex] * 256 + packet[currentIndex + 1]);
                                                    currentIndex += 2;
                                                }
                                            }
                                            else if (packet[currentIndex] == 0x00)
                                            {
                                                currentIndex++;
                                            }
                                            else
                                            {
                                                decodeError = DecodeError.UnhandledRepresentation;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                    // The first error stops decoding the rest of this member's
                                    // attributes.
                                    if (decodeError != DecodeError.None)
                                        break;
                                }
                                // Only fully decoded members reach the caller.
                                if (decodeError == DecodeError.None)
                                {
                                    listOfMemberAttributes.Add(memberAttributes);
                                }
                            }
                            catch
                            {
                                decodeError = DecodeError.InvalidPacket;
                            }
                            // Any error other than a member read error also ends the member loop.
                            // Members decoded before it stay in the list and are still passed to
                            // the callback with status CompletedException. The failed member goes
                            // back to its pools here, since it is not in the list.
                            if (decodeError != DecodeError.None)
                            {
                                if (decodeError == DecodeError.UnhandledRepresentation)
                                {
                                    callbackStatus.Status = CallbackStatus.CompletedException;
                                    callbackStatus.Message = string.Format("Unhandled data representation in ProcessGetMultipleMembersAttributesResponse, got:{0} for C:{1}, M:{2}, I{3}"
                                        , packet[6], memberAttributes.ClassId, memberAttributes.MemberId, memberAttributes.Instance);
                                }
                                else if (decodeError == DecodeError.InvalidPacket)
                                {
                                    callbackStatus.Status = CallbackStatus.CompletedException;
                                    callbackStatus.Message = string.Format("Incorrect packet size in ProcessGetMultipleMembersAttributesResponse, got {0} bytes", packetLength);
                                }
                                CleanupWatbusAttributes(memberAttributes);
                                attributesPool.Free(memberAttributes);
                                if (decodeError != DecodeError.MemberReadError)
                                    break;
                            }
                        }
                        attributesPool.Free(attributes);
                    }
                    else
                    {
                        // Incorrect packet size
                        callbackStatus.Status = CallbackStatus.CompletedException;
                        callbackStatus.Message = string.Format("Incorrect packet size in ProcessGetMultipleMembersAttributesResponse, got:{0}, need at least {1}", packetLength, minimumPacketSize);
                    }
                }
                else
                {
                    // Bad WFO Reply
                    callbackStatus.Status = CallbackStatus.CompletedException;
                    // A function code of 0x50 or above is taken as an exception response carrying
                    // that code.
                    if (ackFunction >= BaseFunction.EXCEPTION_RESPONSE)
                    {
                        // exception
                        callbackStatus.Message = string.Format("Exception response in ProcessGetMultipleMembersAttributesResponse, code: {0}", ackFunction);
                    }
                    else
                    {
                        // bad ACK id or something
                        callbackStatus.Message = string.Format("Unexpected Function code: got: {0}, expected: {1}", ackFunction, originalRequest.WatbusFunction);
                    }
                }
            }
            else
            {
                callbackStatus.Status = CallbackStatus.Incomplete;
                callbackStatus.Message = "Time out";
            }
            // call our callback with the values
            GetMultipleAttributesResponse response = (GetMultipleAttributesResponse)originalRequest.ResponseHandler;
            // Callback exceptions are swallowed, except in DEBUG builds, where DebugException
            // rethrows and the pool returns below are then skipped.
            try
            {
                response(listOfMemberAttributes, callbackStatus);
            }
            catch (Exception ex)
            {
                DebugException(ex);
            }
            // The status object goes back to the pool once the callback returns, so the callback
            // must not keep a reference to it.
            callbackStatusPool.Free(callbackStatus);

            // cleanup and prepare to return the lists to the client
            foreach (WatbusAttributes attributes in listOfMemberAttributes)
            {
                CleanupWatbusAttributes(attributes);
                attributesPool.Free(attributes);
            }
            listOfMemberAttributes.Clear();
        }
        #endregion
    }
}
