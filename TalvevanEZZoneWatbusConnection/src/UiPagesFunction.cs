/*
 * Asks a device for the UI pages of one interface set and turns the fixed-size reply into
 * PageStructure records for a caller-supplied callback. AsyncGet checks its arguments, sends a
 * four-byte request and registers the UiPageInfoResponse handler with the connection under the
 * UiSetup sub-function and the GetUiPageInfo code. ProcessResponse takes the reply or a timeout
 * flag together with the ResponseData holding that handler. It checks the exact length, decodes
 * every page, invokes the handler and then returns the status object with Free.
 */
using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
    internal class UiPagesFunction : BaseFunction
    {
        internal UiPagesFunction(IWatbusLink link, WatbusConnection connection) : base(link, connection)
        {
        }

        internal void AsyncGet(DeviceType deviceType, int zoneId, int interfaceSet, 
            UiPageInfoResponse response)
        {
            PerformRangeChecks("GetUiPageInfo", zoneId, 1, 1, 1);

            // interfaceSet is sent as one byte, so only 0 to 255 is accepted.
            if (interfaceSet < 0 || interfaceSet > 255)
            {
                throw new ArgumentOutOfRangeException("interfaceSet", string.Format(
                    "interfaceSet value of {0} passed into {1}, valid range of 0 to 255", interfaceSet, "GetUiPageInfo"));
            }

            byte function = 1;
            byte subFunction = (byte) WatbusIfcSubfunctions.UiSetup;

            // Request layout is function, sub-function, the GetUiPageInfo code and interfaceSet.
            byte[] packet = new[] {
                                      function, subFunction, (byte)UiPagesFunctions.GetUiPageInfo, (byte) interfaceSet
                                  };

            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, packet,
                connection.RegisterCallback(subFunction, (byte) UiPagesFunctions.GetUiPageInfo, response));
        }

        internal void ProcessResponse(int packetLength, byte[] packet, ResponseData originalRequest, bool timeout)
        {
            List<PageStructure> pages = new List<PageStructure>();
            CallbackStatusInfo status = callbackStatusPool.Get();
            int eventsDropped = 0;

            if (!timeout)
            {
                byte fn = packet[BaseFunction.FUNCTION];
                byte sfn = packet[BaseFunction.SUB_FUNCTION];

                if (fn == originalRequest.WatbusFunction && sfn == originalRequest.WatbusSubFunction)
                {
                    // Reply header is byte 3 events dropped and byte 4 page count, followed by
                    // four bytes per page from offset 5.
                    if (packetLength >= 5)
                    {
                        eventsDropped = packet[3];
                        // For example, 3 pages need 3*4+5 = 17 bytes; any other length is rejected
                        // without decoding.
                        int expectedSize = packet[4]*4 + 5;
                        if (packetLength == expectedSize)
                        {
                            // Because the length has already been matched, every read below stays
                            // inside the packet, and success is only set once the loop finishes.
                            for (int index = 0; index < packet[4]; index++)
                            {
                                PageStructure pageInfo = new PageStructure();
                                // (index+1)*4+1 gives offset 5 for the first page and 9 for the
                                // second. Each record is page id, a two-byte name id with the high
                                // byte first, then security.
                                int offset = (index + 1) * 4 + 1;
                                pageInfo.PageId = packet[offset];
                                pageInfo.NameId = packet[offset + 1]*256 + packet[offset + 2];
                                pageInfo.Security = packet[offset + 3];
                                pages.Add(pageInfo);
                            }

                            status.Status = CallbackStatus.CompletedSuccessfully;
                        }
                        else
                        {
                            // On a size mismatch the callback receives an empty page list with an
                            // exception status.
                            status.Status = CallbackStatus.CompletedException;
                            status.Message = string.Format(
                                "Incorrect packet size in {0}, got:{1}, expected:{2}", 
                                "GetClassMembersResponse", packetLength, expectedSize);
                        }

                    }
                    else
                    {
                        status.Status = CallbackStatus.CompletedException;
                        status.Message = string.Format(
                            "Incorrect packet size in {0}, got:{1}, need at least 5",
                            "UiPageInfoResponse", packetLength);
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
                                                       "UiPageInfoResponse", fn);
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
                // On timeout the packet is never read; the callback gets an empty list, zero
                // events dropped and Incomplete status.
                status.Status = CallbackStatus.Incomplete;
                status.Message = "Time out";
            }

            UiPageInfoResponse callback = (UiPageInfoResponse)originalRequest.ResponseHandler;
            // Handler exceptions are caught and passed to DebugException so that the Free call
            // below still runs.
            try
            {
                callback(eventsDropped, pages, status);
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
