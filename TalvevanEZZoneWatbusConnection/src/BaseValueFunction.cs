/*
 * Decodes one typed member value from a received Watbus packet and releases the pooled lists such
 * values can hold. DecodeMemberValue reads a representation code byte at a moving cursor, then the
 * value bytes that code calls for, and stores the result in a WatbusAttributes object. The cursor
 * is passed by ref, so callers can decode several members in a row from one packet. List values
 * are taken from the intListPool inherited from BaseFunction; once a decoded value is no longer
 * needed, the caller passes it to CleanupWatbusAttributes so the lists go back to that pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Text;

namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// Provides functionality common between Get and GetList.
    /// </summary>
    internal class BaseValueFunction : BaseFunction
    {
        /// <summary>
        /// Both fields are created in the constructor, so instances of derived functions start with
        /// a ready attributes object and an empty integer list.
        /// </summary>
        internal WatbusAttributes watbusAttributes;
        internal List<int> listOfInts;

        internal BaseValueFunction(IWatbusLink link, WatbusConnection connection) : base(link, connection)
        {
            watbusAttributes = new WatbusAttributes();
            
            listOfInts = new List<int>();
        }

        /// <summary>
        /// DecodeMemberValue's result: None on success, UnhandledRepresentation for a code the
        /// switch does not know, InvalidPacket when the packet is too short for the value, and
        /// MemberReadError when the code byte is 0xFF.
        /// </summary>
        internal enum DecodeError
        {
            None,
            UnhandledRepresentation,
            InvalidPacket,
            MemberReadError
        }

        /// <summary>
        /// Parses the packet starting at nextPosition and determines the type of attribute.
        /// Advances the nextPosition pointer after the attribute or if none was found returns an error.
        /// </summary>
        internal DecodeError DecodeMemberValue(byte[] packet, ref int nextPosition, ref WatbusAttributes memberAttributes)
        {
            DecodeError decodeError = DecodeError.None;
            // A cursor already at or past the end is a caller error and throws; every later
            // shortage is reported as InvalidPacket instead.
            if (nextPosition >= packet.Length)
            {
                throw new ArgumentOutOfRangeException("nextPosition", "Received packet does not contain enough data to Decode a Value from.");
            }

            byte[] dataToDecode;
            byte tempDataRepresentation = packet[nextPosition++];

            DataRepresentation dataRep = (DataRepresentation)tempDataRepresentation;
            // Representation is stored before the 0xFF check, so even a member read error leaves
            // the raw code in memberAttributes.
            memberAttributes.Representation = dataRep;
       
            //was there an error in the packet for this member
            if (tempDataRepresentation == 0xFF)
            {
                return DecodeError.MemberReadError;
            }

            // Four bytes cover the widest fixed-size value; 16-bit cases use only indexes 0 and 1.
            dataToDecode = new byte[4];
  
            switch (dataRep)
            {
                // The byte is cast to sbyte, so 0xFE becomes -2, while the Unsigned8Bit case below
                // would give 254.
                case DataRepresentation.Signed8Bit:
                    {
                        if (nextPosition + 1 > packet.Length)
                        {
                            decodeError = DecodeError.InvalidPacket;
                            break;
                        }
                        memberAttributes.ValueAsLong = (sbyte)packet[nextPosition++];
                        break;
                    }
                case DataRepresentation.Unsigned8Bit:
                    if (nextPosition + 1 > packet.Length)
                    {
                        decodeError = DecodeError.InvalidPacket;
                        break;
                    }
                    memberAttributes.ValueAsLong = packet[nextPosition++];
                    break;
                // Skips one leading byte, then decodes the next two as an unsigned 16-bit value;
                // the Unsigned16Bit length check runs after the skip.
                case DataRepresentation.WideEnumerationList:
                    //fallthrough on purpose
                    nextPosition++;
                    goto case DataRepresentation.Unsigned16Bit;
                // The packet sends the most significant byte first, so the bytes are stored in
                // reverse order for BitConverter on a little-endian host: 0xFF 0xFE becomes -2
                // here and 65534 in the unsigned case.
                case DataRepresentation.Signed16Bit:
                    if (nextPosition + 2 > packet.Length)
                    {
                        decodeError = DecodeError.InvalidPacket;
                        break;
                    }
                    dataToDecode[1] = packet[nextPosition++];
                    dataToDecode[0] = packet[nextPosition++];
                    memberAttributes.ValueAsLong = BitConverter.ToInt16(dataToDecode, 0);
                    break;
                // RawShort shares the unsigned 16-bit path, so the result is always between 0 and
                // 65535.
                case DataRepresentation.RawShort:
                case DataRepresentation.Unsigned16Bit:
                    if (nextPosition + 2 > packet.Length)
                    {
                        decodeError = DecodeError.InvalidPacket;
                        break;
                    }
                    dataToDecode[1] = packet[nextPosition++];
                    dataToDecode[0] = packet[nextPosition++];
                    memberAttributes.ValueAsLong = BitConverter.ToUInt16(dataToDecode, 0);
                    break;
                // Four bytes in high-to-low order, reversed the same way; 0xFF 0xFF 0xFF 0xFE
                // gives -2.
                case DataRepresentation.Signed32Bit:
                    if (nextPosition + 4 > packet.Length)
                    {
                        decodeError = DecodeError.InvalidPacket;
                        break;
                    }
                    dataToDecode[3] = packet[nextPosition++];
                    dataToDecode[2] = packet[nextPosition++];
                    dataToDecode[1] = packet[nextPosition++];
                    dataToDecode[0] = packet[nextPosition++];
                    memberAttributes.ValueAsLong = BitConverter.ToInt32(dataToDecode, 0);
                    break;
                // Raw shares this path; ToUInt32 keeps values up to 4294967295 positive when they
                // are widened to long.
                case DataRepresentation.Unsigned32Bit:
                case DataRepresentation.Raw:
                    if (nextPosition + 4 > packet.Length)
                    {
                        decodeError = DecodeError.InvalidPacket;
                        break;
                    }
                    dataToDecode[3] = packet[nextPosition++];
                    dataToDecode[2] = packet[nextPosition++];
                    dataToDecode[1] = packet[nextPosition++];
                    dataToDecode[0] = packet[nextPosition++];
                    memberAttributes.ValueAsLong = BitConverter.ToUInt32(dataToDecode, 0);
                    break;
                // An IEEE single is built from the same reversed byte order: 0x3F 0x80 0x00 0x00
                // yields 1.0. The result goes into ValueAsFloat, not ValueAsLong.
                case DataRepresentation.FloatingPoint:
                    if (nextPosition + 4 > packet.Length)
                    {
                        decodeError = DecodeError.InvalidPacket;
                        break;
                    }
                    dataToDecode[3] = packet[nextPosition++];
                    dataToDecode[2] = packet[nextPosition++];
                    dataToDecode[1] = packet[nextPosition++];
                    dataToDecode[0] = packet[nextPosition++];
                    memberAttributes.ValueAsFloat = BitConverter.ToSingle(dataToDecode, 0);
                    break;
                // A parameter reference is three single bytes, read in order as class, member and
                // instance ids.
                case DataRepresentation.ParameterReference:
                    if (nextPosition + 3 > packet.Length)
                    {
                        decodeError = DecodeError.InvalidPacket;
                        break;
                    }
                    Cmi cmi = new Cmi();
                    cmi.ClassId = packet[nextPosition++];
                    cmi.MemberId = packet[nextPosition++];
                    cmi.InstanceId = packet[nextPosition++];
                    memberAttributes.ValueAsCmi = cmi;
                    break;
                case DataRepresentation.NullTerminatedString:
                    {
                        if (nextPosition >= packet.Length)
                        {
                            return DecodeError.InvalidPacket;
                        }

                        // A length byte comes first, so a string holds at most 255 bytes, counting
                        // its terminator.
                        int num_chars = packet[nextPosition++];

                        if (nextPosition + num_chars > packet.Length)
                        {
                            decodeError = DecodeError.InvalidPacket;
                            break;
                        }
                        else
                        {
                            UTF8Encoding encoding = new UTF8Encoding();
                            StringBuilder builder = new StringBuilder();
                            byte[] buffer = new byte[num_chars];
                            // The cursor advances over all num_chars bytes, but the last one is
                            // not copied, so its buffer slot stays zero. For length 4 with
                            // 'a','b','c',0 the result is "abc"; a length of 0 gives an empty
                            // string.
                            for (int i = 0; i < num_chars; ++i)
                            {
                                if (i < (num_chars - 1))
                                    buffer[i] = packet[nextPosition];
                                nextPosition++;
                            }

                            // Any '\0' characters are removed, so a terminator or padding inside
                            // the buffer never appears in the string.
                            memberAttributes.ValueAsString = builder.Append(encoding.GetChars(buffer)).ToString().Replace("\0", "");
                            break;
                        }
                    }
                // A count byte is followed by four bytes per entry (start, end and two mask
                // bytes). The cursor moves past every entry, so decoding can continue after this
                // member.
                case DataRepresentation.IndicatorList:
                    {
                        if (nextPosition >= packet.Length)
                        {
                            return DecodeError.InvalidPacket;
                        }

                        int num_chars = packet[nextPosition++];
                        if (nextPosition + (num_chars * 4) > packet.Length)
                        {
                            return DecodeError.InvalidPacket;
                        }
                        else
                        {
                            for (int i = 0; i < num_chars; i++)
                            {
                                int start = packet[nextPosition++];
                                int end = packet[nextPosition++];
                                byte mask1 = packet[nextPosition++];
                                byte mask0 = packet[nextPosition++];
                            }
                            break;
                        }
                    }
                case DataRepresentation.ListOfBytes:
                    {
                        if (nextPosition >= packet.Length)
                        {
                            return DecodeError.InvalidPacket;
                        }

                        int num_chars = packet[nextPosition++];                      
                        // The list comes from the shared pool. It is returned at once if the
                        // packet is short; otherwise memberAttributes owns it until
                        // CleanupWatbusAttributes frees it.
                        List<int> bytes = intListPool.Get();
                        if (nextPosition + (num_chars) > packet.Length)
                        {
                            intListPool.Free(bytes);
                            return DecodeError.InvalidPacket;
                        }
                        else
                        {
                            for (int i = 0; i < num_chars; i++)
                            {
                                bytes.Add(packet[nextPosition++]);
                            }
                            memberAttributes.ValueAsListOfNumbers = bytes;
                            break;
                        }
                    }
                // A count byte is followed by two bytes per value, high byte first; count 2 with
                // 00 01 01 00 gives [1, 256]. The check needs numInts * 2 bytes after the count.
                case DataRepresentation.ListOfInts:
                    {
                        if (nextPosition >= packet.Length)
                        {
                            return DecodeError.InvalidPacket;
                        }

                        int numInts = packet[nextPosition++];                     
                        // This is pooled in the same way as the byte list: it is freed here on a
                        // short packet, otherwise it is handed to memberAttributes.
                        List<int> ints = intListPool.Get();
                        dataToDecode[3] = (byte)0;
                        dataToDecode[2] = (byte)0;
                        if (nextPosition + (numInts * 2) > packet.Length)
                        {
                            intListPool.Free(ints);
                            return DecodeError.InvalidPacket;
                        }
                        else
                        {
                            for (int i = 0; i < numInts; i++)
                            {
                                dataToDecode[1] = packet[nextPosition++];
                                dataToDecode[0] = packet[nextPosition++];
                                ints.Add(BitConverter.ToUInt16(dataToDecode, 0));
                            }
                        }
                            memberAttributes.ValueAsListOfNumbers = ints;
                        break;
                    }
                // Skips one leading byte, then reads a single unsigned byte, in the same way
                // WideEnumerationList leads into the 16-bit case.
                case DataRepresentation.EnumeratedList:
                    nextPosition++;
                    goto case DataRepresentation.Unsigned8Bit;
                // For an unknown code, only the representation byte has been consumed, so the
                // cursor is left just after it.
                default:
                    decodeError = DecodeError.UnhandledRepresentation;
                    break;
            }
            // Fixed-size failures arrive here by break with the cursor just after the code byte
            // (and any skipped byte), because bounds are checked before the value is read.
            return decodeError;
        }

        /// <summary>
        /// Clears and returns both pooled lists, then sets them to null. A second call therefore
        /// skips them and cannot free the same list into the pool twice.
        /// </summary>
        internal void CleanupWatbusAttributes(WatbusAttributes obj)
        {
            if (obj.ValueAsListOfNumbers != null)
            {
                obj.ValueAsListOfNumbers.Clear();
                intListPool.Free(obj.ValueAsListOfNumbers);
                obj.ValueAsListOfNumbers = null;
            }

            if (obj.EnumerationList != null)
            {
                obj.EnumerationList.Clear();
                intListPool.Free(obj.EnumerationList);
                obj.EnumerationList = null;
            }
        }
    }
}
