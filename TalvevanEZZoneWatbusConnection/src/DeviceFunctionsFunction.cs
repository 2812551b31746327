/*
 * Sends a three-byte discover-functions request (function 0x01, sub-function 0x02, option 0x01) to
 * one zone and registers the caller's response delegate under that sub-function and option pair,
 * so the reply is routed back to it.
 */
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
    internal class DeviceFunctionsFunction : BaseFunction
    {
        private List<int> listOfInts;

        internal DeviceFunctionsFunction(IWatbusLink link, WatbusConnection connection) 
            : base(link, connection) { }

        internal void AsyncGet(DeviceType deviceType, int zoneId, DiscoverFunctionsResponse response)
        {
            // The class, instance and member ids passed to the range check are fixed at 1 because
            // this request carries none of them.
            PerformRangeChecks("DiscoverFunctions", zoneId, 1, 1, 1);

            byte WatbusFunctionCode = 0x01;
            byte WatbusSubFunction = 0x02;
            byte WatbusOption = 0x01;

            byte[] writebuffer = new byte[] { WatbusFunctionCode, WatbusSubFunction, WatbusOption };
            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, writebuffer, connection.RegisterCallback(WatbusSubFunction, WatbusOption, response));
        }
    }
}
