/*
 * Connects the host to a bus through a native USB link library, one Usb instance per port, and
 * keeps a process-wide list of ports that library reports. Outgoing packets are framed with a
 * header and data CRC and queued by SendPacket. A request thread sends one frame at a time and
 * polls the port. The native library's upcall turns each frame or failure into a pooled receive
 * entry on the response queue. A static port-finder thread, started by Init, rescans on a timer or
 * when signalled and raises AvailableLocationsChanged. Init must run before any port is opened,
 * because it sets the library file name the constructor loads.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Net.NetworkInformation;
using System.Linq;

namespace Talvevan.EZZone.Watbus.Connection
{
	/// <summary>
	/// One open USB port. The request and response queues, pools, flags and wait events it uses
	/// come from WatbusLinkBase.
	/// </summary>
	public class Usb : WatbusLinkBase
    {
        
        #region USB interop
        /// <summary>
        /// Each native entry point is reached one of two ways. When DllLocation is set, a delegate
        /// type like this one wraps a pointer found with GetProcAddress. Otherwise a fixed
        /// DllImport pair is used, picking UsbLink64.dll when IntPtr.Size is 8 and UsbLink.dll
        /// otherwise.
        /// </summary>
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        [return: MarshalAs( UnmanagedType.U2 )]
        private delegate short USBCanOpen( byte PortName );
        
        /// <summary>
        /// Takes this port's upcall and device-change delegates; a return of 0 means the port
        /// opened.
        /// </summary>
        [DllImport( "UsbLink.dll", EntryPoint = "UsbLink_Init", CallingConvention = CallingConvention.Cdecl )]
        private static extern short UsbLink_Init32( byte PortName, byte NodeAddress, UsbUpCallDel fnUsbUpcall, UsbDeviceChangedDel fnUsbDeviceChanged );

        [DllImport( "UsbLink64.dll", EntryPoint = "UsbLink_Init", CallingConvention = CallingConvention.Cdecl )]
        private static extern short UsbLink_Init64(byte PortName, byte NodeAddress, UsbUpCallDel fnUsbUpcall, UsbDeviceChangedDel fnUsbDeviceChanged);

        [DllImport( "UsbLink.dll", EntryPoint = "UsbLink_SendFrame", CallingConvention = CallingConvention.Cdecl )]
        private static extern short UsbLink_SendFrame32( byte PortName, byte destination, IntPtr AduFrame, ushort Size );

        [DllImport( "UsbLink64.dll", EntryPoint = "UsbLink_SendFrame", CallingConvention = CallingConvention.Cdecl )]
        private static extern short UsbLink_SendFrame64(byte PortName, byte destination, IntPtr AduFrame, ushort Size);

        [DllImport( "UsbLink.dll", EntryPoint = "UsbLink_ClosePort", CallingConvention = CallingConvention.Cdecl )]
        private static extern short UsbLink_ClosePort32( byte PortName );

        [DllImport( "UsbLink64.dll", EntryPoint = "UsbLink_ClosePort", CallingConvention = CallingConvention.Cdecl )]
        private static extern short UsbLink_ClosePort64(byte PortName);

        [DllImport( "UsbLink.dll", EntryPoint = "UsbLink_CanOpen", CallingConvention = CallingConvention.Cdecl )]
        private static extern short UsbLink_CanOpen32( byte PortName );

        [DllImport( "UsbLink64.dll", EntryPoint = "UsbLink_CanOpen", CallingConvention = CallingConvention.Cdecl )]
        private static extern short UsbLink_CanOpen64(byte PortName);

        /// <summary>
        /// Each call fills the buffer with one port description and returns false when there are no
        /// more. UpdatePortsStatus relies on this to walk the ports in order.
        /// </summary>
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        [return: MarshalAs( UnmanagedType.I1 )]
        private delegate bool USBEnumerate( [MarshalAs( UnmanagedType.LPWStr )] StringBuilder port );

        [DllImport( "UsbLink.dll", EntryPoint = "UsbLink_EnumerateAvailablePorts", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode )]
        [return: MarshalAs( UnmanagedType.I1 )]
        private static extern bool UsbLink_EnumerateAvailablePorts32( StringBuilder port );

        [DllImport( "UsbLink64.dll", EntryPoint = "UsbLink_EnumerateAvailablePorts", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode )]
        [return: MarshalAs( UnmanagedType.I1 )]
        private static extern bool UsbLink_EnumerateAvailablePorts64( StringBuilder port );

        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        [return: MarshalAs( UnmanagedType.U2 )]
        private delegate short USBReadFrame( byte PortName );

        [DllImport( "UsbLink.dll", EntryPoint = "UsbLink_ReadFrame", CallingConvention = CallingConvention.Cdecl )]
        private static extern short UsbLink_ReadFrame32( byte PortName );

        [DllImport( "UsbLink64.dll", EntryPoint = "UsbLink_ReadFrame", CallingConvention = CallingConvention.Cdecl )]
        private static extern short UsbLink_ReadFrame64(byte PortName);

        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        [return: MarshalAs( UnmanagedType.U2 )]
        private delegate short USBSendFrame( byte PortName, byte destination, IntPtr AduFrame, ushort Size );

        /// <summary>
        /// Delegate form of UsbLink_Init, used when the library is loaded from DllLocation.
        /// </summary>
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate short USBInit( byte PortName, byte NodeAddress, UsbUpCallDel fnUsbUpcall, UsbDeviceChangedDel fnUsbDeviceChanged );

        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        [return: MarshalAs( UnmanagedType.U2 )]
        private delegate short UsbUnInit( byte myPortNumber );

        /// <summary>
        /// Signature of the per-frame callback the native library invokes. A frameStatus other than
        /// 0 marks a failed or missing reply.
        /// </summary>
        private delegate void UsbUpCallDel( IntPtr adu, byte source, ushort size, int frameStatus );

        private delegate bool UsbTokenObtainedDel();

        private delegate void UsbDeviceChangedDel( byte deviceAdded );

        /// <summary>
        /// Thin kernel32 wrappers for loading the link library from an explicit folder at run time.
        /// </summary>
        private class Kernel
        {
            [DllImport("kernel32.dll")]
            public static extern IntPtr LoadLibrary(string dllToLoad);

            [DllImport("kernel32.dll")]
            public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

            [DllImport("kernel32.dll")]
            public static extern bool FreeLibrary(IntPtr dllToLoad);
        }

        #endregion

        #region members
        /// <summary>
        /// Shared by every instance and the port-finder thread. It is guarded by locking on the
        /// list itself, and readers get a copy through AvailableLocations.
        /// </summary>
        static List<WatbusLocation> availableDevices = new List<WatbusLocation>();
          
        static Thread portFinderThread;
        /// <summary>
        /// Any Set wakes the port finder early for one rescan. Because the event auto-resets,
        /// several Sets before the thread waits collapse into one scan.
        /// </summary>
        static AutoResetEvent UpdatePorts = new AutoResetEvent(false);

        /// <summary>
        /// Serialises native CanOpen calls made from different threads.
        /// </summary>
        private static object lockObjectCanOpenPort = new object();
        private static object lockObjectGetPortName = new object();

        /// <summary>
        /// Folder prefix for the dynamic-load path; an empty string selects the DllImport path.
        /// Because each path check reads Length, it must not be null.
        /// </summary>
        static string dllLocation;
        static string dllName;
        /// <summary>
        /// Native port index parsed from the constructor argument; the native calls take it as a
        /// byte.
        /// </summary>
        int myPortNumber;
        /// <summary>
        /// One static handle shared by all instances. LoadLibrary on a module already loaded
        /// returns the same handle and raises its reference count, so each load needs a matching
        /// FreeLibrary.
        /// </summary>
        static IntPtr pDll;

        /// <summary>
        /// Kept in fields so the delegates stay reachable for the life of the instance while the
        /// native library holds their function pointers.
        /// </summary>
        private UsbUpCallDel UsbupCallDel;
        private UsbDeviceChangedDel UsbdeviceChangedDel;
        #endregion
        #region constructor/destructor stuff

        public static event EventHandler AvailableLocationsChanged;
        /// <summary>
        /// Returns a copy taken under the list's lock, so callers can iterate it while the port
        /// finder adds and removes entries.
        /// </summary>
        internal static List<WatbusLocation> AvailableLocations
        {
            get
            {
                bool lockTaken = false;
                List<WatbusLocation> availableLocations;
                try
                {
                    Monitor.Enter(availableDevices, ref lockTaken);
                    availableLocations = new List<WatbusLocation>(availableDevices);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(availableDevices);
                    }
                }
                return availableLocations;
            }
        }

		public override InterfaceType BusInterfaceType { get { return InterfaceType.Usb; } }

        /// <summary>
        /// The native port index as text, for example "2" for port 2.
        /// </summary>
        public override string BusLocation
        {
            get
            {
                return myPortNumber.ToString();
            }
        }

        /// <summary>
        /// Hands out a pooled receive entry; callers are expected to return it to the pool.
        /// </summary>
        internal override ReceivePacketInfo GetReceivePacketInfo
        {
            get
            {
                return receivePool.Get();
            }
        }

        public static string DllLocation
        {
            get
            {
                return dllLocation;
            }
            set
            {
                dllLocation = value;
            }
        }

        /// <summary>
        /// Sets the port finder's rescan interval to 5000 ms, the timeout passed to
        /// UpdatePorts.WaitOne.
        /// </summary>
        static Usb()
        {
            portScanTime = 5000;
        }

        /// <summary>
        /// Starts both worker threads before opening the native port. If the open fails, the
        /// threads are stopped through their running flags and the response event.
        /// </summary>
        public Usb(string ComPort)
            : base(ComPort)
        {
            // Int32.Parse throws on text that is not a number, before any thread has started.
            myPortNumber = Int32.Parse( ComPort );
			
			PauseSending = false;

            UsbupCallDel = new UsbUpCallDel( UsbUpCall );
            UsbdeviceChangedDel = new UsbDeviceChangedDel( UsbDeviceChanged );
			
			// Both queues are used only through their SyncRoot locks, by SendPacket, the request
			// thread and the upcall.
			watbusRequestQueue = new Queue();
            watbusResponseQueue = new Queue();
            processResponseThread = new Thread(ProcessResponseThread);
            processResponseThread.Name = "processResponseThread - USB";
            processResponseThread.IsBackground = true;
            processResponseThread.Start();
            processRequestThread = new Thread(ProcessRequestThread);
            processRequestThread.Name = "processRequestThread - USB";
            processRequestThread.IsBackground = true;
            processRequestThread.Start();

            short retVal = 0;
            try
            {
                // The dynamic path loads DllLocation + dllName, so Init must already have set
                // dllName.
                if (DllLocation.Length > 0)
                {
                    // This instance takes its own reference to the library, which Cleanup releases.
                    pDll = Kernel.LoadLibrary(DllLocation + dllName);
                    // This PC's address is passed as the node address in both branches.
                    USBInit init = (USBInit)Marshal.GetDelegateForFunctionPointer(Kernel.GetProcAddress(pDll, "UsbLink_Init"), typeof(USBInit));
                    // When the delegate exists, retVal stays 0 unless init returns something else.
                    if (init != null)
                        retVal = init( (byte)myPortNumber, g_PCAddress, UsbupCallDel, UsbdeviceChangedDel );
                }
                else
                {
                    retVal = (IntPtr.Size == 8) ? UsbLink_Init64((byte)myPortNumber, g_PCAddress, UsbupCallDel, UsbdeviceChangedDel) : UsbLink_Init32((byte)myPortNumber, g_PCAddress, UsbupCallDel, UsbdeviceChangedDel);
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading or calling init stops the threads and is rethrown
                // wrapped, so construction fails.
                retVal = 0;
				portOpen = false;
                // The threads started above have no port to serve.
                processRequestThreadRunning = false;
                processResponseThreadRunning = false;
                waitForResponse.Set();
                throw new ApplicationException("Error trying to call UsbLink64.UsbLink_Init", ex); 
            }
            // A nonzero result from init leaves the port closed without throwing; SendPacket then
            // returns at once.
            if (retVal != 0)
            {
				portOpen = false;
                processRequestThreadRunning = false;
                processResponseThreadRunning = false;
                waitForResponse.Set();
            }
            else
            {
				// A newly opened port prompts an immediate rescan of the available ports.
				portOpen = true;
                UpdatePorts.Set();
            }
        }

        /// <summary>
        /// Releases the native port only when it is still open.
        /// </summary>
        ~Usb()
        {
            if (portOpen)
                Cleanup();
        }

        /// <summary>
        /// Call once before creating any Usb instance. It picks the 32- or 64-bit library name by
        /// pointer size, loads it when DllLocation is set, and starts the port finder. A null
        /// DllLocation makes the Length check throw.
        /// </summary>
        public static void Init()
        {
            if (DllLocation.Length > 0)
            {
                if (IntPtr.Size == 8)
                    dllName = "UsbLink64.dll";
                else
                    dllName = "UsbLink.dll";
                pDll = Kernel.LoadLibrary(DllLocation + dllName);
            }
            
            portFinderThread = new Thread(PortFinderThread);
		    portFinderThread.Name = "PortFinderThread - USB";
		    portFinderThread.IsBackground = true;
		    portFinderThread.Priority = ThreadPriority.Lowest;
		    portFinderThread.Start();

            // When the network becomes available, the handler signals an extra port rescan.
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
        }
        #endregion
        /// <summary>
        /// Order matters here. The native port is closed first, then both threads are told to stop.
        /// Only after the response thread is done are the queues cleared, so neither thread touches
        /// a cleared queue.
        /// </summary>
        protected override void Cleanup()
        {
			base.Cleanup();

           
            try
            {
                // Closes through the same path that opened the port: the dynamic delegate, or the
                // DllImport matching the pointer size.
                if (DllLocation.Length > 0)
                {
                    UsbUnInit unInit = (UsbUnInit)Marshal.GetDelegateForFunctionPointer(Kernel.GetProcAddress(pDll, "UsbLink_ClosePort"), typeof(UsbUnInit));
                    if (unInit != null)
                        unInit( (byte)myPortNumber );

                    // Releases the reference the constructor took; Init's own keeps the library
                    // loaded for the other ports and the port finder.
                    Kernel.FreeLibrary(pDll);
                }
                else
                {
                    if (IntPtr.Size == 8)
                        UsbLink_ClosePort64((byte)myPortNumber);
                    else
                        UsbLink_ClosePort32( (byte)myPortNumber );
                }
                                
            }
            catch (Exception ex)
            {
                // Close errors are reported rather than thrown, so the threads below are still
                // stopped.
                DisplayErrorMessage("Error trying to call UsbLink_ClosePort: " + ex);
            }

            // The request thread closes and nulls this event when it exits, so it may already be
            // gone.
            if (waitForRequest != null)
                waitForRequest.Set();

			processRequestThreadRunning = false;
            processResponseThreadRunning = false;
            waitForResponse.Set();
            // Spins in 10 ms steps until waitForResponse has been set to null.
            while (waitForResponse != null)  // wait for response thread to exit before clearing
            { Thread.Sleep(10); }  // it could still be in use otherwise.

			watbusRequestQueue.Clear();
			watbusResponseQueue.Clear();
        }
		
		/// <summary>
		/// Builds a frame of packet.Length + 10 bytes and copies it into a pooled unmanaged buffer.
		/// It sets the retry and reply rules from the frame type and queues the entry for the
		/// request thread. It does nothing when the port is not open. The packet must not be empty,
		/// because its function byte is read.
		/// </summary>
		public override void SendPacket(DeviceType deviceType, int zone, WatbusLinkFrameType frameType, byte[] packet, UInt32 transactionId)
        {
            // Both CRCs start with every bit set and are inverted once all their bytes are fed in.
            UInt16 dataCrc = 0xFFFF;
            UInt16 dataCrcIndex;
            byte headerCrc = 0xFF;
            const int frameOverhead = 10;

            if (!portOpen) return;

            SendPacketInfo spi = sendPool.Get();
            // Layout: 0 preamble, 1 placeholder, 2 send-address byte, 3 destination, 4 PC address,
            // 5-6 payload length high and low, 7 header CRC, 8 onward payload, last two bytes the
            // data CRC.
            byte[] aduFrame = new byte[packet.Length + frameOverhead];

            //preamble
            aduFrame[0] = 0x55;

            //aduFrame[1] is the header CRC so we can't fill that in yet.
            aduFrame[1] = 0xFF;

            //send address
            aduFrame[2] = 5;
            // Byte 2 is 5 only for frames that fall through to the final else. Broadcast, reply,
            // no-reply request and address change all use 6. Broadcast also fixes the destination
            // at 0xFF.
            if (frameType == WatbusLinkFrameType.Broadcast)
            {
                aduFrame[2] = 6;
                aduFrame[3] = 0xFF;
            }
            else if (frameType == WatbusLinkFrameType.RequestNotExpectingReply)
            {
                aduFrame[2] = 6;
                aduFrame[3] = (byte)GetAddress(deviceType, zone);
            }
            else if (frameType == WatbusLinkFrameType.Reply)
            {
                aduFrame[2] = 6;
                aduFrame[3] = (byte)GetAddress(deviceType, zone);
            }
            else if (frameType == WatbusLinkFrameType.ChangeAddressRequest)
            {
                aduFrame[2] = 6;
                aduFrame[3] = (byte)GetAddress(deviceType, zone);
            }
            else
                aduFrame[3] = (byte)GetAddress(deviceType, zone);

            //pc send address
            aduFrame[4] = g_PCAddress;
            //length of payload
            aduFrame[5] = (byte)((packet.Length >> 8) & 0xFF);//Length hi
            // Big-endian length: a 300-byte packet gives 0x01 then 0x2C; a 3-byte packet gives
            // 0x00 then 0x03.
            aduFrame[6] = (byte)(packet.Length & 0xFF);//Length lo

            //Packet
            for (int i = 0; i < packet.Length; i++)
                aduFrame[8 + i] = packet[i];

            // A single pass feeds bytes 2 to 6 into the table-driven 8-bit header CRC and bytes 8
            // onward into the table-driven 16-bit data CRC. The header CRC is finished and written
            // at i == 6, before byte 7 is reached, so the CRC byte is never fed into either sum.
            for (int i = 0; i < (packet.Length + 8); i++ )
            {
                if (i > 7)
                {
                    // Byte-wise table step: the low CRC byte XOR the data byte indexes the table,
                    // and the result is XORed with the CRC shifted right by 8.
                    dataCrcIndex = (UInt16)((dataCrc & 0xFF) ^ aduFrame[i]);
                    dataCrc = (UInt16)((dataCrc >> 8) ^ Crc16Table[dataCrcIndex]);
                }

                //calculate Preabmle CRC BEFORE writing hi/lo crc values
                if ((i > 1) && (i < 7))
                {
                    byte index = (byte)(headerCrc ^ aduFrame[i]);
                    headerCrc = Crc8Table[index];
                }

                //all header bytes are transmited, write CRC
                if (i == 6)
                {
                    // Final inversion. For a 3-byte packet the header CRC covers bytes 2-6 and
                    // lands in byte 7.
                    headerCrc ^= 0xFF;
                    aduFrame[7] = headerCrc;
                }
            }

            dataCrc ^= 0xFFFF;
            //Device CRC
            aduFrame[packet.Length + 8] = (byte)(dataCrc & 0xFF);
            // Data CRC is stored low byte first. For a 3-byte packet it sits in bytes 11 and 12 of
            // a 13-byte frame.
            aduFrame[packet.Length + 9] = (byte)(dataCrc >> 8);
            //done with frame, buffer to send is aduFrame   

            //copy packet to unmanaged frame
            int offset = Marshal.SizeOf(aduFrame[0]) * (packet.Length + frameOverhead);
            // Marshal.SizeOf of a byte is 1, so this copies exactly the frame length. The pooled
            // buffer must hold at least that many bytes.
            Marshal.Copy(aduFrame, 0, spi.aduFrame, offset);
            // The target is kept apart from the frame because the native send takes it as a
            // separate argument. A reply is matched against it in UsbUpCall.
            spi.targetAddress = Convert.ToByte(GetAddress(deviceType, zone));
            spi.aduFrameSize = (UInt16)aduFrame.Length;           

            spi.packetId = transactionId;
            spi.timesSent = 0;
            spi.functionCode = packet[BaseFunction.FUNCTION];

            if (frameType == WatbusLinkFrameType.ChangeAddressRequest)
                spi.addressChange = true;
            else
                spi.addressChange = false;

            // Only requests expecting a reply get three tries. Every other type is sent once.
            if (frameType == WatbusLinkFrameType.RequestExpectingReply)
                spi.maxTries = 3;
            else
                spi.maxTries = 1;

            // Broadcasts also keep the entry in flight after sending, until UsbUpCall ends it with
            // a reply or a timeout.
            if (frameType == WatbusLinkFrameType.RequestExpectingReply || frameType == WatbusLinkFrameType.Broadcast)
                spi.expectingReply = true;
            else
                spi.expectingReply = false;

			//queue the request..
            bool lockTaken = false;
            try
            {
                Monitor.Enter(watbusRequestQueue.SyncRoot, ref lockTaken);
                // When the link is idle and no packets are being counted, this starts a new timing
                // window for the typical request time estimate.
                if (watbusRequestQueue.Count == 0 && packetCounter == 0)
                    lastRequestTime = DateTime.Now;
                watbusRequestQueue.Enqueue(spi);

            }
            finally
            {
                if (lockTaken) Monitor.Exit(watbusRequestQueue.SyncRoot);
            }
			// Wakes the request thread from its 50 ms wait.
			waitForRequest.Set();
        }
        #region Legacy USB stuff
        /// <summary>
        /// Accepts "COM3" or "3" and checks native port 3. "COM" alone checks port 0, and text that
        /// is not a byte number makes Convert.ToByte throw.
        /// </summary>
        internal static bool CanOpenPort(string port)
        {
            byte portByte = 0;
            port = port.Replace("COM", "");
            if (!port.Equals(String.Empty))
                portByte = Convert.ToByte(port);

            return CanOpenPort(portByte);
        }


        /// <summary>
        /// Asks the native library whether the port can be opened; any nonzero native result gives
        /// true. Any failure is rethrown as an ApplicationException.
        /// </summary>
        internal static bool CanOpenPort(byte portNumber)
        {
            Int16 retVal = 0;
            USBCanOpen method;
            lock (lockObjectCanOpenPort)
            {
                try
                {
                    if (DllLocation.Length > 0)
                    {
                        // A zero procedure address means the library is not loaded in this
                        // process, so it is loaded again before the lookup below.
                        if (Kernel.GetProcAddress(pDll, "UsbLink_CanOpen").ToString().Equals("0"))
                            pDll = Kernel.LoadLibrary(DllLocation + dllName);

                        method = (USBCanOpen)Marshal.GetDelegateForFunctionPointer(Kernel.GetProcAddress(pDll, "UsbLink_CanOpen"), typeof(USBCanOpen));
                        if (method != null && method(Convert.ToByte(portNumber)) != 0)
                            retVal = 1;
                    }
                    else
                    {
                        if (IntPtr.Size == 8)
                        {
                            if (UsbLink_CanOpen64(portNumber) != 0)
                                retVal = 1;
                        }
                        else
                        {
                            if (UsbLink_CanOpen32(portNumber) != 0)
                                retVal = 1;
                        }
                    }
                }
                catch
                {
                    throw new ApplicationException("Error trying to call UsbLink.UsbLink_CanOpen(portNumber)");
                }
            }

            if (retVal == 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the native result: true while another description was written into the buffer.
        /// It returns false when there are no more ports, when the dynamic lookup gives no
        /// delegate, or when any call throws.
        /// </summary>
        static bool EnumerateAvailablePorts(StringBuilder portDescBuffer)
        {
            try
            {
                if (DllLocation.Length > 0)
                {
                    if (Kernel.GetProcAddress(pDll, "UsbLink_EnumerateAvailablePorts").ToString().Equals("0"))
                        pDll = Kernel.LoadLibrary(DllLocation + dllName);
                    USBEnumerate enumerateAvailablePorts = (USBEnumerate)Marshal.GetDelegateForFunctionPointer(Kernel.GetProcAddress(pDll, "UsbLink_EnumerateAvailablePorts"), typeof(USBEnumerate));
                    if (enumerateAvailablePorts != null)
                        return enumerateAvailablePorts(portDescBuffer);
                }
                else
                {
                    if (IntPtr.Size == 8)
                        return UsbLink_EnumerateAvailablePorts64(portDescBuffer);
                    return UsbLink_EnumerateAvailablePorts32(portDescBuffer);
                    
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Waits 200 ms before the first scan, then rescans every portScanTime milliseconds or
        /// sooner when UpdatePorts is signalled. It runs as a lowest-priority background thread for
        /// the life of the process.
        /// </summary>
        private static void PortFinderThread()
        {
            Thread.Sleep(200);
            UpdatePortsStatus();
            while (true)
            {
                UpdatePorts.WaitOne( portScanTime );
                UpdatePortsStatus();
            }
        }

        protected static void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable)
                UpdatePorts.Set();
        }

        /// <summary>
        /// Builds a fresh list from the native enumeration, then merges it into availableDevices
        /// under the lock. It raises AvailableLocationsChanged, with a null sender and outside the
        /// lock, only when something was added or removed.
        /// </summary>
        static void UpdatePortsStatus()
        {
            List<WatbusLocation> currentAvailableLocations = new List<WatbusLocation>();
            StringBuilder portDescBuffer = new StringBuilder(512);
            int port = 0;
            // The index counts every entry the library returns, including empty descriptions that
            // are skipped. This keeps each stored index equal to the native port number.
            while (EnumerateAvailablePorts(portDescBuffer))
            {
                string portDescription = portDescBuffer.ToString();
                if (!string.IsNullOrEmpty(portDescription))
                {
                    if (portDescription.Contains("SN:"))
                        portDescription = portDescription.Substring(0, portDescription.IndexOf("SN:"));
                    // The index is zero based internally and one based for display: index 0 shows
                    // as "1: ...". The display text keeps the full description. The stored
                    // description is cut before "SN:", where it holds one.
                    string location = string.Format("{0}: {1}", port + 1, portDescBuffer.ToString());
                    currentAvailableLocations.Add(new WatbusLocation(InterfaceType.Usb, port.ToString(), location, location, portDescription));
                }
                port++;
            }
            bool lockTaken = false;
            bool locationsChanged;
            List<WatbusLocation> removedDevices;
            List<WatbusLocation> addedDevices;
            try
            {
                Monitor.Enter(availableDevices, ref lockTaken);
                locationsChanged = false;
                // Except compares entries by WatbusLocation equality, so an entry whose values
                // changed counts as one removal plus one addition.
                removedDevices = availableDevices.Except(currentAvailableLocations).ToList();
                addedDevices = currentAvailableLocations.Except(availableDevices).ToList();
                if (addedDevices.Count > 0)
                {
                    foreach (WatbusLocation availableLocation in addedDevices)
                        availableDevices.Add(availableLocation);
                    locationsChanged = true;
                }
                if (removedDevices.Count > 0)
                {
                    foreach (WatbusLocation availableLocation in removedDevices)
                        availableDevices.Remove(availableLocation);
                    locationsChanged = true;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(availableDevices);
                }
            }
            if (locationsChanged)
                if (AvailableLocationsChanged != null)
                    AvailableLocationsChanged(null, EventArgs.Empty);
        }

		/// <summary>
		/// Request loop for this port. When the queue is empty it waits up to 50 ms for
		/// SendPacket's signal. It then sends through TokenObtained and polls the port with
		/// ReadFrame only when a frame was sent in that pass. On exit it disposes waitForRequest
		/// and nulls it, which Cleanup checks.
		/// </summary>
		private void ProcessRequestThread()
        {
			processResponseThreadRunning = true;
			// Cleanup and the constructor's failure path clear this flag to end the loop.
			while (processResponseThreadRunning)
			{
				if (watbusRequestQueue.Count == 0)
					waitForRequest.WaitOne(50);
				
				if (TokenObtained())
				{
					try
					{
                        if (DllLocation.Length > 0)
                        {
                            USBReadFrame readFrame = (USBReadFrame)Marshal.GetDelegateForFunctionPointer(Kernel.GetProcAddress(pDll, "UsbLink_ReadFrame"), typeof(USBReadFrame));

                            if (readFrame != null)
                                readFrame( (byte)myPortNumber );
                        }
                        else
                        {
                            if (IntPtr.Size == 8)
                            {
                                UsbLink_ReadFrame64((byte)myPortNumber);
                            }
                            else
                            {
                                UsbLink_ReadFrame32((byte)myPortNumber);
                            }
                        }
					}
					catch
					{
						Console.WriteLine("exception in USB queueHandlerThread");
					}
				}
				
			}
			waitForRequest.Close();
			waitForRequest = null;
			
		}

		/// <summary>
		/// Keeps at most one frame in flight in packetLastSent. With none in flight and sending not
		/// paused, it dequeues the next entry. While an entry is in flight, each call sends it
		/// again and counts the attempt. It returns true when a frame was sent, so the caller knows
		/// to read.
		/// </summary>
		private bool TokenObtained()
		{
			// figure if we could accept a token for data we're sending
			if (packetLastSent == null)
            {
				// if there are any packets waiting to be sent, attempt to send one
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(watbusRequestQueue.SyncRoot, ref lockTaken);
					if (watbusRequestQueue.Count > 0 && !PauseSending)
					{
						packetLastSent = (SendPacketInfo)watbusRequestQueue.Dequeue();
						Interlocked.Increment( ref totalSentItems);
						packetCounter++;
						// Every 101 dequeued packets, the average time per packet is blended into
						// the estimate with weight 1/6. For example, an old estimate of 60 ms and
						// an average of 120 ms give (120 + 5*60)/6 = 70 ms.
						if (packetCounter > 100)
						{
							DateTime thisRequestTime = System.DateTime.Now;
							TimeSpan interval = thisRequestTime.Subtract( lastRequestTime );
							TimeSpan average = new TimeSpan( interval.Ticks/packetCounter );
							TimeSpan newEstimate = new TimeSpan((average.Ticks + typicalRequestTime.Ticks *5)/6);
							typicalRequestTime = newEstimate;
							lastRequestTime = DateTime.Now;
							packetCounter = 0;
						}
					}
					else if (packetCounter > 0)
					{
						// When the queue drains, the pending count is folded in more gently, with
						// weight 1/21. An old estimate of 60 ms and an average of 270 ms give (270
						// + 20*60)/21 = 70 ms.
						TimeSpan t = new TimeSpan( System.DateTime.Now.Subtract( lastRequestTime ).Ticks );
						TimeSpan average = new TimeSpan( t.Ticks/packetCounter );
						TimeSpan newEstimate = new TimeSpan((average.Ticks + typicalRequestTime.Ticks *20)/21);
						typicalRequestTime = newEstimate;
						lastRequestTime = DateTime.Now;
						packetCounter = 0;
					}
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(watbusRequestQueue.SyncRoot);
                }
			}

			if (packetLastSent != null)
			{
				// Set by a delayed-response upcall. The resend then waits 10 ms once, and the flag
				// is cleared so later resends do not wait.
				if (packetLastSent.delayedResponse)
				{
					packetLastSent.delayedResponse = false;
					Thread.Sleep( 10 );
				}
				// An address-change frame pauses dequeuing, and UsbUpCall drops incoming
				// broadcasts while paused.
				if (packetLastSent.addressChange)
					PauseSending = true;
				try
				{
                    if (DllLocation.Length > 0)
                    {
                        USBSendFrame sendFrame = (USBSendFrame)Marshal.GetDelegateForFunctionPointer(Kernel.GetProcAddress(pDll, "UsbLink_SendFrame"), typeof(USBSendFrame));

                        if (sendFrame != null)
                            sendFrame( (byte)myPortNumber, packetLastSent.targetAddress,
                                packetLastSent.aduFrame, packetLastSent.aduFrameSize );
                    }
                    else
                    {
                        if (IntPtr.Size == 8)
                        {
                            UsbLink_SendFrame64((byte)myPortNumber, packetLastSent.targetAddress,
                                packetLastSent.aduFrame, packetLastSent.aduFrameSize);
                        }
                        else
                        {
                            UsbLink_SendFrame32( (byte)myPortNumber, packetLastSent.targetAddress,
                                packetLastSent.aduFrame, packetLastSent.aduFrameSize );
                        }
                    }

				}
				catch
				{
					packetLastSent.timesSent++;
					throw new ApplicationException("Error trying to call UsbLink_SendFrame");
				}
				// Frames that expect no reply are returned to the pool right after sending. Others
				// stay in flight, with timesSent counting the attempts UsbUpCall checks against
				// maxTries.
				if (packetLastSent != null && !packetLastSent.expectingReply)
				{
					FreeSendPacketInfo( packetLastSent );
					packetLastSent = null;
				}
				else if (packetLastSent != null)
				{
					packetLastSent.timesSent++;
				}
				return true;
			}
			return false;
		}

        /// <summary>
        /// Native callback for one frame or failure. It classifies the frame by its first byte and
        /// matches replies and timeouts to the in-flight frame, releasing it. What remains goes to
        /// the response queue and wakes the response thread.
        /// </summary>
        private void UsbUpCall( IntPtr adu, byte source, ushort size, int frameStatus )
        {
            // While retries remain, a failed status is ignored and the request thread sends again.
            if (frameStatus != 0 && packetLastSent != null)
                if (packetLastSent.timesSent < packetLastSent.maxTries)
                    return;

			// Every early return below hands this entry back to the pool.
			ReceivePacketInfo rpi = receivePool.Get();
			if (size >= 1 && frameStatus == 0)
            {
                try
                {
					Marshal.Copy( adu, rpi.packet, 0, size );
                }
				catch (ArgumentOutOfRangeException ex)
                {
                    throw new ApplicationException("Error attempting to UsbUpCall in USB WatbusConnection", ex);
                }
				// Code 1 is a request, 2 a reply, 3 a broadcast, 5 a timeout and 6 a delayed
				// response. Code 4 and any other value are dropped.
				switch (rpi.packet[0])
				{
					case 1:
						rpi.frameType = WatbusLinkFrameType.RequestExpectingReply;
						break;
					case 2:
						rpi.frameType = WatbusLinkFrameType.Reply;
						break;
					case 3:
						rpi.frameType = WatbusLinkFrameType.Broadcast;
						break;
					case 4:
						FreeReceivePacketInfo(rpi);
						return;
					case 5:
						rpi.frameType = WatbusLinkFrameType.ReplyTimeout;
						break;
					case 6:
						rpi.frameType = WatbusLinkFrameType.DelayedResponse;
						break;
					default:
						FreeReceivePacketInfo(rpi);
						return;
				}
            }
			else
			{
				// A failure, or an empty frame, becomes a timeout that carries a copy of the frame
				// last sent. With nothing in flight it is dropped.
				rpi.frameType = WatbusLinkFrameType.ReplyTimeout;
                if (packetLastSent == null)
                {
                    FreeReceivePacketInfo(rpi);
                    return;
                }

				size = packetLastSent.aduFrameSize;

                try
                {
					Marshal.Copy( packetLastSent.aduFrame, rpi.packet, 0, size );	
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    throw new ApplicationException("Error attempting to UpCall in Serial WatbusConnection", ex);
                }
			}
			rpi.sourceAddress = source;
			rpi.packetLength = size;
			if (rpi.frameType == WatbusLinkFrameType.Reply)
			{
				if (packetLastSent != null)
				{
					// Only a reply from the address the in-flight frame targeted completes it and
					// takes its packetId. A reply from any other source is dropped.
					if (packetLastSent.targetAddress == source)
					{
						rpi.packetId = packetLastSent.packetId;
						FreeSendPacketInfo(packetLastSent);
						packetLastSent = null;
					}
					else //a reply that we're not expecting...
					{
						FreeReceivePacketInfo(rpi);
						return;
					}
				}
			}
			else if (rpi.frameType == WatbusLinkFrameType.ReplyTimeout)
			{
                if (packetLastSent != null)
                {
                    // A timeout completes the in-flight frame only after all its tries are used.
                    if (packetLastSent.timesSent >= packetLastSent.maxTries)
                    {
                        rpi.packetId = packetLastSent.packetId;
                        FreeSendPacketInfo(packetLastSent);
                        packetLastSent = null;
                    }
                    else // shouldn't happen
                    {
                        FreeReceivePacketInfo(rpi);
                        return;
                    }
                }
			}
			else if (rpi.frameType == WatbusLinkFrameType.DelayedResponse)
			{
				// A delayed response restarts the try count and sets the wait flag TokenObtained
				// uses. It is not passed on.
				if (packetLastSent != null)
				{
					packetLastSent.delayedResponse = true;
					packetLastSent.timesSent = 0;
					FreeReceivePacketInfo(rpi);
					return;
				}
			}
			else
			{
				if (PauseSending && rpi.frameType == WatbusLinkFrameType.Broadcast)
				{
					FreeReceivePacketInfo(rpi);
					return;
				}
                // A packetId of 0 marks a request or broadcast the device sent on its own, not
                // linked to any sent packet.
                rpi.packetId = 0;
			}

            bool lockTaken = false;
            try
            {
                Monitor.Enter(watbusResponseQueue.SyncRoot, ref lockTaken);
                watbusResponseQueue.Enqueue(rpi);
                // Only replies count as received; every other type queued here, including
                // timeouts, requests and broadcasts, counts as failed.
                if (rpi.frameType == WatbusLinkFrameType.Reply)
                    Interlocked.Increment(ref totalReceivedItems);
                else
                    Interlocked.Increment(ref totalFailedReceivedItems);
                waitForResponse.Set();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(watbusResponseQueue.SyncRoot);
            }
        }

		/// <summary>
		/// Passes the native added or removed flag on as a bool: 0 means removed, anything else
		/// added. A port rescan is signalled only when a handler is attached.
		/// </summary>
		private void UsbDeviceChanged( byte deviceAdded )
		{
			if (deviceChangedHandler != null)
            {
                if (deviceAdded == 0)
                    deviceChangedHandler(false);
                else
                    deviceChangedHandler(true);
                UpdatePorts.Set();
            }
		}


		/// <summary>
		/// Fixed label for the interface kind; BusLocation gives the port.
		/// </summary>
		public override string ToString()
		{
			return "USB";
		}
    }

}
