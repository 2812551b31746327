/*
 * Builds and sends a set-class request that writes several members of one class instance in a
 * zone. The header is function, sub-function, class, instance and member count. Each member then
 * adds its id, its representation byte and its value, encoded according to the representation with
 * the most significant byte first. The sub-function is chosen by the temperature units, and the
 * reply goes to a GetAllValueResponse delegate registered under that sub-function with option 0.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Talvevan.EZZone.Watbus.Connection
{
    #region Set Classes Function

    internal class SetClassesFunction : BaseValueFunction
    {
        internal SetClassesFunction(IWatbusLink link, WatbusConnection connection)
            : base(link, connection) { }

        internal void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, List<WatbusAttributes> members, eTemperatureUnits temperatureUnits, GetAllValueResponse response)
        {
            PerformRangeChecks("SetClass", zoneId, classId, instanceId, 1);

            byte WatbusFunctionCode = 0x1;
            // 0xff is only a placeholder: every case that does not throw replaces it.
            byte WatbusSubFunction = 0xff;
            byte WatbusOption = 0x00;
            switch (temperatureUnits)
            {
                case eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE:
                    // Native units use 0x0a and Celsius uses 0x1a, which differ by 0x10 just as
                    // the get-class sub-functions 0x05 and 0x15 do.
                    WatbusSubFunction = 0xa;
                    break;
                case eTemperatureUnits.eTEMPERATURE_UNITS_CELSIUS:
                    WatbusSubFunction = 0x1a;
                    break;
                default:
                    throw new NotImplementedException(String.Format("Temperature units {0} not implemented", temperatureUnits));
            }

            // Filled into a fixed 512-byte buffer, then trimmed to the bytes actually written
            // before sending.
            byte[] writebuffer = new byte[512];
            int index = 0;
            writebuffer[index++] = WatbusFunctionCode;
            writebuffer[index++] = WatbusSubFunction;
            writebuffer[index++] = (byte)classId; // class id
            writebuffer[index++] = (byte)instanceId; // instance
            // The count is sent as one byte, i.e. its low 8 bits.
            writebuffer[index++] = (byte)members.Count; // number of members in setclasses
            foreach (WatbusAttributes watbusMember in members)
            {
                writebuffer[index++] = (byte)watbusMember.MemberId; // Member Id
                writebuffer[index++] = (byte)watbusMember.Representation; // Data Representation
                byte[] dataBytes;
                switch (watbusMember.Representation)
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
                        // BitConverter yields the machine's byte order. On a little-endian machine
                        // dataBytes[0] is the low byte, and the writes below reverse it, e.g.
                        // 0x1234 becomes bytes 0x34 0x12 here and is sent as 0x12 0x34.
                        dataBytes = BitConverter.GetBytes((UInt32)watbusMember.ValueAsLong);
                        break;
                    case DataRepresentation.FloatingPoint:
                        dataBytes = BitConverter.GetBytes(watbusMember.ValueAsFloat);
                        break;
                    case DataRepresentation.NullTerminatedString:
                        System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                        dataBytes = encoding.GetBytes(watbusMember.ValueAsString);
                        break;
                    default:
                        // ParameterReference takes its bytes from ValueAsCmi instead. Any other
                        // representation not listed above throws in the next switch.
                        dataBytes = new byte[0];
                        break;
                }
                switch (watbusMember.Representation)
                {
                    case DataRepresentation.Unsigned8Bit:
                    case DataRepresentation.Signed8Bit:
                        writebuffer[index++] = dataBytes[0];
                        break;
                    case DataRepresentation.Unsigned16Bit:
                    case DataRepresentation.Signed16Bit:
                    case DataRepresentation.RawShort:
                        writebuffer[index++] = dataBytes[1];
                        writebuffer[index++] = dataBytes[0];
                        break;
                    case DataRepresentation.Unsigned32Bit:
                    case DataRepresentation.Signed32Bit:
                    case DataRepresentation.FloatingPoint:
                    case DataRepresentation.Raw:
                        writebuffer[index++] = dataBytes[3];
                        writebuffer[index++] = dataBytes[2];
                        writebuffer[index++] = dataBytes[1];
                        writebuffer[index++] = dataBytes[0];
                        break;
                    case DataRepresentation.EnumeratedList:
                        // Sent as a list with a count of 1 followed by the low byte of the value.
                        writebuffer[index++] = (byte)1;
                        writebuffer[index++] = dataBytes[0];
                        break;
                    case DataRepresentation.WideEnumerationList:
                        // A count of 1 followed by the low 16 bits of the value, high byte first.
                        writebuffer[index++] = (byte)1;
                        writebuffer[index++] = dataBytes[1];
                        writebuffer[index++] = dataBytes[0];
                        break;
                    case DataRepresentation.ParameterReference:
                        // A parameter reference is three bytes: class, member, instance.
                        writebuffer[index++] = (byte)watbusMember.ValueAsCmi.ClassId;
                        writebuffer[index++] = (byte)watbusMember.ValueAsCmi.MemberId;
                        writebuffer[index++] = (byte)watbusMember.ValueAsCmi.InstanceId;
                        break;
                    case DataRepresentation.NullTerminatedString:
                        // The length byte counts the terminating zero, e.g. "ab" is sent as 3,
                        // 'a', 'b', 0. More than 254 UTF-8 bytes would wrap the length byte.
                        if (dataBytes.Length > 254)
                            throw new ArgumentOutOfRangeException("members", "String size exceeds 254 UTF-8 bytes.");
                        writebuffer[index++] = (byte)(dataBytes.Length + 1);
                        Array.Copy(dataBytes, 0, writebuffer, index, dataBytes.Length);
                        index += dataBytes.Length;
                        writebuffer[index++] = 0;
                        break;
                    default:
                        throw new NotImplementedException(String.Format("Representation {0} not implemented", watbusMember.Representation));
                }
            }

            // Trimmed, so the frame length is exactly the number of bytes written.
            Array.Resize(ref writebuffer, index);

            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, writebuffer, connection.RegisterCallback(WatbusSubFunction, WatbusOption, response));
        }
    }

    #endregion
}
