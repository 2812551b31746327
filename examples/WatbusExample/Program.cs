using System;
using System.Collections.Generic;
using System.Linq;
using Talvevan.EZZone.Watbus;
using Talvevan.EZZone.Watbus.Connection;

namespace Talvevan.EZZone.Watbus.Example
{
    /// <summary>
    /// Opens a Watbus location, finds the controllers in a range of zones, lists the classes and
    /// members of the first one found, then reads its name, writes a new one and reads it back.
    /// Runs from its own folder, where WatbusFactory looks for SerialLink64.dll and UsbLink64.dll.
    /// </summary>
    public static class Program
    {
        #region Constants
        /// <summary>
        /// The identity class every controller has (instance 1).
        /// </summary>
        private const int IdentityClass = 1;

        /// <summary>
        /// The controller's name: a string member of the identity class.
        /// </summary>
        private const int NameMember = 11;
        #endregion

        #region Methods
        /// <summary>
        /// WatbusExample.exe ethernet|serial|usb location [firstZone lastZone [name]]: an Ethernet
        /// location is host:port, a serial one the port (COM5 or 5), a USB one the port index.
        /// </summary>
        public static int Main(string[] args)
        {
            InterfaceType interfaceType;
            if (args.Length < 2 || !Enum.TryParse(args[0], true, out interfaceType) || interfaceType == InterfaceType.Unconnected)
            {
                Console.Error.WriteLine("usage: WatbusExample.exe ethernet|serial|usb location [firstZone lastZone [name]]");
                return 1;
            }
            // Serial locations are port numbers: COM5 is "5".
            string location = interfaceType == InterfaceType.Serial ? args[1].Replace("COM", "") : args[1];
            int firstZone = args.Length > 3 ? int.Parse(args[2]) : 1;
            int lastZone = args.Length > 3 ? int.Parse(args[3]) : 3;
            string newName = args.Length > 4 ? args[4] : "Renamed by WatbusExample";

            IWatbusData bus = WatbusFactory.GetWatbusConnection(interfaceType, location);
            if (bus == null)
            {
                Console.Error.WriteLine("Cannot open {0} location {1}.", interfaceType, location);
                return 2;
            }
            try
            {
                return Run(bus, firstZone, lastZone, newName);
            }
            finally
            {
                bus.CloseSync(false);
            }
        }

        /// <summary>
        /// Discovers the zones, then lists, reads and writes the first controller found.
        /// </summary>
        private static int Run(IWatbusData bus, int firstZone, int lastZone, string newName)
        {
            Console.WriteLine("Opened {0} location {1}; looking for controllers in zones {2} to {3}.", bus.BusInterfaceType, bus.BusLocation, firstZone, lastZone);
            Dictionary<int, WatbusEventArgs> devices = bus.DiscoverDevicesSync(DeviceType.Controller, firstZone, lastZone);
            foreach (WatbusEventArgs device in devices.Values.OrderBy(d => d.zone))
            {
                Console.WriteLine("  zone {0}: {1}, serial number {2}, name \"{3}\"", device.zone, device.partNumber, device.serialNumber, device.name);
            }
            if (devices.Count == 0)
            {
                Console.Error.WriteLine("No controller answered.");
                return 3;
            }

            int zone = devices.Keys.Min();
            Console.WriteLine("Classes of zone {0}:", zone);
            foreach (int classId in bus.GetDeviceClasses(DeviceType.Controller, zone))
            {
                Console.WriteLine("  class {0} (name id {1}): instances {2}; members {3}", classId,
                    bus.GetClassNameId(DeviceType.Controller, zone, classId),
                    string.Join(", ", bus.GetClassInstances(DeviceType.Controller, zone, classId)),
                    string.Join(", ", bus.GetClassMembers(DeviceType.Controller, zone, classId)));
            }

            WatbusAttributes name = bus.GetValue(DeviceType.Controller, zone, IdentityClass, 1, NameMember);
            Console.WriteLine("Read    class {0} member {1}: \"{2}\"", IdentityClass, NameMember, name.ValueAsString);
            bus.SetValue(DeviceType.Controller, zone, IdentityClass, 1, NameMember, DataRepresentation.NullTerminatedString, newName);
            Console.WriteLine("Wrote   class {0} member {1}: \"{2}\"", IdentityClass, NameMember, newName);
            name = bus.GetValue(DeviceType.Controller, zone, IdentityClass, 1, NameMember);
            Console.WriteLine("Read back                    : \"{0}\"", name.ValueAsString);
            return 0;
        }
        #endregion
    }
}
