/*
 * Gets the list of class ids a device supports. AsyncGet sends a three-byte request without a
 * class id and registers the callback. ProcessResponse reads the count-prefixed list from the
 * reply into a pooled list and passes it on. SyncGet blocks on the inherited wait handle while
 * ResponseHandler, given as the callback, copies the list and status into fields and signals it.
 */
using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
  /// <summary>
  /// Performs the GetDeviceClassesResponse request on a device and returns the Device Classes list.
  /// </summary>
  internal class DeviceClassesFunction : BaseFunction
  {
    /// <summary>
    /// Copy of the last successful class list; cleared before each SyncGet request.
    /// </summary>
    private List<int> listOfInts;

    internal DeviceClassesFunction(IWatbusLink link, WatbusConnection connection) : base(link, connection) { }

    internal void AsyncGet(DeviceType deviceType, int zoneId, DeviceClassesResponse response)
    {
      // The request names no class, instance or member, so 1 is passed for each of them in the
      // range checks.
      this.PerformRangeChecks("GetDeviceClasses", zoneId, 1, 1, 1);

      byte FUNCTION_CLASS = (byte)1;
      byte SUB_FUNCTION_CLASS = (byte)2;
      byte SUB_FUNCTION = (byte)2;

      Byte[] sendPacket = { FUNCTION_CLASS, SUB_FUNCTION_CLASS, SUB_FUNCTION };
      this.link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, sendPacket, this.connection.RegisterCallback(SUB_FUNCTION_CLASS, SUB_FUNCTION, response));
    }

    internal List<int> SyncGet(DeviceType deviceType, int zoneId)
    {
      // Cleared first so that an earlier result, or the signal of a reply that came after its
      // caller timed out, is never returned for a failed call.
      this.listOfInts = null;
      this.waitForCompletion.Reset();

      try
      {
        // An exception from AsyncGet goes to the caller unchanged, before any wait.
        this.AsyncGet(deviceType, zoneId, this.ResponseHandler);
      }
      catch
      {
        throw;
      }

      // WaitOne returns false if ResponseHandler does not call Set within WAIT_FOR_TIMEOUT.
      bool gotSignal = this.waitForCompletion.WaitOne(BaseFunction.WAIT_FOR_TIMEOUT);

      if (!gotSignal)
        throw new ApplicationException("timed out on response. Connection.IsOpen == " + connection.IsOpen().ToString());

      if (this.callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
        return this.listOfInts;

      throw new ApplicationException(this.callbackStatus.Message);
    }


    private void ResponseHandler(DeviceType deviceType, int zoneId, List<int> classList, CallbackStatusInfo statusInfo)
    {
      this.callbackStatus.Status = statusInfo.Status;
      this.callbackStatus.Message = statusInfo.Message;

      if (statusInfo.Status == CallbackStatus.CompletedSuccessfully)
      {
        // The pooled list is cleared and freed once the callback returns, so a copy is needed.
        this.listOfInts = new List<int>(classList);
      }

      // Set is called only after the fields are written, so SyncGet reads a complete result.
      this.waitForCompletion.Set();
    }

    internal void ProcessResponse(DeviceType deviceType, int zoneId, int packetLength, Byte[] packet, ResponseData originalRequest, bool timeout)
    {
      List<int> classList = BaseFunction.intListPool.Get();
      CallbackStatusInfo statusInfo = BaseFunction.callbackStatusPool.Get();

      if (!timeout)
      {
        byte statusByte = packet[BaseFunction.FUNCTION];
        byte statusByte2 = packet[BaseFunction.SUB_FUNCTION];
        if ((statusByte == originalRequest.WatbusFunction) && (statusByte2 == originalRequest.WatbusSubFunction))
        {
          // With no class byte in the reply, the count sits at 3 and the class ids start at 4.
          const int LIST_COUNT_OFFSET = 3;
          const int LIST_START_OFFSET = 4;
          if (packetLength >= LIST_START_OFFSET)
          {
            // For example, a count of 2 expects 6 bytes, with class ids in bytes 4 and 5; a count
            // of 0 expects 4 bytes and gives an empty list.
            int expectedPacketLength = packet[LIST_COUNT_OFFSET] + LIST_START_OFFSET;
            if (packetLength == expectedPacketLength)
            {
              for (int i = 0; i < packet[LIST_COUNT_OFFSET]; i++)
              {
                classList.Add(packet[i + LIST_START_OFFSET]);
              }
              statusInfo.Status = CallbackStatus.CompletedSuccessfully;
            }
            else
            {
              statusInfo.Status = CallbackStatus.CompletedException;
              statusInfo.Message = string.Format("Incorrect packet size in GetClassesResponse, got:{0}, expected:{1}", packetLength, expectedPacketLength);
            }
          }
          else
          {
            statusInfo.Status = CallbackStatus.CompletedException;
            statusInfo.Message = string.Format("Incorrect packet size in GetClassesResponse, got:{0}, need at least {1}", packetLength, LIST_START_OFFSET);
          }
        }
        else
        {
          statusInfo.Status = CallbackStatus.CompletedException;
          // A function byte at or above EXCEPTION_RESPONSE is read as the device's exception code.
          if (statusByte >= BaseFunction.EXCEPTION_RESPONSE)
            statusInfo.Message = string.Format("Exception response in GetClassesResponse, code: {0}", statusByte);
          else
            statusInfo.Message = string.Format("Unexpected Function code: got: {0}, expected: {1}", statusByte, originalRequest.WatbusFunction);
        }
      }
      else
      {
        statusInfo.Status = CallbackStatus.Incomplete;
        statusInfo.Message = "Time out";
      }

      DeviceClassesResponse responseCallback = (DeviceClassesResponse)originalRequest.ResponseHandler;
      try
      {
        responseCallback(deviceType, zoneId, classList, statusInfo);
      }
      catch (Exception ex)
      {
        // A throwing callback is logged through DebugException, and the pooled objects are still
        // freed.
        DebugException(ex);
      }

      callbackStatusPool.Free(statusInfo);

      classList.Clear();
      // Cleared first so that the list goes back to the pool empty.
      BaseFunction.intListPool.Free(classList);
    }
  }
}
