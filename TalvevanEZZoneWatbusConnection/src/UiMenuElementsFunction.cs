/*
 * Requests the element list of one UI menu instance from a device and decodes the reply into
 * parameter references for a caller-supplied callback. AsyncGet checks its arguments, builds a
 * six-byte request and sends it through the link, registering the MenuElementsResponse handler
 * with the connection under the UiSetup sub-function and the GetMenuElements code. ProcessResponse
 * takes the reply, or a timeout flag, together with the ResponseData holding that handler, and
 * decodes it. It calls the handler on success, on error and on timeout, then returns the status
 * object with Free.
 */
using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
    internal class UiMenuElementsFunction : BaseFunction
    {
        internal UiMenuElementsFunction(IWatbusLink link, WatbusConnection connection) : base(link, connection)
        {
        }

        internal void AsyncGet(DeviceType deviceType, int zoneId, int interfaceSet, int menuId, 
            int menuInstance, MenuElementsResponse response)
        {
            PerformRangeChecks("GetMenuElements", zoneId, 1, 1, 1);

            // Each of these values is sent as a single byte, so anything outside 0 to 255 is
            // rejected here instead of being silently truncated by the byte casts below.
            if (interfaceSet < 0 || interfaceSet > 255)
            {
                throw new ArgumentOutOfRangeException("interfaceSet", string.Format(
                    "interfaceSet value of {0} passed into {1}, valid range of 0 to 255", interfaceSet, "GetMenuElements"));
            }
            if (menuId < 0 || menuId > 255)
            {
                throw new ArgumentOutOfRangeException("menuId", string.Format(
                    "menuId value of {0} passed into {1}, valid range of 0 to 255", menuId, "GetMenuElements"));
            }
            if (menuInstance < 0 || menuInstance > 255)
            {
                throw new ArgumentOutOfRangeException("menuInstance", string.Format(
                    "menuInstance value of {0} passed into {1}, valid range of 0 to 255", menuInstance, "GetMenuElements"));
            }

            byte function = 1;
            byte subFunction = (byte) WatbusIfcSubfunctions.UiSetup;

            // Request layout is function, sub-function, the GetMenuElements code, then
            // interfaceSet, menuId and menuInstance, one byte each.
            byte[] packet = new[] {
                                      function, subFunction, (byte)UiMenusFunctions.GetMenuElements, (byte) interfaceSet, 
                                      (byte) menuId, (byte) menuInstance
                                  };

            // The sub-function and GetMenuElements code given to RegisterCallback are the same
            // values the request carries, and the value it returns travels with the packet through
            // SendPacket.
            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, packet,
                connection.RegisterCallback(subFunction, (byte) UiMenusFunctions.GetMenuElements, response));
        }

        internal void ProcessResponse(int packetLength, byte[] packet, ResponseData originalRequest, bool timeout)
        {
            // The list starts empty and reaches the callback on every path, so a failed reply
            // still delivers a list holding any elements decoded before the error.
            List<Cmi> elements = new List<Cmi>();
            CallbackStatusInfo status = callbackStatusPool.Get();

            // These stay 0 on timeout, on a function mismatch or when the reply is shorter than 7
            // bytes.
            int eventsDropped = 0;
            int menuId = 0;
            int menuInstance = 0;

            if (!timeout)
            {
                byte fn = packet[BaseFunction.FUNCTION];
                byte sfn = packet[BaseFunction.SUB_FUNCTION];

                // Both the function and sub-function bytes must equal those recorded for the
                // request; any other reply is reported as an error below.
                if (fn == originalRequest.WatbusFunction && sfn == originalRequest.WatbusSubFunction)
                {
                    if (packetLength >= 7)
                    {
                        // Reply header is byte 3 events dropped, byte 4 menu id, byte 5 menu
                        // instance and byte 6 element count, followed by four bytes per element
                        // from offset 7.
                        eventsDropped = packet[3];
                        menuId = packet[4];
                        menuInstance = packet[5];
                        // The length must match exactly; for example, a count of 3 gives 3*4+7 =
                        // 19 bytes, and any other length fails without decoding any element.
                        int expectedSize = packet[6]*4 + 7;
                        if (packetLength == expectedSize)
                        {
                            int numberOfElements = packet[6];
                            int offset = 7;
                            status.Status = CallbackStatus.CompletedSuccessfully;
                            for (int index = 0; index < numberOfElements; index++)
                            {
                                Cmi cmi = new Cmi();
                                // Each element starts with a representation byte; only
                                // ParameterReference is understood, and it is followed by class,
                                // member and instance bytes.
                                if (packet[offset++] == (byte) DataRepresentation.ParameterReference)
                                {
                                    cmi.ClassId = packet[offset++];
                                    cmi.MemberId = packet[offset++];
                                    cmi.InstanceId = packet[offset++];
                                    elements.Add(cmi);
                                    continue;
                                }

                                // An unknown representation stops decoding with an exception
                                // status while keeping the elements already read; --offset steps
                                // back so the message shows the representation byte that was just
                                // consumed.
                                status.Status = CallbackStatus.CompletedException;
                                status.Message = string.Format(
                                    "Unknown data representation in {0}, got:{1}", "ProcessGetMenuElementsResponse", packet[--offset]);
                                break;
                            }
                        }
                        else
                        {
                            status.Status = CallbackStatus.CompletedException;
                            status.Message = string.Format(
                                "Incorrect packet size in {0}, got:{1}, expected:{2}", 
                                "ProcessGetMenuElementsResponse", packetLength, expectedSize);
                        }

                    }
                    else
                    {
                        status.Status = CallbackStatus.CompletedException;
                        status.Message = string.Format(
                            "Incorrect packet size in {0}, got:{1}, need at least 7",
                            "ProcessGetMenuElementsResponse", packetLength);
                    }
                }
                else
                {
                    status.Status = CallbackStatus.CompletedException;
                    // A function byte at or above EXCEPTION_RESPONSE is reported as an exception
                    // response code; a lower value is reported as a plain function mismatch.
                    if (fn >= BaseFunction.EXCEPTION_RESPONSE)
                    {
                        status.Message = string.Format("Exception response in {0}, code: {1}",
                                                       "ProcessGetMenuElementsResponse", fn);
                    }
                    else
                    {
                        status.Message = string.Format("Unexpected Function code: got: {0}, expected: {1}",
                                                       fn, originalRequest.WatbusFunction);
                    }
                }
            }
            else
            {
                // On timeout the packet is never read, and the callback receives an empty list,
                // zero header values and Incomplete status.
                status.Status = CallbackStatus.Incomplete;
                status.Message = "Time out";
            }

            MenuElementsResponse callback = (MenuElementsResponse)originalRequest.ResponseHandler;
            // Exceptions thrown by the handler are caught and passed to DebugException, so they
            // cannot skip the Free call below.
            try
            {
                callback(eventsDropped, menuId, menuInstance, elements, status);
            }
            catch (Exception exception)
            {
                DebugException(exception);
            }

            // The status was created by us, so we need to free it
            callbackStatusPool.Free(status);
        }
    }
}
