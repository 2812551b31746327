/*
 * Asks a device for the instance list of one class and turns the reply into a list of integers.
 * AsyncGet builds a four-byte request, registers the caller's callback with the connection and
 * sends it. The connection later calls ProcessResponse with the reply or a timeout;
 * ProcessResponse checks the packet and calls that callback. SyncGet wraps this by passing
 * ResponseHandler as the callback. It then blocks on the inherited wait handle until
 * ResponseHandler has copied the result and status into fields.
 */
using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
  /// <summary>
  /// Performs the GetClassInstances request on a device and returns the Class Instances list.
  /// </summary>
  internal class ClassInstancesFunction : BaseFunction
  {
    /// <summary>
    /// Copy of the last successful reply, made by ResponseHandler; SyncGet returns it and sets it
    /// to null before each request.
    /// </summary>
    private List<int> listOfInts;

    internal ClassInstancesFunction(IWatbusLink link, WatbusConnection connection) : base(link, connection) { }

    internal void AsyncGet(DeviceType deviceType, int zoneId, int classId, ClassInstanceResponse response)
    {
      base.PerformRangeChecks("GetClassInstances", zoneId, classId, 1, 1);
      byte FUNCTION_CLASS = (byte)1;
      byte SUB_FUNCTION_CLASS = (byte)2;
      byte SUB_FUNCTION = (byte)3;
      Byte[] sendPacket = {FUNCTION_CLASS, SUB_FUNCTION_CLASS, SUB_FUNCTION, (byte)classId};
      this.link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, sendPacket, this.connection.RegisterCallback(SUB_FUNCTION_CLASS, SUB_FUNCTION, response));
    }

    internal List<int> SyncGet(DeviceType deviceType, int zoneId, int classId)
    {
      // Cleared before sending so a failed call cannot return the list from an earlier call, nor
      // the signal of a reply that came after its caller timed out.
      this.listOfInts = null;
      this.waitForCompletion.Reset();

      try
      {
        // An exception from AsyncGet reaches the caller unchanged, and no wait is made.
        this.AsyncGet(deviceType, zoneId, classId, this.ResponseHandler);
      }
      catch
      {
        throw;
      }

      // WaitOne returns false when WAIT_FOR_TIMEOUT passes without ResponseHandler calling Set.
      bool gotSignal = this.waitForCompletion.WaitOne(BaseFunction.WAIT_FOR_TIMEOUT);

      if (!gotSignal)
        throw new ApplicationException("timed out on response. Connection.IsOpen == " + connection.IsOpen().ToString());

      // callbackStatus holds the status that ResponseHandler copied; a failed or timed-out reply
      // makes SyncGet throw with its message instead of returning.
      if (this.callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
        return this.listOfInts;

      throw new ApplicationException(this.callbackStatus.Message);
    }

    private void ResponseHandler(DeviceType deviceType, int zoneId, int classId, List<int> instanceList, CallbackStatusInfo statusInfo)
    {
      this.callbackStatus.Status = statusInfo.Status;
      this.callbackStatus.Message = statusInfo.Message;

      if (statusInfo.Status == CallbackStatus.CompletedSuccessfully)
      {
        // The list passed in comes from a pool and is cleared and freed once ProcessResponse's
        // callback returns, so it is copied here.
        this.listOfInts = new List<int>(instanceList);
      }

      this.waitForCompletion.Set();
    }

    internal void ProcessResponse(DeviceType deviceType, int zoneId, int packetLength, Byte[] packet, ResponseData originalRequest, bool timeout)
    {
      List<int> instanceList = BaseFunction.intListPool.Get();
      CallbackStatusInfo statusInfo = BaseFunction.callbackStatusPool.Get();
      int classId = 0;

      if (!timeout)
      {
        byte statusByte = packet[BaseFunction.FUNCTION];
        byte statusByte2 = packet[BaseFunction.SUB_FUNCTION];
        // Both the function byte and the subfunction byte of the reply must echo the registered
        // request; otherwise the reply is treated as an error.
        if ((statusByte == originalRequest.WatbusFunction) && (statusByte2 == originalRequest.WatbusSubFunction))
        {
          const int CLASS_NUM_OFFSET = 3;
          const int LIST_COUNT_OFFSET = 4;
          const int LIST_START_OFFSET = 5;
          // At least five bytes are needed so that the class byte at 3 and the count byte at 4 can
          // be read.
          if (packetLength >= LIST_START_OFFSET)
          {
            classId = packet[CLASS_NUM_OFFSET];
            // For example, a count byte of 3 gives an expected length of 8, and the instances are
            // read from bytes 5, 6 and 7.
            int expectedPacketLength = packet[LIST_COUNT_OFFSET] + LIST_START_OFFSET;
            if (packetLength == expectedPacketLength)
            {
              for (int i = 0; i < packet[LIST_COUNT_OFFSET]; i++)
              {
                instanceList.Add(packet[i + LIST_START_OFFSET]);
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
            statusInfo.Message = string.Format("Incorrect packet size in GetClassInstancesResponse, got:{0}, need at least {1}", packetLength, LIST_START_OFFSET);
          }
        }
        else
        {
          statusInfo.Status = CallbackStatus.CompletedException;
          // A function byte at or above EXCEPTION_RESPONSE is reported as the device's exception
          // code.
          if (statusByte >= BaseFunction.EXCEPTION_RESPONSE)
            statusInfo.Message = string.Format("Exception response in GetClassInstancesResponse, code: {0}", statusByte);
          else
            statusInfo.Message = string.Format("Unexpected Function code: got: {0}, expected: {1}", statusByte, originalRequest.WatbusFunction);
        }
      }
      else
      {
        statusInfo.Status = CallbackStatus.Incomplete;
        statusInfo.Message = "Time out";
      }

      ClassInstanceResponse responseCallback = (ClassInstanceResponse)originalRequest.ResponseHandler;
      try
      {
        responseCallback(deviceType, zoneId, classId, instanceList, statusInfo);
      }
      catch (Exception ex)
      {
        // An exception from the callback is passed to DebugException, and the pooled objects are
        // still freed below.
        DebugException(ex);
      }

      callbackStatusPool.Free(statusInfo);

      instanceList.Clear();
      BaseFunction.intListPool.Free(instanceList);
    }
  }
}
