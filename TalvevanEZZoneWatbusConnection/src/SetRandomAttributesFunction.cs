/*
 * Writes values to a list of class, member and instance items on one zone of a device and reports
 * back which items the device did not set. AsyncSet range-checks the zone, picks the function code
 * from the temperature unit, encodes each item's representation and value into a frame with the
 * most significant byte first, registers the caller's callback with the connection under that
 * function code and sends the frame through the link. ProcessResponse later gets the reply or a
 * timeout together with that registered request, and calls the callback once with the error list
 * and a pooled status object.
 */
using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// Implements the SetRandomAttributes
    /// </summary>
    internal class SetRandomAttributesFunction : BaseValueFunction
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="link">the point of departure and arrival</param>
        /// <param name="connection">the class responsible for maintaining requests made</param>
        internal SetRandomAttributesFunction(IWatbusLink link, WatbusConnection connection)
            : base(link, connection)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns as soon as the frame is handed to the link; the outcome arrives only through
        /// response. Only the zone is range-checked: each item's class, member and instance, and
        /// the item count, are cast to byte, so values above 255 keep just their low 8 bits. An
        /// empty members list sends a three-byte frame with count 0.
        /// </summary>
        internal void AsyncSet(DeviceType deviceType, int zoneId, List<WatbusAttributes> members
            , eTemperatureUnits temperatureUnits, SetRandomValuesResponse response)
        {
            // validate
            PerformRangeChecks("SetRandomAttributes", zoneId, 1, 1, 1);

            // The function code and the subchannel are what RegisterCallback is given to file the
            // callback that ProcessResponse later finds.
            byte watbusFunction = 0x01;
            byte watbusFunctionCode;
            byte subChannel = 0;

            // set the temperature byte
            switch (temperatureUnits)
            {
                // Native units use code 0x09 and Celsius 0x19. Any other unit throws here, before
                // a frame is built or a callback registered.
                case eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE:
                    watbusFunctionCode = 0x09;
                    break;
                case eTemperatureUnits.eTEMPERATURE_UNITS_CELSIUS:
                    watbusFunctionCode = 0x19;
                    break;
                default:
                    throw new NotImplementedException(string.Format("Temperature units {0} not implemented", temperatureUnits));
            }
            
            // create buffer
            byte[] buffer = new byte[512];
            // The frame is built in a fixed 512-byte array and trimmed to bufferCount before
            // sending, so items whose encoding passes 512 bytes throw IndexOutOfRangeException.
            int bufferCount = 0;

            // add attribute data
            buffer[bufferCount++] = watbusFunction;
            buffer[bufferCount++] = watbusFunctionCode;
            // Frame layout: function, function code, item count, then for each item its class,
            // member, instance, representation and value bytes.
            buffer[bufferCount++] = (byte)members.Count;

            foreach (WatbusAttributes attribute in members)
            {
                buffer[bufferCount++] = (byte)attribute.ClassId;
                buffer[bufferCount++] = (byte)attribute.MemberId;
                buffer[bufferCount++] = (byte)attribute.Instance;
                buffer[bufferCount++] = (byte)attribute.Representation;
                // The value bytes come from BitConverter in host byte order. The second switch
                // picks them by index, so on a little-endian host valueBytes[0] is the least
                // significant byte and the frame carries them reversed, most significant first.
                byte[] valueBytes;
                switch (attribute.Representation)
                {
                    case DataRepresentation.Unsigned8Bit:
                    case DataRepresentation.Signed8Bit:
                    case DataRepresentation.Unsigned16Bit:
                    case DataRepresentation.Signed16Bit:
                    case DataRepresentation.Unsigned32Bit:
                    case DataRepresentation.Signed32Bit:
                    case DataRepresentation.EnumeratedList:
                    case DataRepresentation.WideEnumerationList:
                    case DataRepresentation.Raw:
                    case DataRepresentation.RawShort:
                        // Integer-like representations keep only the low 1, 2 or 4 bytes, so an
                        // out-of-range value is cut without error: Unsigned8Bit with 300 (0x12C)
                        // sends 0x2C, and Unsigned16Bit with 0x1234 sends 12 34.
                        valueBytes = BitConverter.GetBytes(attribute.ValueAsLong);
                        break;
                    case DataRepresentation.FloatingPoint:
                        valueBytes = BitConverter.GetBytes(attribute.ValueAsFloat);
                        break;
                    case DataRepresentation.NullTerminatedString:
                        System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                        valueBytes = encoding.GetBytes(attribute.ValueAsString);
                        break;
                    default:
                        // Representations not listed get no value bytes; ParameterReference is
                        // then written from ValueAsCmi, and the rest throw in the next switch.
                        valueBytes = new byte[0];
                        break;
                }
                switch (attribute.Representation)
                {
                    case DataRepresentation.Unsigned8Bit:
                    case DataRepresentation.Signed8Bit:
                        buffer[bufferCount++] = valueBytes[0];
                        break;
                    case DataRepresentation.Unsigned16Bit:
                    case DataRepresentation.Signed16Bit:
                    case DataRepresentation.RawShort:
                        buffer[bufferCount++] = valueBytes[1];
                        buffer[bufferCount++] = valueBytes[0];
                        break;
                    case DataRepresentation.Unsigned32Bit:
                    case DataRepresentation.Signed32Bit:
                    case DataRepresentation.FloatingPoint:
                    case DataRepresentation.Raw:
                        buffer[bufferCount++] = valueBytes[3];
                        buffer[bufferCount++] = valueBytes[2];
                        buffer[bufferCount++] = valueBytes[1];
                        buffer[bufferCount++] = valueBytes[0];
                        break;
                    case DataRepresentation.EnumeratedList:
                        buffer[bufferCount++] = 0x01;  // a one-entry list: count 1, then the entry
                        buffer[bufferCount++] = valueBytes[0];
                        break;
                    case DataRepresentation.WideEnumerationList:
                        buffer[bufferCount++] = 0x01; // a one-entry list: count 1, then the two-byte entry
                        buffer[bufferCount++] = valueBytes[1];
                        buffer[bufferCount++] = valueBytes[0];
                        break;
                    // A parameter reference is sent as the referenced item's class, member and
                    // instance bytes, with no value bytes.
                    case DataRepresentation.ParameterReference:
                        buffer[bufferCount++] = (byte)attribute.ValueAsCmi.ClassId;
                        buffer[bufferCount++] = (byte)attribute.ValueAsCmi.MemberId;
                        buffer[bufferCount++] = (byte)attribute.ValueAsCmi.InstanceId;
                        break;
                    case DataRepresentation.NullTerminatedString:
                        // The length byte counts the terminating zero, so "abc" is sent as 04 61
                        // 62 63 00. More than 254 UTF-8 bytes would wrap the length byte.
                        if (valueBytes.Length > 254)
                            throw new ArgumentOutOfRangeException("members", "String size exceeds 254 UTF-8 bytes.");
                        buffer[bufferCount++] = (byte)(valueBytes.Length + 1);
                        Array.Copy(valueBytes, 0, buffer, bufferCount, valueBytes.Length);
                        bufferCount += valueBytes.Length;
                        buffer[bufferCount++] = 0x00;
                        break;
                    // Throwing here stops the send part-way through the list; nothing is sent and
                    // no callback is registered, because RegisterCallback is only called at
                    // dispatch.
                    case DataRepresentation.ListOfInts:
                    default:
                        throw new NotImplementedException(string.Format("Representation {0} not implemented", attribute.Representation));
                }
            }

            // resize the buffer
            Array.Resize<byte>(ref buffer, bufferCount);

            // dispatch
            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply
                , buffer, connection.RegisterCallback(watbusFunctionCode, subChannel, response));
        }

        /// <summary>
        /// Decodes the reply: function, item count, then per item its class, member and instance
        /// followed by the value as the device keeps it, or 0xFF where the item was not set. The
        /// callback gets the items that were not set.
        /// </summary>
        internal void ProcessResponse(int packetLength, byte[] packet, ResponseData originalRequest, bool timeout)
        {
            // The status object comes from a static pool shared by all functions and goes back to
            // it right after the callback, so the callback must copy anything it needs from it.
            CallbackStatusInfo callbackStatus = callbackStatusPool.Get();
            List<Cmi> listOfErrors = new List<Cmi>();
            callbackStatus.Status = CallbackStatus.CompletedSuccessfully;
            callbackStatus.Message = null;

            // On timeout the packet is not read and the callback gets an empty error list with
            // status Incomplete.
            if (!timeout)
            {
                byte ackFunction = packet[BaseFunction.FUNCTION];
                // A mismatched function code is reported as an exception response when it is 0x50
                // or higher, otherwise as an unexpected code.
                if (ackFunction != originalRequest.WatbusFunction)
                {
                    callbackStatus.Status = CallbackStatus.CompletedException;
                    if (ackFunction >= EXCEPTION_RESPONSE)
                        callbackStatus.Message = string.Format("Exception response in ProcessSetRandomValuesResponse, code: {0}", ackFunction);
                    else
                        callbackStatus.Message = string.Format("Unexpected Function code: got: {0}, expected: {1}", ackFunction, originalRequest.WatbusFunction);
                }
                else if (packetLength < 3)
                {
                    callbackStatus.Status = CallbackStatus.CompletedException;
                    callbackStatus.Message = string.Format("Incorrect packet size in ProcessSetRandomValuesResponse, got:{0}, need at least 3", packetLength);
                }
                else
                {
                    // One pooled attributes object serves as scratch space for every item's value.
                    // The decoded value is thrown away; only the error DecodeMemberValue returns
                    // decides what happens to the item.
                    WatbusAttributes attributes = attributesPool.Get();
                    int currentIndex = 3;
                    // The loop runs for the item count in packet[2] and stops early on the first
                    // error other than MemberReadError. Items already collected in listOfErrors
                    // are still passed to the callback.
                    for (int i = 0; i < packet[2] && callbackStatus.Status == CallbackStatus.CompletedSuccessfully; i++)
                    {
                        Cmi cmi = new Cmi(packet[currentIndex], packet[currentIndex + 1], packet[currentIndex + 2]);
                        currentIndex += 3;
                        DecodeError decodeError = DecodeMemberValue(packet, ref currentIndex, ref attributes);
                        // An item that decodes as MemberReadError is one the device did not set;
                        // it is added to listOfErrors and decoding goes on. For example, a reply
                        // with two items where only the second reports MemberReadError completes
                        // successfully with that one item in the list.
                        if (decodeError == DecodeError.MemberReadError)
                        {
                            listOfErrors.Add(cmi);
                        }
                        else if (decodeError != DecodeError.None)
                        {
                            callbackStatus.Status = CallbackStatus.CompletedException;
                            callbackStatus.Message = string.Format("Invalid packet in ProcessSetRandomValuesResponse, got {0} bytes for {1}", packetLength, cmi);
                        }
                    }
                    CleanupWatbusAttributes(attributes);
                    attributesPool.Free(attributes);
                }
            }
            else
            {
                callbackStatus.Status = CallbackStatus.Incomplete;
                callbackStatus.Message = "Time out";
            }

            // The cast holds because AsyncSet registered a SetRandomValuesResponse for this
            // function code.
            SetRandomValuesResponse responseCallback = (SetRandomValuesResponse)originalRequest.ResponseHandler;
            // Callback exceptions are logged only, so the status still goes back to the pool.
            try
            {
                responseCallback(listOfErrors, callbackStatus);
            }
            catch (Exception ex)
            {
                DebugException(ex);
            }
            callbackStatusPool.Free(callbackStatus);
        }

        #endregion
    }
}
