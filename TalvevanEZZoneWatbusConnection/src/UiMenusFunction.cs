/*
 * Fetches the menu list for one UI page of a device and decodes the variable-length reply into
 * MenuStructure records for a caller-supplied callback. AsyncGet range-checks its arguments, sends
 * a five-byte request and registers the UiMenuInfoResponse handler with the connection under the
 * UiSetup sub-function and the GetMenuPageInfo code. ProcessResponse takes the reply or a timeout
 * flag together with the ResponseData holding that handler. It walks the menu records with a
 * running offset, checking the remaining length before each part of a record, then invokes the
 * handler and returns the status object with Free.
 */
using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
    internal class UiMenusFunction : BaseFunction
    {
        internal UiMenusFunction(IWatbusLink link, WatbusConnection connection) : base(link, connection)
        {
        }

        internal void AsyncGet(DeviceType deviceType, int zoneId, int interfaceSet, int pageId, UiMenuInfoResponse response)
        {
            PerformRangeChecks("GetUiMenuInfo", zoneId, 1, 1, 1);

            // interfaceSet and pageId each travel as a single byte, hence the 0 to 255 limit.
            if (interfaceSet < 0 || interfaceSet > 255)
            {
                throw new ArgumentOutOfRangeException("interfaceSet", string.Format(
                    "interfaceSet value of {0} passed into {1}, valid range of 0 to 255", interfaceSet, "GetUiMenuInfo"));
            }
            if (pageId < 0 || pageId > 255)
            {
                throw new ArgumentOutOfRangeException("pageId", string.Format(
                    "pageId value of {0} passed into {1}, valid range of 0 to 255", pageId, "GetUiMenuInfo"));
            }

            byte function = 1;
            byte subFunction = (byte) WatbusIfcSubfunctions.UiSetup;

            // Request layout is function, sub-function, the GetMenuPageInfo code, interfaceSet and
            // pageId, one byte each.
            byte[] packet = new[] {
                                      function, subFunction, (byte)UiMenusFunctions.GetMenuPageInfo, (byte) interfaceSet, (byte) pageId
                                  };

            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, packet,
                connection.RegisterCallback(subFunction, (byte) UiMenusFunctions.GetMenuPageInfo, response));
        }

        internal void ProcessResponse(int packetLength, byte[] packet, ResponseData originalRequest, bool timeout)
        {
            List<MenuStructure> menuInfo = new List<MenuStructure>();
            CallbackStatusInfo status = callbackStatusPool.Get();
            // eventsDropped and pageId stay 0 unless the reply passes the function check and is at
            // least 6 bytes long.
            int eventsDropped = 0;
            int pageId = 0;

            if (!timeout)
            {
                byte fn = packet[BaseFunction.FUNCTION];
                byte sfn = packet[BaseFunction.SUB_FUNCTION];

                if (fn == originalRequest.WatbusFunction && sfn == originalRequest.WatbusSubFunction)
                {
                    // Reply header is byte 3 events dropped, byte 4 page id and byte 5 menu count,
                    // with records from offset 6. Records vary in size, so no exact total length
                    // is computed; each record is bounded by its own checks, and the count is
                    // reread from packet[5] on every loop test.
                    if (packetLength >= 6)
                    {
                        eventsDropped = packet[3];
                        pageId = packet[4];
                        int offset = 6;
                        status.Status = CallbackStatus.CompletedSuccessfully;
                        // Each menu element is minimally 5 bytes and a packet can have up to 255 menus
                        for (int i = 0; i < packet[5]; i++)
                        {
                            // A record that fails a bounds check part-way is dropped, because the
                            // break leaves the loop before menuInfo.Add runs.
                            MenuStructure menu = new MenuStructure();
                            // Need at least 5 more bytes or we have an offset problem and the packet has been processed incorrectly
                            if (offset + 4 >= packetLength)
                            {
                                // A truncated record ends decoding with an exception status; the
                                // menus read before it are still passed on.
                                status.Status = CallbackStatus.CompletedException;
                                // For example, at offset 6 a packetLength of 10 fails because 6+4
                                // >= 10, while 11 bytes allow bytes 6 to 10 to be read.
                                status.Message = "Received packet does not contain enough data for all of the menu info. Need "
                                    + (offset + 4) + " bytes, yet the packet only contains "
                                    + packetLength + " bytes.";
                                break;
                            }
                            else
                            {
                                // The fixed part of a record is menu id, a two-byte name id with
                                // the high byte first, security, then an instance count. C#
                                // evaluates left to right, so bytes 1 then 2 give 1*256+2 = 258.
                                menu.MenuId = packet[offset++];
                                menu.NameId = packet[offset++]*256 + packet[offset++];
                                menu.Security = packet[offset++];
                                menu.Instances = new List<int>();
                                // The count byte decides what follows: 255 marks a start/end pair,
                                // and any other value is the number of single instance bytes.
                                byte numberOfInstances = packet[offset++];

                                // Indicates a range
                                if (numberOfInstances == 255)
                                {
                                    // Need at least 2 more bytes or we have an offset problem and the packet has been processed incorrectly
                                    if (offset + 1 >= packetLength)
                                    {
                                        status.Status = CallbackStatus.CompletedException;
                                        status.Message = "Received packet does not contain enough data for all of the menu info. Need "
                                            + (offset + 1) + " bytes, yet the packet only contains "
                                            + packetLength + " bytes.";
                                        break;
                                    }
                                    else
                                    {
                                        // The range is inclusive, so start 3 and end 5 give
                                        // instances 3, 4 and 5; if start is greater than end, no
                                        // instances are added.
                                        int start = packet[offset++];
                                        int end = packet[offset++];
                                        for (int count = start; count <= end; count++)
                                        {
                                            menu.Instances.Add(count);
                                        }
                                    }
                                }
                                else
                                {
                                    // Need at least numberOfInstances more bytes or we have an offset problem
                                    // and the packet has been processed incorrectly
                                    if (offset + numberOfInstances - 1 >= packetLength)
                                    {
                                        // For example, at offset 20 with 3 instances and
                                        // packetLength 22, 20+3-1 = 22 fails because bytes 20 to
                                        // 22 would be needed.
                                        status.Status = CallbackStatus.CompletedException;
                                        status.Message = "Received packet does not contain enough data for all of the menu info. Need "
                                            + (offset + numberOfInstances - 1) + " bytes, yet the packet only contains "
                                            + packetLength + " bytes.";
                                        break;
                                    }
                                    else
                                    {
                                        // Each instance byte is stored as an int; a count of 0
                                        // reads nothing and moves straight to the next record.
                                        for (int count = 0; count < numberOfInstances; count++)
                                        {
                                            menu.Instances.Add(packet[offset++]);
                                        }
                                    }
                                }
                            }

                            menuInfo.Add(menu);
                        }
                    }
                    else
                    {
                        // Fewer than 6 bytes means the header itself is incomplete, so no menus
                        // are decoded.
                        status.Status = CallbackStatus.CompletedException;
                        status.Message = string.Format(
                            "Incorrect packet size in {0}, got:{1}, need at least 6",
                            "UiMenuInfoResponse", packetLength);
                    }
                }
                else
                {
                    status.Status = CallbackStatus.CompletedException;
                    // A function byte at or above EXCEPTION_RESPONSE is reported as an exception
                    // response code; a lower value is reported as a plain mismatch.
                    if (fn >= BaseFunction.EXCEPTION_RESPONSE)
                    {
                        status.Message = string.Format("Exception response in {0}, code: {1}",
                                                       "UiMenuInfoResponse", fn);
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
                // On timeout the packet is never read; the callback gets an empty list, zero page
                // id and Incomplete status.
                status.Status = CallbackStatus.Incomplete;
                status.Message = "Time out";
            }

            UiMenuInfoResponse callback = (UiMenuInfoResponse)originalRequest.ResponseHandler;
            // Handler exceptions are caught and passed to DebugException so that the status is
            // still freed.
            try
            {
                callback(eventsDropped, pageId, menuInfo, status);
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
