/*
 * Static entry point that opens Watbus links over Ethernet, USB or serial and keeps merged lists
 * of the locations those interfaces report. The static constructor looks for the USB and serial
 * native libraries, first in the current directory and then beside this assembly. It then
 * subscribes one handler to Enet and to each interface it found, and initialises them. Every
 * location change rebuilds two cached lists under their own locks and raises the factory's events;
 * the getters return copies. GetWatbusConnection serialises port opening on one lock and returns
 * null whenever no open link results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Talvevan.EZZone.Watbus.Connection
{
    public static class WatbusFactory
    {
        #region Fields
        /// <summary>
        /// Serves only as the monitor that serialises port opening in GetWatbusConnection. Being an
        /// interned literal, it is the same object as any other "Lock" literal in the process.
        /// </summary>
        private static string lockVariable = "Lock";

        private static string assemblyVersion = string.Empty;
        /// <summary>
        /// Set once by the static constructor when a library file is found. Every USB and serial
        /// call in this class is gated on these flags; Ethernet is never gated.
        /// </summary>
        private static bool serialExists = false;
        private static bool usbExists = false;

        /// <summary>
        /// Each cached list has its own lock object; the getters and the change handler take the
        /// matching one.
        /// </summary>
        private static List<WatbusLocation> myAvailableLocations = new List<WatbusLocation>();
        private static object lockAllAvailableLocations = new object();
        private static List<WatbusLocation> myDiscoveredLocations = new List<WatbusLocation>();
        private static object lockAllDiscoveredLocations = new object();
        #endregion

        #region Events
        public static event EventHandler AllAvailableLocationsChanged;
        public static event EventHandler AllDiscoveredLocationsChanged;
        #endregion

        #region Properties
        public static string Version
        {
            // Holds "Major.Minor.Build" of the entry assembly, for example "2.5.1"; it stays empty
            // when GetEntryAssembly returns null.
            get { return assemblyVersion; }
        }

        public static List<WatbusLocation> AllAvailableLocations
        {
            // Returns a snapshot copy taken under the lock, so callers can enumerate it while the
            // handler rebuilds the cache. Changes made to the copy never reach the cache.
            get 
            {
                lock (lockAllAvailableLocations)
                {
                    return new List<WatbusLocation>(myAvailableLocations);
                }
            }
        }

        public static List<WatbusLocation> AllDiscoveredLocations
        {
            get
            {
                lock (lockAllDiscoveredLocations)
                {
                    return new List<WatbusLocation>(myDiscoveredLocations);
                }
            }
        }
        #endregion

        #region Constructors
        static WatbusFactory()
        {
            Assembly currentAssembly = Assembly.GetEntryAssembly();

            string dllLocation = Assembly.GetExecutingAssembly().CodeBase.Substring(8, Assembly.GetExecutingAssembly().CodeBase.LastIndexOf(@"/") - 7).Replace(@"/", @"\");

            if (currentAssembly != null)
            {
                assemblyVersion = currentAssembly.GetName().Version.Major.ToString() + "." + currentAssembly.GetName().Version.Minor.ToString() + "." + currentAssembly.GetName().Version.Build.ToString();
            }

            // Subscribing before Init means any location change raised during Init already reaches
            // the handler.
            Enet.AvailableLocationsChanged += new EventHandler(AvailableLocations_CollectionChanged);
            // The current directory is tried first, and an empty DllLocation is set there.
            // Otherwise the assembly's own folder is used. If neither place has the file, the
            // interface gets no subscription and no Init.
            if (File.Exists("UsbLink64.dll") || File.Exists("UsbLink.dll"))
            {
                usbExists = true;
                Usb.DllLocation = string.Empty;
                Usb.AvailableLocationsChanged += new EventHandler(AvailableLocations_CollectionChanged);
            }
            else if (File.Exists(dllLocation + "UsbLink64.dll") || File.Exists(dllLocation + "UsbLink.dll"))
            {
                usbExists = true;
                Usb.DllLocation = dllLocation;
                Usb.AvailableLocationsChanged += new EventHandler(AvailableLocations_CollectionChanged);
            }

            if (File.Exists("SerialLink64.dll") || File.Exists("SerialLink.dll"))
            {
                serialExists = true;
                Serial.DllLocation = string.Empty;
                Serial.AvailableLocationsChanged += new EventHandler(AvailableLocations_CollectionChanged);
            }
            else if (File.Exists(dllLocation + "SerialLink64.dll") || File.Exists(dllLocation + "SerialLink.dll"))
            {
                serialExists = true;
                Serial.DllLocation = dllLocation;
                Serial.AvailableLocationsChanged += new EventHandler(AvailableLocations_CollectionChanged);
            }

            // Enet is always initialised; USB and serial are initialised only if their library was
            // found.
            Enet.Init();

            if (usbExists)
            {
                Usb.Init();
            }

            if (serialExists)
            {
                Serial.Init();
            }
        }
        #endregion

        /// <summary>
        /// The body is empty. Calling it forces the static constructor, with its file checks and
        /// Init calls, to run at a chosen moment rather than on first use.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// All three cases write the same WatbusLinkBase.PortScanTimeMs, so setting the time for
        /// one interface changes it for all of them. Any other interface type is silently ignored.
        /// </summary>
        public static void SetScanPortTime(InterfaceType myInterface, int milliseconds)
        {
            switch (myInterface)
            {
                case InterfaceType.Ethernet:
                    WatbusLinkBase.PortScanTimeMs = milliseconds;
                    break;
                case InterfaceType.Usb:
                    WatbusLinkBase.PortScanTimeMs = milliseconds;
                    break;
                case InterfaceType.Serial:
                    WatbusLinkBase.PortScanTimeMs = milliseconds;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Every supported type reads the one shared value. An unsupported type throws here,
        /// whereas the setter ignores it.
        /// </summary>
        public static int GetScanPortTime(InterfaceType myInterface)
        {
            switch (myInterface)
            {
                case InterfaceType.Ethernet:
                    return WatbusLinkBase.PortScanTimeMs;
                case InterfaceType.Usb:
                    return WatbusLinkBase.PortScanTimeMs;
                case InterfaceType.Serial:
                    return WatbusLinkBase.PortScanTimeMs;
                default:
                    throw new ArgumentException("Not supported InterfaceType");
            }
        }

        /// <summary>
        /// Returns null for a null location, for a port that cannot be opened, for USB or serial
        /// when its library was not found, and for any type not listed. Unconnected yields an
        /// Unconnected_Connection with no lock and no port check.
        /// </summary>
        public static IWatbusData GetWatbusConnection(WatbusLocation myLocation)
        {
            IWatbusData myData = null;
            IWatbusLink myLink = null;

            if (myLocation == null)
            {
                return myData;
            }

            switch (myLocation.Interface)
            {
                case InterfaceType.Ethernet:
                    // Holding the lock across CanOpenPort and the constructor keeps two callers of
                    // this method from both passing the check and opening the same port.
                    lock (lockVariable)
                    {
                        if (Enet.CanOpenPort(myLocation.Location))
                        {
                            myLink = new Enet(myLocation.Location);
                            // A link that failed to open is dropped rather than wrapped, as
                            // for USB and serial.
                            if (myLink.IsOpen)
                            {
                                myData = new WatbusConnection(myLink);
                            }
                            else
                            {
                                myLink = null;
                            }
                        }
                    }

                    break;
                case InterfaceType.Usb:
                    if (usbExists)
                    {
                        lock (lockVariable)
                        {
                            if (Usb.CanOpenPort(myLocation.Location))
                            {
                                myLink = new Usb(myLocation.Location);
                                if (myLink.IsOpen)
                                {
                                    myData = new WatbusConnection(myLink);
                                }
                            }
                        }
                    }
                    break;
                case InterfaceType.Serial:
                    if (serialExists)
                    {
                        lock (lockVariable)
                        {
                            if (Serial.CanOpenPort(myLocation.Location))
                            {
                                myLink = new Serial(myLocation.Location);
                                if (myLink.IsOpen)
                                {
                                    myData = new WatbusConnection(myLink);
                                }
                            }
                        }
                    }
                    break;
                case InterfaceType.Unconnected:
                    myData = new Unconnected_Connection();
                    break;
            }

            return myData;
        }

        /// <summary>
        /// The description fields are left empty because the lookup reads only Interface and
        /// Location.
        /// </summary>
        public static IWatbusData GetWatbusConnection(InterfaceType connectionInterface, string connectionLocation)
        {
            WatbusLocation tempLocation = new WatbusLocation(connectionInterface, connectionLocation, "", "", "");
            return WatbusFactory.GetWatbusConnection(tempLocation);
        }

        /// <summary>
        /// Shared handler for every interface's change event, so any change rebuilds both lists in
        /// full. Both events are raised even when nothing changed.
        /// </summary>
        private static void AvailableLocations_CollectionChanged(object sender, EventArgs e)
        {
            // Both lists are rebuilt, so both locks are taken, each the one its getter uses.
            lock (lockAllAvailableLocations)
            lock (lockAllDiscoveredLocations)
            {
                myAvailableLocations.Clear();
                myDiscoveredLocations.Clear();

                if (usbExists)
                {
                    myAvailableLocations.AddRange(Usb.AvailableLocations);
                }

                if (serialExists)
                {
                    myAvailableLocations.AddRange(Serial.AvailableLocations);
                }

                // Copying at this point, before Ethernet is added, keeps Ethernet's available
                // entries out of the discovered list. The discovered list therefore holds the USB
                // and serial entries plus Ethernet's discovered entries.
                myDiscoveredLocations.AddRange(myAvailableLocations);

                myAvailableLocations.AddRange(Enet.AvailableLocations);
                myDiscoveredLocations.AddRange(Enet.DiscoveredLocations);
            }

            // Both events are raised with a null sender after the locks are released, so handlers
            // that read the getters see the rebuilt lists.
            if (AllAvailableLocationsChanged != null)
            {
                AllAvailableLocationsChanged(null, EventArgs.Empty);
            }

            if (AllDiscoveredLocationsChanged != null)
            {
                AllDiscoveredLocationsChanged(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns a copy of the interface's list, or a new empty list where the interface is not
        /// there.
        /// </summary>
        public static List<WatbusLocation> AvailableLocations(InterfaceType desiredInterface)
        {
            List<WatbusLocation> tempList;
            switch (desiredInterface)
            {
                case InterfaceType.Ethernet:
                    tempList = Enet.AvailableLocations;
                    break;
                case InterfaceType.Usb:
                    if (usbExists)
                    {
                        tempList = Usb.AvailableLocations;
                    }
                    else
                    {
                        tempList = new List<WatbusLocation>();
                    }
                    break;
                case InterfaceType.Serial:
                    if (serialExists)
                    {
                        tempList = Serial.AvailableLocations;
                    }
                    else
                    {
                        tempList = new List<WatbusLocation>();
                    }
                    break;
                // Unconnected and any other type yield a new empty list.
                default:
                    tempList = new List<WatbusLocation>();
                    break;
            }

            return tempList;
        }

        /// <summary>
        /// Hosts given by name or address can only be Ethernet locations; this returns whatever
        /// Enet.AddLocation returns.
        /// </summary>
        public static WatbusLocation AddLocation(string HostNameOrAddress, string Description)
        {
            return Enet.AddLocation(HostNameOrAddress, Description);
        }

        public static void AddLocation(WatbusLocation Location)
        {
            // Only Ethernet locations are added; other interfaces are ignored without error. A
            // null Location throws on reading Interface.
            switch (Location.Interface)
            {
                case InterfaceType.Ethernet:
                    Enet.AddLocation(Location);
                    break;
            }
        }

        public static void RemoveLocation(WatbusLocation Location)
        {
            // Only Ethernet locations can be removed; others are ignored, and a null Location
            // throws.
            switch (Location.Interface)
            {
                case InterfaceType.Ethernet:
                    Enet.RemoveLocation(Location);
                    break;
            }
        }

        /// <summary>
        /// An interface is listed only if its library was found and it reports at least one
        /// location right now, in the order Serial, USB, Ethernet. For example, with no serial
        /// library and one Ethernet host, the result is just Ethernet.
        /// </summary>
        public static List<WatbusInterface> AvailableInterfaces()
        {
            List<WatbusInterface> myInterfaces = new List<WatbusInterface>();

            if (serialExists && Serial.AvailableLocations.Count > 0)
            {
                myInterfaces.Add(new WatbusInterface(InterfaceType.Serial, "Serial"));
            }
            if (usbExists && Usb.AvailableLocations.Count > 0)
            {
                myInterfaces.Add(new WatbusInterface(InterfaceType.Usb, "USB"));
            }
            if (Enet.AvailableLocations.Count > 0)
            {
                myInterfaces.Add(new WatbusInterface(InterfaceType.Ethernet, "Ethernet"));
            }
            
            return myInterfaces;
        }
    }
}
