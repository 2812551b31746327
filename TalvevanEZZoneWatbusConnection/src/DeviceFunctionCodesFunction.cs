/*
 * Asks a device for its list of function codes. AsyncGet sends a three-byte request with no class
 * id. ProcessResponse reads the count-prefixed list from the reply and passes it, with a pooled
 * status, to whichever of two callback types was registered. Results reach callers only through
 * that callback.
 */
using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
  /// <summary>
  /// Performs the DeviceFunctionCodesResponse request on a device and returns the list of device function codes.
  /// </summary>
  internal class DeviceFunctionCodesFunction : BaseFunction
  {
    internal DeviceFunctionCodesFunction(IWatbusLink link, WatbusConnection connection) : base(link, connection) { }

    internal void AsyncGet(DeviceType deviceType, int zoneId, DeviceFunctionsResponse callback)
    {
      // The request carries no class, instance or member, so 1 is passed for each of them.
      this.PerformRangeChecks("DeviceFunctionCodes", zoneId, 1, 1, 1);
      byte FUNCTION_CLASS = (byte)1;
      byte SUB_FUNCTION_CLASS = (byte)2;
      byte SUB_FUNCTION = (byte)1;
      Byte[] sendPacket = { FUNCTION_CLASS, SUB_FUNCTION_CLASS, SUB_FUNCTION };
      this.link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, sendPacket, this.connection.RegisterCallback(SUB_FUNCTION_CLASS, SUB_FUNCTION, callback));
    }

    internal void ProcessResponse(DeviceType deviceType, int zoneId, int packetLength, Byte[] packet, ResponseData originalRequest, bool timeout)
    {
      CallbackStatusInfo statusInfo = BaseFunction.callbackStatusPool.Get();

      // A new list rather than a pooled one; it is never cleared or freed here, so a callback may
      // keep it.
      List<int> functionList = new List<int>();
      if (!timeout)
      {
        byte statusByte = packet[BaseFunction.FUNCTION];
        byte statusByte2 = packet[BaseFunction.SUB_FUNCTION];
        // The reply is accepted only when its function and subfunction bytes match the registered
        // request.
        if ((statusByte == originalRequest.WatbusFunction) && (statusByte2 == originalRequest.WatbusSubFunction))
        {
          const int LIST_COUNT_OFFSET = 3;
          const int LIST_START_OFFSET = 4;
          if (packetLength >= LIST_START_OFFSET)
          {
            // For example, a count byte of 4 at offset 3 needs a packet of 8 bytes, with the codes
            // in bytes 4 to 7.
            int expectedPacketLength = packet[LIST_COUNT_OFFSET] + LIST_START_OFFSET;
            if (packetLength == expectedPacketLength)
            {
              for (int i = 0; i < packet[LIST_COUNT_OFFSET]; i++)
              {
                functionList.Add(packet[i + LIST_START_OFFSET]);
              }
              statusInfo.Status = CallbackStatus.CompletedSuccessfully;
            }
            else
            {
              statusInfo.Status = CallbackStatus.CompletedException;
              statusInfo.Message = string.Format("Incorrect packet size in GetClassInstancesResponse, got:{0}, expected:{1}", packetLength, expectedPacketLength);
            }
          }
          else
          {
            statusInfo.Status = CallbackStatus.CompletedException;
            statusInfo.Message = string.Format("Incorrect packet size in GetClassInstancesResponse, got:{0}, need at least 5", packetLength);
          }
        }
        else
        {
          statusInfo.Status = CallbackStatus.CompletedException;
          // A function byte at or above EXCEPTION_RESPONSE reports the device's exception code.
          if (statusByte >= BaseFunction.EXCEPTION_RESPONSE)
            statusInfo.Message = string.Format("Exception response in GetClassInstancesResponse, code: {0}", statusByte);
          else
            statusInfo.Message = string.Format("Unexpected Function code: got: {0}, expected: {1}", statusByte, originalRequest.WatbusFunction);
        }
      }
      else
      {
        // On timeout the list stays empty and the status is Incomplete.
        statusInfo.Status = CallbackStatus.Incomplete;
        statusInfo.Message = "Time out";
      }

      // DiscoverFunctions registers its DiscoverFunctionsResponse under the same function and
      // subfunction. A throwing callback is logged, and this method still returns normally.
      try
      {
        // A handler that is not a DiscoverFunctionsResponse is cast to DeviceFunctionsResponse; a
        // failing cast is caught below like any other callback exception.
        if (originalRequest.ResponseHandler is DiscoverFunctionsResponse)
          ((DiscoverFunctionsResponse)originalRequest.ResponseHandler)(functionList, statusInfo);
        else
          ((DeviceFunctionsResponse)originalRequest.ResponseHandler)(deviceType, zoneId, functionList, statusInfo);
      }
      catch (Exception ex)
      {
        DebugException(ex);
      }

      // return the status to the pool
      BaseFunction.callbackStatusPool.Free(statusInfo);
    }
  }
}
