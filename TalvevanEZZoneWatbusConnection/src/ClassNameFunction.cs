/*
 * Fetches the name id of one class from a device. AsyncGet sends a four-byte request and registers
 * the callback. ProcessResponse checks the six-byte reply, joins its two name bytes into one
 * number and passes it to that callback. SyncGet uses ResponseHandler as the callback;
 * ResponseHandler stores the name id and status, then signals the inherited wait handle that
 * SyncGet waits on.
 */
using System;

namespace Talvevan.EZZone.Watbus.Connection
{
  /// <summary>
  /// Performs the GetClassNameId request on a device and returns the name Id of the provided Class Id.
  /// </summary>
  internal class ClassNameFunction : BaseFunction
  {
    /// <summary>
    /// Name id stored by the last ResponseHandler call; SyncGet returns it only when that call
    /// reported success.
    /// </summary>
    private int myNameId;
    
    internal ClassNameFunction(IWatbusLink link, WatbusConnection connection) : base(link, connection) { }

    internal void AsyncGet(DeviceType deviceType, int zoneId, int classId, ClassNameResponse response)
    {
      base.PerformRangeChecks("GetClassNameId", zoneId, classId, 1, 1);
      byte FUNCTION_CLASS = (byte)1;
      byte SUB_FUNCTION_CLASS = (byte)2;
      byte SUB_FUNCTION = (byte)5;
      Byte[] sendPacket = {FUNCTION_CLASS, SUB_FUNCTION_CLASS, SUB_FUNCTION, (byte)classId};
      this.link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, sendPacket, this.connection.RegisterCallback(SUB_FUNCTION_CLASS, SUB_FUNCTION, response));
    }

    internal int SyncGet(DeviceType deviceType, int zoneId, int classId)
    {
      // A reply that came after its caller timed out left the handle set.
      this.waitForCompletion.Reset();
      try
      {
        // An exception from AsyncGet goes straight to the caller without any wait.
        this.AsyncGet(deviceType, zoneId, classId, this.ResponseHandler);
      }
      catch
      {
        throw;
      }

      bool gotSignal = this.waitForCompletion.WaitOne(BaseFunction.WAIT_FOR_TIMEOUT);

      if (!gotSignal)
        throw new ApplicationException("timed out on response. Connection.IsOpen == " + connection.IsOpen().ToString());

      if (this.callbackStatus.Status == CallbackStatus.CompletedSuccessfully)
        return this.myNameId;

      // A timeout from ProcessResponse or a bad reply arrives as a non-success status and is
      // thrown with its message.
      throw new ApplicationException(this.callbackStatus.Message);
    }

    private void ResponseHandler(DeviceType deviceType, int zoneId, int classId, int nameId, CallbackStatusInfo statusInfo)
    {
      this.callbackStatus.Status = statusInfo.Status;
      this.callbackStatus.Message = statusInfo.Message;
      // Stored even on failure, when it is 0; SyncGet checks the status before returning it.
      this.myNameId = nameId;

      this.waitForCompletion.Set();
    }

    internal void ProcessResponse(DeviceType deviceType, int zoneId, int packetLength, Byte[] packet, ResponseData originalRequest, bool timeout)
    {
      // Only the status comes from a pool here; the name id is a plain int.
      CallbackStatusInfo statusInfo = BaseFunction.callbackStatusPool.Get();

      int classId = 0;
      int nameId = 0;

      if (!timeout)
      {
        byte statusByte = packet[BaseFunction.FUNCTION];
        byte statusByte2 = packet[BaseFunction.SUB_FUNCTION];
        if ((statusByte == originalRequest.WatbusFunction) && (statusByte2 == originalRequest.WatbusSubFunction))
        {
          const int expectedPacketLength = 6;
          // The reply must be exactly six bytes, with the class at 3 and the name id at 4 and 5.
          if (packetLength == expectedPacketLength)
          {
            const int CLASS_NUM_OFFSET = 3;
            const int NAME_ID_OFFSET = 4;
            classId = packet[CLASS_NUM_OFFSET];
            // High byte first: bytes 1 and 44 give 1 * 256 + 44 = 300.
            nameId = (packet[NAME_ID_OFFSET] * 256) + packet[NAME_ID_OFFSET + 1];
            statusInfo.Status = CallbackStatus.CompletedSuccessfully;
          }
          else
          {
            statusInfo.Status = CallbackStatus.CompletedException;
            statusInfo.Message = string.Format("Incorrect packet size in GetClassNameResponse, got:{0}, need {1}", packetLength, expectedPacketLength);
          }
        }
        else
        {
          statusInfo.Status = CallbackStatus.CompletedException;
          // A function byte at or above EXCEPTION_RESPONSE holds the device's exception code.
          if (statusByte >= BaseFunction.EXCEPTION_RESPONSE)
            statusInfo.Message = string.Format("Exception response in GetClassNameResponse, code: {0}", statusByte);
          else
            statusInfo.Message = string.Format("Unexpected Function code: got: {0}, expected: {1}", statusByte, originalRequest.WatbusFunction);
        }
      }
      else
      {
        statusInfo.Status = CallbackStatus.Incomplete;
        statusInfo.Message = "Time out";
      }

      ClassNameResponse responseCallback = (ClassNameResponse)originalRequest.ResponseHandler;
      try
      {
        responseCallback(deviceType, zoneId, classId, nameId, statusInfo);
      }
      catch (Exception ex)
      {
        // An exception thrown by the callback goes to DebugException, so the status info is still
        // freed.
        DebugException(ex);
      }

      callbackStatusPool.Free(statusInfo);
    }
  }
}
