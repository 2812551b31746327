using System;
using System.Collections.Generic;
using System.Text;
using ExtendedObjectPool;
namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// Writes member values of several types. Every request has the form function 1, function
    /// code, class, member, instance, representation, then the value, with no sub-function byte.
    /// The Sync methods share instance fields for status, so concurrent waits on one instance are
    /// not independent.
    /// </summary>
    internal class SetValueFunction : BaseValueFunction
    {
        internal SetValueFunction(IWatbusLink link, WatbusConnection connection)
            : base(link, connection)
        {
        }

        #region int methods

        /// <summary>
        /// Set a value on the device using the default Watbus DT Command Type and Units
        /// other methods exist to change there parameters. This only exists for backwards compatibility
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zoneId"></param>
        /// <param name="classId"></param>
        /// <param name="instanceId"></param>
        /// <param name="memberId"></param>
        /// <param name="representation"></param>
        /// <param name="value"></param>
        /// <param name="response"></param>
        internal void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, long value, GetSetValueResponse response)
        {
            // Forwards with native temperature units.
            this.AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE, response);
        }
        /// <summary>
        /// set a value on the device running in the specified zone, changing the value of the specified member
        /// in a given class / instance
        /// </summary>
        /// <param name="deviceType">the device type set the value on, typically controller, zone module or output module</param>
        /// <param name="zone">the zone the device you are attempting to alter is running</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        /// <param name="response">the asynchronous response delegate</param>
        internal void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId,DataRepresentation representation, long Value, eTemperatureUnits temperatureUnits, GetSetValueResponse response)
        {
            // Ranges are checked before any packet is built, so a bad argument throws with nothing
            // registered or sent.
            PerformRangeChecks("SetValue(long)", zoneId, classId, instanceId, memberId);

            int packetSize=0;
            long representationMax=0;
            long representationMin=0;
            byte Function = 1;
            // Every set request uses function code 4 for native units and 20 for Celsius. Other
            // units throw before anything is sent.
            byte WatbusFunctionCode;
            // Sub-function 0 is only handed to RegisterCallback and is never written into the
            // packet.
            byte WatbusSubFunction = 0;

            //setting temperature units to nativeFahrenheit or Celsius
            switch(temperatureUnits)
            {
                case eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE:
                    WatbusFunctionCode = 4;
                    break;
                case eTemperatureUnits.eTEMPERATURE_UNITS_CELSIUS:
                    WatbusFunctionCode = 20;
                    break;
                default:
                    throw new NotImplementedException(String.Format("Temperature units {0} not implemented", temperatureUnits));
            }

            //Truncate Value to 8,16,32 bit signed/unsigned int
            switch(representation)
            {
                // Each case sets the allowed range and the packet size: six header bytes plus the
                // value bytes. For example, 16-bit gives 6 + 2 = 8. The two enumerated list types
                // add one extra leading byte.
                case(DataRepresentation.Unsigned8Bit)://8 bit unsigned
                    representationMax = 255;
                    representationMin = 0;
                    packetSize=7;
                    break;
                case(DataRepresentation.Signed8Bit)://8 bit signed
                    representationMax = 127;
                    representationMin = -128;
                    packetSize=7;
                    break;
                case(DataRepresentation.EnumeratedList):
                    representationMax = 255;
                    representationMin = 0;
                    packetSize=8;
                    break;
                case(DataRepresentation.Unsigned16Bit)://16 bit unsigned
                // RawShort shares the unsigned 16-bit range and layout.
                case(DataRepresentation.RawShort):
                    representationMax = 65535;
                    representationMin = 0;
                    packetSize=8;
                    break;
                case(DataRepresentation.Signed16Bit)://16 bit signed
                    representationMax = 32767;
                    representationMin = -32768;
                    packetSize=8;
                    break;
                // Wide enumerations accept the signed 16-bit range and send two value bytes after
                // the leading byte.
                case(DataRepresentation.WideEnumerationList):
                    representationMax = 32767;
                    representationMin = -32768;
                    packetSize=9;
                    break;
                case(DataRepresentation.Unsigned32Bit)://32 bit unsigned
                // Raw shares the unsigned 32-bit range and layout.
                case(DataRepresentation.Raw):
                    representationMax = 4294967295;
                    representationMin = 0;
                    packetSize=10;
                    break;
                case(DataRepresentation.Signed32Bit)://32 bit signed
                    representationMax = 2147483647;
                    representationMin = -2147483648;
                    packetSize=10;
                    break;
                // Any other representation, including float and string, is refused here. Those
                // types have their own overloads.
                default:
                    throw new System.ArgumentOutOfRangeException("Representation", "DataRepresentation used in SetValue( ... int Value ...) invalid");
            }

            // Out-of-range values throw rather than being truncated. Examples are 256 as
            // Unsigned8Bit or -1 as Unsigned16Bit.
            if(Value<representationMin || Value>representationMax)
            {
                throw new System.ArgumentOutOfRangeException("Representation", "Value out of range for given DataRepresentation in SetValue( ... int Value ...)");
            }

            byte[] packet=new byte[packetSize];
            // BitConverter returns the eight bytes of the long in host order. The indexes below
            // assume a little-endian host, where byte 0 is the least significant.
            Byte[] valueInBytes=BitConverter.GetBytes(Value);
            packet[0] = Function;	//	Function number
            packet[1] = WatbusFunctionCode;	//	Watbus function code
            packet[2] = (byte)classId;		//	Class ID
            packet[3] = (byte)memberId;		//	Member ID
            packet[4] = (byte)instanceId;	//	Instance ID

            // The representation's enum value goes out as one byte so the device knows how to read
            // the bytes that follow.
            packet[5] = (byte)representation;

            // Value bytes are written most significant first. Signed16Bit -2 is FE FF in
            // valueInBytes and is sent as FF FE. Unsigned32Bit 4294967295 sends its low four
            // bytes, FF FF FF FF.
            switch(representation)
            {
                case(DataRepresentation.Unsigned8Bit):
                // Signed values are already in two's complement, so -1 as Signed8Bit is sent as
                // 0xFF.
                case(DataRepresentation.Signed8Bit):
                    packet[6] = valueInBytes[0];
                    break;
                case(DataRepresentation.EnumeratedList):
                    // A fixed byte of 1 precedes the single value byte; the size set above leaves
                    // room for it.
                    packet[6] = 1;
                    packet[7] = valueInBytes[0];
                    break;
                case(DataRepresentation.Unsigned16Bit):
                case(DataRepresentation.Signed16Bit):
                case(DataRepresentation.RawShort):
                    packet[6] = valueInBytes[1];
                    packet[7] = valueInBytes[0];
                    break;
                case(DataRepresentation.WideEnumerationList):
                    // Same fixed leading 1 as EnumeratedList, followed by two value bytes, high
                    // first.
                    packet[6] = 1;
                    packet[7] = valueInBytes[1];
                    packet[8] = valueInBytes[0];
                    break;
                case(DataRepresentation.Unsigned32Bit):
                case(DataRepresentation.Signed32Bit):
                case(DataRepresentation.Raw):
                    packet[6] = valueInBytes[3];
                    packet[7] = valueInBytes[2];
                    packet[8] = valueInBytes[1];
                    packet[9] = valueInBytes[0];
                    break;
            }

            

            // Register first, because the returned transaction id is sent with the packet.
            uint transactionId=connection.RegisterCallback(WatbusFunctionCode, WatbusSubFunction, response);

            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, packet, transactionId);
        }

        /// <summary>
        /// sets the value of a given class member on the given talvevan watbus device, synchronous
        /// </summary>
        /// <param name="zone">the zone that is running on the device you wish to alter a value in</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        public void SyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, long value)
        {
            // A reply that came after an earlier call timed out left the handle set; every SyncSet
            // shares it.
            waitForCompletion.Reset();
            // The empty catch only rethrows with the original stack. Argument errors from AsyncSet
            // reach the caller before any wait.
            try
            {
                AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE, ResponseHandler);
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
            // ResponseHandler copies the status before setting the event, so it is current here.
            if (callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
            {
                return;
            }
            else
            {
                throw new ApplicationException(callbackStatus.Message);
            }
        }
        /// <summary>
        /// sets the value of a given class member on the given talvevan watbus device
        /// </summary>
        /// <param name="zone">the zone that is running on the device you wish to alter a value in</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        public void SyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, long value, eTemperatureUnits temperatureUnits)
        {
            waitForCompletion.Reset();
            // Same as the overload above, but passes the caller's temperature units.
            try
            {
                AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, temperatureUnits, ResponseHandler);
            }
            catch
            {
                throw;
            }

            // Waits at most WAIT_FOR_TIMEOUT, like the native-units overload.
            bool success = waitForCompletion.WaitOne(WAIT_FOR_TIMEOUT);
            if (!success)
            {
                throw new ApplicationException(String.Concat("timed out on response. Connection.IsOpen == ", connection.IsOpen().ToString()));
            }
            if (callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
            {
                return;
            }
            else
            {
                throw new ApplicationException(callbackStatus.Message);
            }
        }
        #endregion
        #region float methods
        /// <summary>
        /// set the value on a given class, instance, memberid to a float
        /// </summary>
        /// <param name="deviceType">the device type you wish to set the value on, typically controller, zone module or output module</param>
        /// <param name="zoneId">the zone the device you are attempting to alter is running</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        /// <param name="response">the asynchronous response delegate</param>
        public void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, float value, GetSetValueResponse response)
        {
            // Forwards with native temperature units and the representation as given.
            this.AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE, response);
        }
        /// <summary>
        /// set the value on a given class, instance, memberid to a float
        /// </summary>
        /// <param name="deviceType">the device type you wish to set the value on, typically controller, zone module or output module</param>
        /// <param name="zoneId">the zone the device you are attempting to alter is running</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="value">the value you wish to set in the device</param>
        /// <param name="response">the asynchronous response delegate</param>
        public void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, float value, eTemperatureUnits temperatureUnits, GetSetValueResponse response)
        {
            // Uses FloatingPoint as the representation.
            this.AsyncSet(deviceType, zoneId, classId, instanceId, memberId, DataRepresentation.FloatingPoint, value, temperatureUnits, response);
        }

        /// <summary>
        /// sets the value of a given class member on the given talvevan watbus device, asynchronous
        /// </summary>
        /// <param name="zone">the zone that is running on the device you wish to alter a value in</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        /// <param name="response">the asynchronous response delegate</param>
        public void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, float value, eTemperatureUnits temperatureUnits, GetSetValueResponse response)
        {
            PerformRangeChecks("SetValue(float)", zoneId, classId, instanceId, memberId);

            // A float always takes four value bytes, so the packet is a fixed 6 + 4 = 10 bytes.
            int packetSize = 10;
            byte Function = 1;
            byte WatbusFunctionCode;
            byte WatbusSubFunction = 0;
            byte[] packet = new byte[packetSize];
            // BitConverter returns the IEEE 754 single in host order. On a little-endian host,
            // 1.0f is 00 00 80 3F, and the reversal below sends 3F 80 00 00.
            Byte[] valueInBytes = BitConverter.GetBytes(value);

            // Any unit other than native or Celsius throws here, after the packet is built but
            // before anything is registered or sent.
            switch (temperatureUnits)
            {
                case eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE:
                    WatbusFunctionCode = 4;
                    break;
                case eTemperatureUnits.eTEMPERATURE_UNITS_CELSIUS:
                    WatbusFunctionCode = 20;
                    break;
                default:
                    throw new NotImplementedException(String.Format("Temperature units {0} not implemented", temperatureUnits));
            }

            packet[0] = Function;	//	Function number
            packet[1] = WatbusFunctionCode;	//	Watbus function code
            packet[2] = (byte)classId;		//	Class ID
            packet[3] = (byte)memberId;		//	Member ID
            packet[4] = (byte)instanceId;	//	Instance ID

            // The representation is written as given; nothing here checks that it names a float
            // type.
            packet[5] = (byte)representation;

            //write the value in reversed byte order
            packet[6] = valueInBytes[3];
            packet[7] = valueInBytes[2];
            packet[8] = valueInBytes[1];
            packet[9] = valueInBytes[0];

            // The callback is registered inside the call, so its transaction id is ready when the
            // packet is sent.
            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, packet, connection.RegisterCallback(WatbusFunctionCode, WatbusSubFunction, response));
        }

        /// <summary>
        /// sets the value of a given class member on the given talvevan watbus device, synchronous
        /// </summary>
        /// <param name="zone">the zone that is running on the device you wish to alter a value in</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        public void SyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, float value)
        {
            waitForCompletion.Reset();
            try
            {
                AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE, ResponseHandler);
            }
            catch
            {
                throw;
            }

            // Waits with no time-out, unlike the integer SyncSet, so it returns only after
            // ResponseHandler has run.
            waitForCompletion.WaitOne();
            if (callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
            {
                return;
            }
            else
            {
                throw new ApplicationException(callbackStatus.Message);
            }
        }
        /// <summary>
        /// sets the value of a given class member on the given talvevan watbus device
        /// </summary>
        /// <param name="zone">the zone that is running on the device you wish to alter a value in</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        public void SyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, float value, eTemperatureUnits temperatureUnits)
        {
            waitForCompletion.Reset();
            try
            {
                AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, temperatureUnits, ResponseHandler);
            }
            catch
            {
                throw;
            }

            // Waits with no time-out; it returns only after ResponseHandler has set the event.
            waitForCompletion.WaitOne();
            if (callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
            {
                return;
            }
            else
            {
                throw new ApplicationException(callbackStatus.Message);
            }
        }
        #endregion
        #region string methods
        /// <summary>
        /// sets the value of a given class, instance, memberid to a string
        /// </summary>
        /// <param name="deviceType">the device type you wish to set the value on, typically controller, zone module or output module</param>
        /// <param name="zoneId">the zone the device you are attempting to alter is running</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        /// <param name="response">the asynchronous response delegate</param>
        public void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, String value, GetSetValueResponse response)
        {
            // Forwards with native temperature units.
            this.AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE, response);
        }
        /// <summary>
        /// sets the value of a given class, instance, memberid to a sring using a watbusDT command type
        /// </summary>
        /// <param name="deviceType">the device type you wish to set the value on, typically controller, zone module or output module</param>
        /// <param name="zoneId">the zone the device you are attempting to alter is running</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="value">the value you wish to set in the device</param>
        /// <param name="response">the asynchronous response delegate</param>
        public void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, String value, eTemperatureUnits temperatureUnits, GetSetValueResponse response)
        {
            // Uses NullTerminatedString as the representation.
            this.AsyncSet(deviceType, zoneId, classId, instanceId, memberId, DataRepresentation.NullTerminatedString, value, temperatureUnits, response);
        }

        /// <summary>
        /// sets the value of a given class member on the given talvevan watbus device, asynchronous
        /// </summary>
        /// <param name="zone">the zone that is running on the device you wish to alter a value in</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        /// <param name="response">the asynchronous response delegate</param>
        public void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, String value, eTemperatureUnits temperatureUnits, GetSetValueResponse response)
        {
            // Checked before the range checks, because the UTF-8 byte count below cannot take
            // null.
            if (value == null)
            {
                throw new ArgumentNullException("value", "The string Value cannot be null when calling SetValue() with a string parameter.");
            }

            PerformRangeChecks("SetValue(string)", zoneId, classId, instanceId, memberId);

            UTF8Encoding utf8Encoding = new System.Text.UTF8Encoding();
            // The length is counted in UTF-8 bytes, not characters. "é" counts as 2.
            int valueByteCount = utf8Encoding.GetByteCount(value);
            // The one-byte length counts the terminator too, so at most 254 bytes of text fit.
            if (valueByteCount > 254)
            {
                throw new ArgumentOutOfRangeException("value", "String size exceeds 254 UTF-8 bytes.");
            }

            //establish the packet sizing (packetsize = UTF-8 byte count + header, length byte and null)
            int packetSize = 8 + (valueByteCount);
            byte Function = 1;
            byte WatbusFunctionCode;
            byte WatbusSubFunction = 0;
            byte[] valueBytesUTF8 = new byte[valueByteCount];
            // Size is six header bytes, one length byte, the text and a terminating zero. "ABC"
            // needs 6 + 1 + 3 + 1 = 11.
            byte[] packet = new byte[packetSize];

            switch (temperatureUnits)
            {
                case eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE:
                    WatbusFunctionCode = 4;
                    break;
                case eTemperatureUnits.eTEMPERATURE_UNITS_CELSIUS:
                    WatbusFunctionCode = 20;
                    break;
                default:
                    throw new NotImplementedException(String.Format("Temperature units {0} not implemented", temperatureUnits));
            }

            packet[0] = Function;	//	Function number
            packet[1] = WatbusFunctionCode;	//	Watbus function code
            packet[2] = (byte)classId;		//	Class ID
            packet[3] = (byte)memberId;		//	Member ID
            packet[4] = (byte)instanceId;	//	Instance ID

            packet[5] = (byte)representation;

            //Encode the value as UTF-8 bytes into the packet
            packet[6] = (byte)(valueByteCount + 1);
            // The length byte written just above includes the terminator, so "ABC" sends 4. An
            // empty string sends length 1 and only the zero.
            valueBytesUTF8 = utf8Encoding.GetBytes(value);

            // Text bytes start at index 7, right after the length byte.
            for (int i = 0; i < valueByteCount; i++)
            {
                packet[7 + i] = valueBytesUTF8[i];
            }

            //append a null to end of packet
            packet[packetSize - 1] = 0;

            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, packet, connection.RegisterCallback(WatbusFunctionCode, WatbusSubFunction, response));
        }


        /// <summary>
        /// sets the value of a given class member on the given talvevan watbus device, synchronous
        /// </summary>
        /// <param name="zone">the zone that is running on the device you wish to alter a value in</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        public void SyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, String value)
        {
            waitForCompletion.Reset();
            try
            {
                AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE, ResponseHandler);
            }
            catch
            {
                throw;
            }

            // Waits with no time-out; it returns only after ResponseHandler has run.
            waitForCompletion.WaitOne();
            if (callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
            {
                return;
            }
            else
            {
                throw new ApplicationException(callbackStatus.Message);
            }
        }
        /// <summary>
        /// sets the value of a given class member on the given talvevan watbus device
        /// </summary>
        /// <param name="zone">the zone that is running on the device you wish to alter a value in</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        public void SyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, String value, eTemperatureUnits temperatureUnits)
        {
            waitForCompletion.Reset();
            try
            {
                AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, temperatureUnits, ResponseHandler);
            }
            catch
            {
                throw;
            }

            // Waits with no time-out; it returns only after ResponseHandler has run.
            waitForCompletion.WaitOne();
            if (callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
            {
                return;
            }
            else
            {
                throw new ApplicationException(callbackStatus.Message);
            }
        }
        #endregion
        #region CMI methods
        /// <summary>
        /// sets the value of a given class, instance, memberid to a CMI value
        /// </summary>
        /// <param name="deviceType">the device type you wish to set the value on, typically controller, zone module or output module</param>
        /// <param name="zoneId">the zone the device you are attempting to alter is running</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        /// <param name="response">the asynchronous response delegate</param>
        public void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, Cmi value, GetSetValueResponse response)
        {
            // Forwards with native temperature units.
            this.AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE, response);
        }

        /// <summary>
        /// sets the value of a given class, instance, memberid to a CMI value
        /// </summary>
        /// <param name="deviceType">the device type you wish to set the value on, typically controller, zone module or output module</param>
        /// <param name="zoneId">the zone the device you are attempting to alter is running</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="value">the value you wish to set in the device</param>
        /// <param name="response">the asynchronous response delegate</param>
        public void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, Cmi value, eTemperatureUnits temperatureUnits, GetSetValueResponse response)
        {
            // Uses ParameterReference as the representation.
            this.AsyncSet(deviceType, zoneId, classId, instanceId, memberId, DataRepresentation.ParameterReference, value, temperatureUnits, response);
        }

        /// <summary>
        /// sets the value of a given class member on the given talvevan watbus device, asynchronous
        /// </summary>
        /// <param name="zone">the zone that is running on the device you wish to alter a value in</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the CMI instance pointed to by the data</param>
        /// <param name="response">the asynchronous response delegate</param>
        public void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, Cmi value, eTemperatureUnits temperatureUnits, GetSetValueResponse response)
        {
            PerformRangeChecks("SetValue(CMI)", zoneId, classId, instanceId, memberId);

            byte Function = 1;
            byte WatbusFunctionCode;
            byte WatbusSubFunction = 0;
            // Six header bytes plus the referenced class, member and instance, one byte each.
            byte[] packet = new byte[9];

            switch (temperatureUnits)
            {
                case eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE:
                    WatbusFunctionCode = 4;
                    break;
                case eTemperatureUnits.eTEMPERATURE_UNITS_CELSIUS:
                    WatbusFunctionCode = 20;
                    break;
                default:
                    throw new NotImplementedException(String.Format("Temperature units {0} not implemented", temperatureUnits));
            }

            packet[0] = Function;	//	Function number
            packet[1] = WatbusFunctionCode;	//	Watbus function code
            packet[2] = (byte)classId;		//	Class ID
            packet[3] = (byte)memberId;		//	Member ID
            packet[4] = (byte)instanceId;	//	Instance ID

            packet[5] = (byte)representation;
            // The referenced parameter uses the same class, member, instance order as the header.
            // Each id is cut to one byte.
            packet[6] = (byte)value.ClassId;
            packet[7] = (byte)value.MemberId;
            packet[8] = (byte)value.InstanceId;

            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, packet, connection.RegisterCallback(WatbusFunctionCode, WatbusSubFunction, response));
        }


        /// <summary>
        /// sets the value of a given class member on the given talvevan watbus device, synchronous
        /// </summary>
        /// <param name="zone">the zone that is running on the device you wish to alter a value in</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        public void SyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, Cmi value)
        {
            waitForCompletion.Reset();
            try
            {
                AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE, ResponseHandler);
            }
            catch
            {
                throw;
            }

            // Waits with no time-out; it returns only after ResponseHandler has run.
            waitForCompletion.WaitOne();
            if (callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
            {
                return;
            }
            else
            {
                throw new ApplicationException(callbackStatus.Message);
            }
        }
        /// <summary>
        /// sets the value of a given class member on the given talvevan watbus device
        /// </summary>
        /// <param name="zone">the zone that is running on the device you wish to alter a value in</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        public void SyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, Cmi value, eTemperatureUnits temperatureUnits)
        {
            waitForCompletion.Reset();
            try
            {
                AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, temperatureUnits, ResponseHandler);
            }
            catch
            {
                throw;
            }

            // Waits with no time-out; it returns only after ResponseHandler has run.
            waitForCompletion.WaitOne();
            if (callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
            {
                return;
            }
            else
            {
                throw new ApplicationException(callbackStatus.Message);
            }
        }
        #endregion

        #region list<int> methods

        /// <summary>
        /// sets the value of a given class, instance, memberid to a list<int>
        /// </summary>
        /// <param name="deviceType">the device type you wish to set the value on, typically controller, zone module or output module</param>
        /// <param name="zoneId">the zone the device you are attempting to alter is running</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param>
        /// <param name="response">the asynchronous response delegate</param>
        public void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, List<int> value, GetSetValueResponse response)
        {
            // Forwards with native temperature units.
            this.AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE, response);
        }

        /// <summary>
        /// sets the value of a given class member on the given talvevan watbus device, asynchronous
        /// </summary>
        /// <param name="zone">the zone that is running on the device you wish to alter a value in</param>
        /// <param name="classId">the class id you're altering a value in</param>
        /// <param name="instanceId">the instance id you're altering a value in</param>
        /// <param name="memberId">the member id that represents the value you're altering</param>
        /// <param name="representation">the form in which the value you are setting is packaged</param>
        /// <param name="value">the value you wish to set in the device</param> 
        /// <param name="response">the asynchronous response delegate</param>
        public void AsyncSet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, List<int> value, eTemperatureUnits temperatureUnits, GetSetValueResponse response)
        {
            // Only the two list representations fit a List<int>. This is checked even before the
            // range checks.
            switch (representation)
            {
                case DataRepresentation.ListOfBytes:
                case DataRepresentation.ListOfInts:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("representation", "DataRepresentation must be a list of numbers to use SetValue() with a Value type of list<int>");
            }

            PerformRangeChecks("SetValue(List<int>)", zoneId, classId, instanceId, memberId);

            // The count travels in one byte, so at most 255 entries are allowed. An empty list
            // sends only the count 0.
            if (value.Count > 255)
            {
                throw new ArgumentOutOfRangeException("value", "List size exceeds 255.");
            }

            byte Function = 1;
            byte WatbusFunctionCode;
            byte WatbusSubFunction = 0;

            switch (temperatureUnits)
            {
                case eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE:
                    WatbusFunctionCode = 4;
                    break;
                case eTemperatureUnits.eTEMPERATURE_UNITS_CELSIUS:
                    WatbusFunctionCode = 20;
                    break;
                default:
                    throw new NotImplementedException(String.Format("Temperature units {0} not implemented", temperatureUnits));
            }

            int packetSize;
            // ListOfBytes takes one byte per entry and ListOfInts takes two. Three ints give 7 + 6
            // = 13 bytes.
            if (representation == DataRepresentation.ListOfBytes)
            {
                packetSize = 7 + value.Count;
            }
            else
            {
                packetSize = 7 + value.Count * 2;
            }
            byte[] packet = new byte[packetSize];

            packet[0] = Function;	//	Function number
            packet[1] = WatbusFunctionCode;	//	Watbus function code
            packet[2] = (byte)classId;		//	Class ID
            packet[3] = (byte)memberId;		//	Member ID
            packet[4] = (byte)instanceId;	//	Instance ID

            packet[5] = (byte)representation;
            // The count byte holds entries, not bytes, so ListOfInts with 3 entries sends 3.
            packet[6] = (byte)value.Count;

            if (representation == DataRepresentation.ListOfBytes)
            {
                for (int i = 0; i < value.Count; i++)
                {
                    // The cast keeps only the low eight bits, so 300 would be sent as 0x2C.
                    packet[i + 7] = (byte)value[i];
                }
            }
            else
            {
                int packetIndex = 7;
                for (int i = 0; i < value.Count; i++)
                {
                    // Only the low 16 bits of each int are sent, high byte first, on a
                    // little-endian host. 300 goes out as 01 2C.
                    byte[] valueInBytes = BitConverter.GetBytes(value[i]);
                    packet[packetIndex++] = valueInBytes[1];
                    packet[packetIndex++] = valueInBytes[0];
                }

            }

            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, packet, connection.RegisterCallback(WatbusFunctionCode, WatbusSubFunction, response));
        }

        public void SyncSet(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation representation, List<int> value)
        {
            waitForCompletion.Reset();
            try
            {
                AsyncSet(deviceType, zone, classId, instance, member, representation, value, eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE, ResponseHandler);
            }
            catch
            {
                throw;
            }

            // Waits with no time-out; it returns only after ResponseHandler has run.
            waitForCompletion.WaitOne();
            if (callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
            {
                return;
            }
            else
            {
                throw new ApplicationException(callbackStatus.Message);
            }
        }
        public void SyncSet(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation representation, List<int> value, eTemperatureUnits temperatureUnits)
        {
            waitForCompletion.Reset();
            try
            {
                AsyncSet(deviceType, zone, classId, instance, member, representation, value, temperatureUnits, ResponseHandler);
            }
            catch
            {
                throw;
            }

            // Waits with no time-out; it returns only after ResponseHandler has run.
            waitForCompletion.WaitOne();
            if (callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
            {
                return;
            }
            else
            {
                throw new ApplicationException(callbackStatus.Message);
            }
        }
        #endregion
        /// <summary>
        /// Only the status is copied, since no Sync caller returns a value. The event is set last
        /// so the waiting thread sees the status.
        /// </summary>
        private void ResponseHandler(WatbusAttributes memberAttributes, CallbackStatusInfo statusInfo)
        {
            callbackStatus.Status = statusInfo.Status;
            callbackStatus.Message = statusInfo.Message;
            waitForCompletion.Set();
        }

        /// <summary>
        /// To be called from MessageProcessor, this method process the response to a SetValue request.
        /// </summary>
        /// <param name="packetLength">the packet length of this packet</param>
        /// <param name="packet">the packet containing data for this response</param>
        /// <param name="originalRequest">the original request being handled by this response</param>
        /// <param name="timeout">true if the request timed out without a response</param>
        public void ProcessResponse(int packetLength, byte[] packet, ResponseData originalRequest, bool timeout, uint transactionID)
        {
            WatbusAttributes attributes = attributesPool.Get();
            CallbackStatusInfo statusInfo = callbackStatusPool.Get();

            // When timeout is false, the packet must hold at least two bytes, because [1] is read
            // before any length check.
            if (!timeout)
            {
                byte WatbusFunction = packet[BaseFunction.FUNCTION];

                //Check if the function code in the response corresponds with the function code 
                //   in the original request. If it does, this is the response we want and we can
                //   continue processing
                if (WatbusFunction == originalRequest.WatbusFunction)
                {
                    // Reply layout: [2] class, [3] member, [4] instance, [5] representation
                    // followed by the value. This header is one byte shorter than a get reply.
                    if (packetLength >= 7)    // check message size
                    {
                        //Message size OK
                        statusInfo.Status = CallbackStatus.CompletedSuccessfully;

                        // extra check on class etc., to see if it's the expected response
                        attributes.ClassId = packet[2];
                        attributes.MemberId = packet[3];
                        attributes.Instance = packet[4];

                        // Offset 5 is the representation byte in a set reply, one earlier than in
                        // GetValueFunction.
                        int offset = 5;	// starting, type of value

                        var ret = DecodeMemberValue(packet, ref offset, ref attributes);
                        // Only unhandled representations and bad sizes change the status here. Any
                        // other decode result leaves it successful.
                        if (ret == DecodeError.UnhandledRepresentation)
                        {
                            statusInfo.Status = CallbackStatus.CompletedException;
                            statusInfo.Message = String.Format("Unhandled data representation in ProcessSetValueResponse, got:{0} for C:{1}, M:{2}, I{3}",
                                packet[5], attributes.ClassId, attributes.MemberId, attributes.Instance);
                        }
                        else if (ret == DecodeError.InvalidPacket)
                        {
                            statusInfo.Status = CallbackStatus.CompletedException;
                            statusInfo.Message = String.Format("Incorrect packet size in ProcessSetValueResponse, got {0} bytes for C:{1}, M:{2}, I{3}",
                            packetLength, attributes.ClassId, attributes.MemberId, attributes.Instance);
                        }
                    }// check message size
                    else
                    {
                        //Incorrect response packet size
                        statusInfo.Status = CallbackStatus.CompletedException;
                        statusInfo.Message = String.Format("Incorrect packet size in ProcessSetValueResponse, got:{0}, need at least 7",
                            packetLength);

                    }
                }
                else //function code mismatch in response
                {
                    statusInfo.Status = CallbackStatus.CompletedException;
                    if (WatbusFunction >= BaseFunction.EXCEPTION_RESPONSE)
                    {
                        //Exception response
                        statusInfo.Message = String.Format("Exception response in SetClassesResponse, code: {0}",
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

            GetSetValueResponse callbackmethod = (GetSetValueResponse)originalRequest.ResponseHandler;
            // Exceptions from the callback are caught, so the pooled objects still go back.
            try
            {
                callbackmethod(attributes, statusInfo);
            }
            catch (Exception ex)
            {
                DebugException(ex);
            }
            callbackStatusPool.Free(statusInfo);
            // Attributes and status are recycled right after the callback, so a handler must copy
            // anything it keeps.
            CleanupWatbusAttributes(attributes);
            attributesPool.Free(attributes);
        }
    } // class SetValueFunction
} // namespace Talvevan.EZZone.Watbus.Connection
