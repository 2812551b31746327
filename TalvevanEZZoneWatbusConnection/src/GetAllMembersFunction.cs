/*
 * Reads the current values of all members of one class instance in a single request and gives them
 * to the callback as a dictionary keyed by member id. AsyncGet sends the function, subfunction,
 * class and instance bytes. ProcessResponse walks the reply member by member, decoding each value
 * into a pooled WatbusAttributes. It then calls the callback and returns every stored attribute
 * object to the pool, so those objects are valid only while the callback runs.
 */
using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
  /// <summary>
  /// Performs the GetAllMembersResponse request on a device and returns a dictionary of the WatbusAttributes of the specified class, instance of the device.
  /// </summary>
  internal class GetAllMembersFunction : BaseValueFunction
  {
    internal GetAllMembersFunction(IWatbusLink link, WatbusConnection connection) : base(link, connection) { }

    internal void AsyncGet(DeviceType deviceType, int zoneId, int classId, int instanceId, GetAllMembersResponse response)
    {
      this.PerformRangeChecks("GetAllMembers", zoneId, 1, 1, 1);
      byte FUNCTION = (byte)1;
      byte SUB_FUNCTION = (byte)5;
      byte WATBUS_EXTENSION = (byte)0;
      Byte[] sendPacket = { FUNCTION, SUB_FUNCTION, (byte)classId, (byte)instanceId };
      // This request has no subfunction class byte: the callback is registered under SUB_FUNCTION
      // and a zero extension byte.
      this.link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, sendPacket, this.connection.RegisterCallback(SUB_FUNCTION, WATBUS_EXTENSION, response));
    }

    internal void ProcessResponse(DeviceType deviceType, int zoneId, int packetLength, Byte[] packet, ResponseData originalRequest, bool timeout)
    {
      CallbackStatusInfo statusInfo = BaseFunction.callbackStatusPool.Get();
      
      // A new dictionary for each reply; it is cleared after the callback, so the callback must
      // copy what it keeps.
      Dictionary<int, WatbusAttributes> memberAttributes = new Dictionary<int, WatbusAttributes>();
      if (!timeout)
      {
        byte watbusFunction = packet[BaseFunction.FUNCTION];

        // Only the function byte is compared with the registered request; the subfunction byte is
        // not checked here.
        if (watbusFunction == originalRequest.WatbusFunction)
        {
          const int expectedMinimumPacketLength = 7;  // classId, instance, numberOfMembers, memberId x 1, minimumValueLenth, minimumValue, maximumValueLength, maximumValue, lengthOfCurrentValue, currentValue
          if (packetLength >= expectedMinimumPacketLength)
          {
            // Success is set first, and the loop below runs only while it holds, so the first
            // failing member stops decoding.
            statusInfo.Status = CallbackStatus.CompletedSuccessfully;

            int classId = packet[2];
            int instance = packet[3];
            int numberOfMembers = packet[4];
            // Each member entry is one member id byte followed by its encoded value;
            // nextBytePosition carries over from one member to the next through
            // DecodeMemberValue's ref parameter.
            int nextBytePosition = 5;

            for (int i = 0; (i < numberOfMembers) && (statusInfo.Status == CallbackStatus.CompletedSuccessfully); i++)
            {
              WatbusAttributes watbusAttr = BaseFunction.attributesPool.Get();
              watbusAttr.ClassId = classId;
              watbusAttr.Instance = instance;
              watbusAttr.MemberId = packet[nextBytePosition++];
              DecodeError decodeError = DecodeMemberValue(packet, ref nextBytePosition, ref watbusAttr);

              if (decodeError == DecodeError.None)
							{
                // Only members decoded without error are stored, keyed by member id.
                memberAttributes.Add(watbusAttr.MemberId, watbusAttr);
              }
							else
							{
								if (decodeError == DecodeError.UnhandledRepresentation)
								{
									statusInfo.Status = CallbackStatus.CompletedException;
									statusInfo.Message = string.Format("Unhandled data representation in GetAllMembersResponse, got:{0} for C:{1}, M:{2}, I{3}", (byte)watbusAttr.Representation, watbusAttr.ClassId, watbusAttr.MemberId, watbusAttr.Instance);
									// The break leaves the loop at once.
									break;
								}
								else if (decodeError == DecodeError.InvalidPacket)
								{
									statusInfo.Status = CallbackStatus.CompletedException;
									statusInfo.Message = string.Format("Incorrect packet size in GetAllMembersResponse, got {0} bytes for C:{1}, I{2}", packetLength, watbusAttr.ClassId, watbusAttr.Instance);
									break;
								}
							}
						}
					}
          else
          {
            statusInfo.Status = CallbackStatus.CompletedException;
            statusInfo.Message = string.Format("Incorrect packet size in GetAllMembersResponse, got:{0}, need at least {1}", packetLength, expectedMinimumPacketLength);
          }
        }
        else
        {
          statusInfo.Status = CallbackStatus.CompletedException;
          // A function byte at or above EXCEPTION_RESPONSE is reported as an exception code from
          // the device.
          if (watbusFunction >= BaseFunction.EXCEPTION_RESPONSE)
            statusInfo.Message = string.Format("Exception response in GetAllMembersResponse, code: {0}", watbusFunction);
          else
            statusInfo.Message = string.Format("Unexpected Function code: got: {0}, expected: {1}", watbusFunction, originalRequest.WatbusFunction);
        }
      }
      else
      {
        statusInfo.Status = CallbackStatus.Incomplete;
        statusInfo.Message = "Time out";
      }

      GetAllMembersResponse responseCallback = (GetAllMembersResponse)originalRequest.ResponseHandler;
      try
      {
        responseCallback(deviceType, zoneId, memberAttributes, statusInfo);
      }
      catch (Exception ex)
      {
        // An exception from the callback is logged through DebugException, and the pooled objects
        // are still returned.
        DebugException(ex);
      }

      // return to pool
      callbackStatusPool.Free(statusInfo);

      // Every stored attribute is cleaned up and freed, so none may be used after the callback
      // returns.
      foreach(WatbusAttributes attributes in memberAttributes.Values)
      {
        CleanupWatbusAttributes(attributes);
        BaseFunction.attributesPool.Free(attributes);
      }
      memberAttributes.Clear();
    }
  }
}
