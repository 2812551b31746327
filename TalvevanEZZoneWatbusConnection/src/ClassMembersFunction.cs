/*
 * Asks a device for the member ids of one class and returns them as integers. AsyncGet builds the
 * request from three function bytes and the class id, and registers the callback with the
 * connection. ProcessResponse checks the reply, fills a pooled list and calls the registered
 * callback. SyncGet supplies ResponseHandler as that callback and waits on the inherited wait
 * handle until the result and status are in fields.
 */
using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
  /// <summary>
  /// Performs the GetClassMembersResponse request on a device and returns the Class Member Id list.
  /// </summary>
  internal class ClassMembersFunction : BaseFunction
  {
    /// <summary>
    /// Member id list copied by ResponseHandler on success; null until then.
    /// </summary>
    private List<int> listOfInts;

    internal ClassMembersFunction(IWatbusLink link, WatbusConnection connection) : base(link, connection) { }
 
    internal void AsyncGet(DeviceType deviceType, int zoneId, int classId, ClassMembersResponse response)
    {
      this.PerformRangeChecks("GetClassMembers", zoneId, classId, 1, 1);
      byte FUNCTION_CLASS = (byte)1;
      byte SUB_FUNCTION_CLASS = (byte)2;
      byte SUB_FUNCTION = (byte)4;
      Byte[] sendPacket = {FUNCTION_CLASS, SUB_FUNCTION_CLASS, SUB_FUNCTION, (byte)classId};
      this.link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, sendPacket, this.connection.RegisterCallback(SUB_FUNCTION_CLASS, SUB_FUNCTION, response));
    }

    internal List<int> SyncGet(DeviceType deviceType, int zoneId, int classId)
    {
      // Reset before sending so a failed call cannot return a stale list, nor the signal of a
      // reply that came after its caller timed out.
      this.listOfInts = null;
      this.waitForCompletion.Reset();

      try
      {
        // If AsyncGet throws, the exception is rethrown to the caller and nothing is awaited.
        this.AsyncGet(deviceType, zoneId, classId, this.ResponseHandler);
      }
      catch
      {
        throw;
      }

      bool gotSignal = this.waitForCompletion.WaitOne(BaseFunction.WAIT_FOR_TIMEOUT);

      // The message includes whether the connection is still open, as reported by
      // connection.IsOpen.
      if (!gotSignal)
        throw new ApplicationException("timed out on response. Connection.IsOpen == " + connection.IsOpen().ToString());

      // A non-success status, such as a device exception or the timeout reported by
      // ProcessResponse, is thrown as an ApplicationException.
      if (this.callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
        return this.listOfInts;

      throw new ApplicationException(this.callbackStatus.Message);
    }

    private void ResponseHandler(DeviceType deviceType, int zoneId, int classId, List<int> membersList, CallbackStatusInfo statusInfo)
    {
      this.callbackStatus.Status = statusInfo.Status;
      this.callbackStatus.Message = statusInfo.Message;

      if (statusInfo.Status == CallbackStatus.CompletedSuccessfully)
      {
        // membersList is pooled and freed after this handler returns, so its contents are copied.
        this.listOfInts = new List<int>(membersList);
      }

      this.waitForCompletion.Set();
    }

    internal void ProcessResponse(DeviceType deviceType, int zoneId, int packetLength, Byte[] packet, ResponseData originalRequest, bool timeout)
    {
      List<int> membersList = BaseFunction.intListPool.Get();
      CallbackStatusInfo statusInfo = BaseFunction.callbackStatusPool.Get();
      // Left at 0 unless a well-formed reply supplies the class byte.
      int classId = 0;

      if (!timeout)
      {
        byte statusByte = packet[BaseFunction.FUNCTION];
        byte statusByte2 = packet[BaseFunction.SUB_FUNCTION];
        // A reply whose function or subfunction differs from the request is reported as an error
        // and not decoded.
        if ((statusByte == originalRequest.WatbusFunction) && (statusByte2 == originalRequest.WatbusSubFunction))
        {
          const int CLASS_NUM_OFFSET = 3;
          const int LIST_COUNT_OFFSET = 4;
          const int LIST_START_OFFSET = 5;
          // Five bytes are the least that hold the class at offset 3 and the count at offset 4.
          if (packetLength >= LIST_START_OFFSET)
          {
            classId = packet[CLASS_NUM_OFFSET];
            // For example, a count of 0 expects exactly 5 bytes and yields an empty list; a count
            // of 2 expects 7.
            int expectedPacketLength = packet[LIST_COUNT_OFFSET] + LIST_START_OFFSET;
            if (packetLength == expectedPacketLength)
            {
              for (int i = 0; i < packet[LIST_COUNT_OFFSET]; i++)
              {
                membersList.Add(packet[i + LIST_START_OFFSET]);
              }
              statusInfo.Status = CallbackStatus.CompletedSuccessfully;
            }
            else
            {
              statusInfo.Status = CallbackStatus.CompletedException;
              statusInfo.Message = string.Format("Incorrect packet size in GetClassMembersResponse, got:{0}, expected:{1}", packetLength, expectedPacketLength);
            }
          }
          else
          {
            statusInfo.Status = CallbackStatus.CompletedException;
            statusInfo.Message = string.Format("Incorrect packet size in GetClassMembersResponse, got:{0}, need at least {1}", packetLength, LIST_START_OFFSET);
          }
        }
        else
        {
          statusInfo.Status = CallbackStatus.CompletedException;
          // At or above EXCEPTION_RESPONSE, the function byte is the device's exception code.
          if (statusByte >= BaseFunction.EXCEPTION_RESPONSE)
            statusInfo.Message = string.Format("Exception response in GetClassMembersResponse, code: {0}", statusByte);
          else
            statusInfo.Message = string.Format("Unexpected Function code: got: {0}, expected: {1}", statusByte, originalRequest.WatbusFunction);
        }
      }
      else
      {
        statusInfo.Status = CallbackStatus.Incomplete;
        statusInfo.Message = "Time out";
      }

      ClassMembersResponse responseCallback = (ClassMembersResponse)originalRequest.ResponseHandler;
      try
      {
        responseCallback(deviceType, zoneId, classId, membersList, statusInfo);
      }
      catch (Exception ex)
      {
        // A callback exception is handed to DebugException so that the pools below still get their
        // objects back.
        DebugException(ex);
      }

      callbackStatusPool.Free(statusInfo);

      membersList.Clear();
      BaseFunction.intListPool.Free(membersList);
    }
  }
}
