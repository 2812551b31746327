using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DeviceStandIn;
using Talvevan.EZZone.Watbus;
using Talvevan.EZZone.Watbus.Connection;
using Xunit;

namespace TalvevanEZZone.Tests
{
    /// <summary>
    /// The serial and USB links as WatbusFactory opens them, through the native link stand-ins
    /// (SerialLink64.dll, UsbLink64.dll) to the stand-in controllers at zones 1 and 2.
    /// </summary>
    public class DeviceStandInLinkTests : IDisposable
    {
        private readonly StandInBus standIn = new StandInBus(0);

        public DeviceStandInLinkTests()
        {
            standIn.Start();
            Environment.SetEnvironmentVariable("WATBUS_STANDIN", "127.0.0.1:" + standIn.Port);
        }

        public void Dispose()
        {
            standIn.Stop();
        }

        [Fact]
        public void SerialLinkDiscoversControllersAndReadsValue()
        {
            IWatbusData bus = WatbusFactory.GetWatbusConnection(InterfaceType.Serial, "1");
            try
            {
                DiscoverAndRead(bus);
                // The native library drives one port at a time, so a second one fails to start.
                Assert.Null(WatbusFactory.GetWatbusConnection(InterfaceType.Serial, "2"));
            }
            finally
            {
                bus.CloseSync(false);
            }
        }

        [Fact]
        public void UsbLinkDiscoversControllersAndReadsValue()
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (WatbusFactory.AvailableLocations(InterfaceType.Usb).Count == 0 && waited.ElapsedMilliseconds < 3000)
            {
                Thread.Sleep(20);
            }
            IWatbusData bus = WatbusFactory.GetWatbusConnection(WatbusFactory.AvailableLocations(InterfaceType.Usb).Single());
            try
            {
                DiscoverAndRead(bus);
            }
            finally
            {
                bus.CloseSync(false);
            }
        }

        /// <summary>
        /// Zones 1 and 2 answer the identity probe; zone 3 has no controller, so every try times
        /// out in the native link and the zone stays off the list.
        /// </summary>
        private static void DiscoverAndRead(IWatbusData bus)
        {
            Dictionary<int, WatbusEventArgs> devices = bus.DiscoverDevicesSync(DeviceType.Controller, 1, 3);

            Assert.Equal(new[] { 1, 2 }, devices.Keys.OrderBy(z => z));
            Assert.Equal("PM3R1CA-AAAAAAA", devices[2].partNumber);
            Assert.Equal("Controller 2", bus.GetValue(DeviceType.Controller, 2, 1, 1, 11).ValueAsString);
        }
    }
}
