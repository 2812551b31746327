/*
 * Reads every attribute of one class member instance from a device: identity, name id, access
 * flags, two limit values, the current value and, for enumerated types, the list of allowed
 * entries. AsyncGet sends a six-byte request and registers the callback. ProcessResponse decodes
 * the reply into a pooled WatbusAttributes and reports it through the registered callback, then
 * cleans it up and returns it to the pool. SyncGet supplies ResponseHandler as that callback;
 * ResponseHandler copies the attributes before signalling the inherited wait handle that SyncGet
 * blocks on.
 */
using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
  /// <summary>
  /// Performs the GetAllAttributesResponse request on a device and returns the WatbusAttributes of the specified class, member, instance of the device.
  /// </summary>
  internal class GetAllAttributesFunction : BaseValueFunction
  {
    internal GetAllAttributesFunction(IWatbusLink link, WatbusConnection connection) : base(link, connection) { }

    internal void AsyncGet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, GetAllAttributesResponse response)
    {
      PerformRangeChecks("GetAllAttributes", zoneId, classId, instanceId, memberId);

      byte FUNCTION_CLASS = (byte)1;
      byte SUB_FUNCTION_CLASS = (byte)3;
      byte SUB_FUNCTION = (byte)2;

      // The request orders the ids as class, member, instance, which differs from the parameter
      // order of this method.
      byte[] sendPacket = new byte[6];
      sendPacket[0] = FUNCTION_CLASS;
      sendPacket[1] = SUB_FUNCTION_CLASS;
      sendPacket[2] = SUB_FUNCTION;
      sendPacket[3] = (byte)classId;
      sendPacket[4] = (byte)memberId;
      sendPacket[5] = (byte)instanceId;
      // Replies are matched by the subfunction class and subfunction registered here.
      this.link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, sendPacket, this.connection.RegisterCallback(SUB_FUNCTION_CLASS, SUB_FUNCTION, response));
    }

    internal WatbusAttributes SyncGet(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId)
    {
      // A reply that came after an earlier call timed out left the handle set.
      this.waitForCompletion.Reset();
      this.watbusAttributes = null;

      try
      {
        this.AsyncGet(deviceType, zoneId, classId, instanceId, memberId, this.ResponseHandler);
      }
      catch
      {
        throw;
      }

      bool gotSignal = this.waitForCompletion.WaitOne(BaseFunction.WAIT_FOR_TIMEOUT);

      if (!gotSignal)
        throw new ApplicationException("timed out on response. Connection.IsOpen == " + connection.IsOpen().ToString());

      // Only a successful status returns the copy; a timeout, device exception or decode error
      // becomes an ApplicationException carrying the status message.
      if (this.callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
        return this.watbusAttributes;

      throw new ApplicationException(this.callbackStatus.Message);
    }

    private void ResponseHandler(WatbusAttributes memberAttributes, CallbackStatusInfo statusInfo)
    {
      this.callbackStatus.Status = statusInfo.Status;
      this.callbackStatus.Message = statusInfo.Message;

      if (statusInfo.Status == CallbackStatus.CompletedSuccessfully)
      {
        // The received object is pooled and is cleaned up and freed once the callback returns, so
        // a copy is kept.
        this.watbusAttributes = new WatbusAttributes(memberAttributes);
      }

      this.waitForCompletion.Set();
    }

    internal void ProcessResponse(int packetLength, Byte[] packet, ResponseData originalRequest, bool timeout)
    {
      WatbusAttributes watbusAttr = BaseFunction.attributesPool.Get();
      CallbackStatusInfo statusInfo = BaseFunction.callbackStatusPool.Get();
      // Status starts as success and is changed only when a check or decode below fails.
      statusInfo.Status = CallbackStatus.CompletedSuccessfully;

      if (!timeout)
      {
        byte statusByte = packet[BaseFunction.FUNCTION];
        byte statusByte2 = packet[BaseFunction.SUB_FUNCTION];
        if ((statusByte == originalRequest.WatbusFunction) && (statusByte2 == originalRequest.WatbusSubFunction))
        {
          const int expectedMinimumPacketLength = 19;  // memberId, instance, nameId(2), minimumValueLenth, minimumValue, maximumValueLength, maximumValue, lengthOfCurrentValue, currentValue, access, security, active, representation, presentation
					// The fixed fields below are read without further bounds checks, so this
					// length check must come first.
					if (packetLength >= expectedMinimumPacketLength)
          {
						const int CLASS_ID_OFFSET = 3;
						const int MEMBER_ID_OFFSET = 4;
						const int INSTANCE_OFFSET = 5;
						const int NAME_OFFSET = 6;
						const int REPRESENTATION_OFFSET = 8;
						const int ACCESS_OFFSET = 9;
						const int SECURITY_OFFSET = 10;
						const int ACTIVE_OFFSET = 11;
						const int PRESENTATION_OFFSET = 12;
						const int VALUE_OFFSET = 13;
						watbusAttr.ClassId = packet[CLASS_ID_OFFSET];
            watbusAttr.MemberId = packet[MEMBER_ID_OFFSET];
            watbusAttr.Instance = packet[INSTANCE_OFFSET];
            watbusAttr.NameId = (packet[NAME_OFFSET] * 256) + packet[NAME_OFFSET + 1];
            // The representation byte at 8 is kept aside; the switches below read
            // watbusAttr.Representation as DecodeMemberValue leaves it, and the current value must
            // match dr.
            DataRepresentation dr = (DataRepresentation)packet[REPRESENTATION_OFFSET];
            watbusAttr.Access = packet[ACCESS_OFFSET];
            watbusAttr.Security = packet[SECURITY_OFFSET];
            watbusAttr.Active = packet[ACTIVE_OFFSET];
            watbusAttr.Presentation = packet[PRESENTATION_OFFSET];

            // Values start at byte 13; nextPosition is passed by reference to each
            // DecodeMemberValue call, so each read carries on from where the last one ended.
            int nextPosition = VALUE_OFFSET;
            DecodeError decodeError = DecodeMemberValue(packet, ref nextPosition, ref watbusAttr);

            // The first value decoded is stored as the maximum. A representation other than the
            // six integer types or floating point marks the reply as unhandled, even when the
            // decode itself succeeded.
            switch (watbusAttr.Representation)
            {
              case DataRepresentation.Unsigned8Bit:
              case DataRepresentation.Signed8Bit:
              case DataRepresentation.Unsigned16Bit:
              case DataRepresentation.Signed16Bit:
              case DataRepresentation.Unsigned32Bit:
              case DataRepresentation.Signed32Bit:
                watbusAttr.MaxLongValue = watbusAttr.ValueAsLong;
                break;
              case DataRepresentation.FloatingPoint:
                watbusAttr.MaxFloatValue = watbusAttr.ValueAsFloat;
                break;
              default:
                decodeError = DecodeError.UnhandledRepresentation;
                break;
            }

            if (decodeError == DecodeError.None)
						{
              // The second value is stored as the minimum, under the same representation rule.
              decodeError = DecodeMemberValue(packet, ref nextPosition, ref watbusAttr);
              switch (watbusAttr.Representation)
              {
                case DataRepresentation.Unsigned8Bit:
                case DataRepresentation.Signed8Bit:
                case DataRepresentation.Unsigned16Bit:
                case DataRepresentation.Signed16Bit:
                case DataRepresentation.Unsigned32Bit:
                case DataRepresentation.Signed32Bit:
                  watbusAttr.MinLongValue = watbusAttr.ValueAsLong;
                  break;
                case DataRepresentation.FloatingPoint:
                  watbusAttr.MinFloatValue = watbusAttr.ValueAsFloat;
                  break;
                default:
                  decodeError = DecodeError.UnhandledRepresentation;
                  break;
              }
            }

						if (decodeError == DecodeError.None)
						{
							// The third value is the current value and stays in watbusAttr; its
							// representation must equal the byte at offset 8, otherwise the packet
							// is invalid.
							decodeError = DecodeMemberValue(packet, ref nextPosition, ref watbusAttr);
							if (watbusAttr.Representation != dr)
							{
								decodeError = DecodeError.InvalidPacket;
							}
						}

            if (decodeError == DecodeError.None)
						{
							// Only the two enumeration representations carry a list after the
							// current value; for other representations decoding ends here.
							if (dr == DataRepresentation.EnumeratedList)
							{
								// Short data is reported as an invalid packet through the
								// callback.
								if (nextPosition + 1 >= packetLength)
									decodeError = DecodeError.InvalidPacket;
								else if ((int)dr != packet[nextPosition])
								{
									// The byte at nextPosition must repeat the representation
									// code, and the count byte follows it.
									decodeError = DecodeError.InvalidPacket;
								}
								else
								{
									// For example, with nextPosition 20 and packetLength 25, byte
									// 20 repeats the code, byte 21 gives a count of 3, and the
									// entries fill bytes 22 to 24.
									List<int> listOfInts = BaseFunction.intListPool.Get();
									nextPosition++;
									int sizeOfList = packet[nextPosition++];
									// For example, a count of 3 needs 3 bytes after the count
									// byte; fewer make the packet invalid and no entry is read.
									if (nextPosition + sizeOfList > packetLength)
										decodeError = DecodeError.InvalidPacket;
									for (int i = 0; i < sizeOfList && decodeError == DecodeError.None; i++)
									{
										listOfInts.Add(packet[nextPosition++]);
									}
									// The pooled list is attached to the attributes and so reaches
									// the callback with them.
									watbusAttr.EnumerationList = listOfInts;
								}
							}
							else if (dr == DataRepresentation.WideEnumerationList)
							{
								// Same layout as the enumerated list above, except that each entry
								// takes two bytes.
								if (nextPosition + 1 >= packetLength)
									decodeError = DecodeError.InvalidPacket;
								else if ((int)dr != packet[nextPosition])
								{
									decodeError = DecodeError.InvalidPacket;
								}
								else
								{
									List<int> listOfInts = BaseFunction.intListPool.Get();
									nextPosition++;
									int sizeOfList = packet[nextPosition++];
                  // For example, a count of 3 needs 6 bytes after the count byte. Bytes 0x01 and
                  // 0x02 give the entry 258. Fewer bytes make the packet invalid.
                  if (nextPosition + (sizeOfList * 2) > packetLength)
                    decodeError = DecodeError.InvalidPacket;
									for (int i = 0; i < sizeOfList && decodeError == DecodeError.None; i++)
									{
										listOfInts.Add((packet[nextPosition] * 256) + packet[nextPosition + 1]);
                    nextPosition += 2;
									}
									watbusAttr.EnumerationList = listOfInts;
								}
							}
            }

            // Each of these three decode errors turns the status into CompletedException, with a
            // message naming the class, member and instance.
            if (decodeError == DecodeError.UnhandledRepresentation)
            {
              statusInfo.Status = CallbackStatus.CompletedException;
              statusInfo.Message = string.Format("Unhandled data representation in ProcessGetAllAttributesResponse, got:{0} for C:{1}, M:{2}, I{3}", (byte)watbusAttr.Representation, watbusAttr.ClassId, watbusAttr.MemberId, watbusAttr.Instance);
            }
            else if (decodeError == DecodeError.InvalidPacket)
            {
              statusInfo.Status = CallbackStatus.CompletedException;
              statusInfo.Message = string.Format("Invalid packet in ProcessGetAllAttributesResponse, got {0} bytes for C:{1}, M:{2}, I{3}", packetLength, watbusAttr.ClassId, watbusAttr.MemberId, watbusAttr.Instance);
            }
            else if (decodeError == DecodeError.MemberReadError)
            {
              statusInfo.Status = CallbackStatus.CompletedException;
              statusInfo.Message = string.Format("Member Read Error in ProcessGetAllAttributesResponse for C:{0}, M:{1}, I{2}", watbusAttr.ClassId, watbusAttr.MemberId, watbusAttr.Instance);
            }
          }
          else
          {
            statusInfo.Status = CallbackStatus.CompletedException;
            statusInfo.Message = string.Format("Incorrect packet size in ProcessGetAllAttributesResponse, got:{0}, need at least {1}", packetLength, expectedMinimumPacketLength);
          }
        }
        else
        {
          statusInfo.Status = CallbackStatus.CompletedException;
          // A function byte at or above EXCEPTION_RESPONSE carries the device's exception code.
          if (statusByte >= BaseFunction.EXCEPTION_RESPONSE)
            statusInfo.Message = string.Format("Exception response in ProcessGetAllAttributesResponse, code: {0}", statusByte);
          else
            statusInfo.Message = string.Format("Unexpected Function code: got: {0}, expected: {1}", statusByte, originalRequest.WatbusFunction);
        }
      }
      else
      {
        // A timeout leaves watbusAttr as it came from the pool and reports Incomplete.
        statusInfo.Status = CallbackStatus.Incomplete;
        statusInfo.Message = "Time out";
      }

      GetAllAttributesResponse responseCallback = (GetAllAttributesResponse)originalRequest.ResponseHandler;
      try
      {
        responseCallback(watbusAttr, statusInfo);
      }
      catch (Exception ex)
      {
        // An exception thrown by the callback is only passed to DebugException, so the cleanup
        // below still runs.
        DebugException(ex);
      }

      // return to pool
      callbackStatusPool.Free(statusInfo);

      // CleanupWatbusAttributes runs before the object goes back to the pool, so callbacks must
      // not keep watbusAttr after they return.
      CleanupWatbusAttributes(watbusAttr);
      BaseFunction.attributesPool.Free(watbusAttr);
    }
  }
}
