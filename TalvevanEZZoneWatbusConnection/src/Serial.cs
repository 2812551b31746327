/*
 * Drives a serial bus link through a native library, which is either loaded from DllLocation or
 * bound by DllImport according to process bitness. SendPacket builds SendPacketInfo entries and
 * queues them. The native library calls TokenObtained when this node may transmit; it sends one
 * frame and keeps it in packetLastSent until UpCall sees a matching reply or the retries run out.
 * UpCall turns each received frame into a ReceivePacketInfo on watbusResponseQueue and signals the
 * response thread. A static finder thread started by Init rescans the COM ports and raises
 * AvailableLocationsChanged when the set of openable ports changes.
 */
namespace Talvevan.EZZone.Watbus.Connection
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;
    using System.Runtime.InteropServices;
    using System.Linq;
    using System.IO.Ports;
    using System.Threading;


    public class Serial : WatbusLinkBase
    {
        #region Fields
        /// <summary>
        /// Openable ports found by the last scan; both UpdatePortsStatus and AvailableLocations
        /// lock the list itself.
        /// </summary>
        private static List<WatbusLocation> availableDevices = new List<WatbusLocation>();
        private static Thread portFinderThread = null;
        /// <summary>
        /// Auto-reset signal that wakes the finder thread before its portScanTime wait runs out; it
        /// is set after a port opens, in Cleanup, and when the network becomes available.
        /// </summary>
        private static AutoResetEvent UpdatePorts = new AutoResetEvent(false);
        /// <summary>
        /// Serializes native CanOpen calls and any reload of pDll between the finder thread and
        /// other callers.
        /// </summary>
        private static object lockObjectCanOpenPort = new object();
        private static string dllLocation;
        /// <summary>
        /// Library file name chosen by Init from the process bitness; it is only set when
        /// DllLocation is non-empty.
        /// </summary>
        private static string dllName;
        /// <summary>
        /// Handle from LoadLibrary; set by Init, by each instance, which takes its own reference
        /// and releases it in Cleanup, or again by CanOpenPort when the CanOpen export is not
        /// found.
        /// </summary>
        private static IntPtr pDll;

        /// <summary>
        /// Port number parsed from the constructor argument; BusLocation rebuilds the name from it,
        /// so "02" gives "COM2".
        /// </summary>
        private int myPortNumber;
        /// <summary>
        /// Set by UpCall when a reply arrives after more than three sends; the next TokenObtained
        /// call clears it and declines that token once.
        /// </summary>
        private bool delaySendingNextPacket = false;

        private WatbusInit watbusInit;
        private WatbusUnInit watbusUnInit;
        private WatbusSendFrame watbusSendFrame;
        private UpCallDel upCallDel;
        private TokenObtainedDel tokenObtainedDel;
        #endregion

        #region Constructors and Destructor
        static Serial()
        {
            // Default interval, in milliseconds, between the rescans PortFinderThread makes.
            portScanTime = 5000;
        }

        /// <summary>
        /// Opens the connection on the given serial port
        /// </summary>
        /// <param name="ComPort">The number of the com port associated with the connection;
        /// example "2"</param>
        /// <exception cref="System.ApplicationException">This exception is thrown if the 
        /// DLL cannot be initialized</exception>
        public Serial(string ComPort) : base (ComPort)
        {
            // Int32.Parse throws FormatException for a name such as "COM2"; only the bare number
            // is accepted.
            myPortNumber = Int32.Parse(ComPort);
            this.delaySendingNextPacket = false;
            this.PauseSending = false;

            // The callback delegates are held in fields so they stay reachable while the native
            // library keeps pointers to them; a collected delegate would leave the library calling
            // into freed thunks.
            this.upCallDel = new UpCallDel(UpCall);
            this.tokenObtainedDel = new TokenObtainedDel(TokenObtained);

            //              WatbusLinkBase fields
            this.watbusRequestQueue = new Queue();
            this.watbusResponseQueue = new Queue();

            // The response thread starts before the native link opens; both failure paths below
            // clear processResponseThreadRunning and set waitForResponse so the thread can leave
            // its wait.
            processResponseThread = new Thread(new ThreadStart(this.ProcessResponseThread));
            processResponseThread.Name = "processResponseThread - Serial";
            processResponseThread.IsBackground = true;
            processResponseThread.Start();

            //              local fields
            Int32 Results = new Int32();

            //              initialize connection
            try
            {
                // A non-empty DllLocation means Init has already loaded the library by path into
                // pDll; this instance takes its own reference, which Cleanup releases. An empty
                // one uses the DllImport classes. DllLocation must be set before this line, or
                // Length throws on null.
                if (DllLocation.Length > 0)
                {
                    pDll = Kernel.LoadLibrary(DllLocation + Serial.dllName);
                    //              use LoadLibrary to load the DLL file from the specified location
                    WatbusInit watbusInit = (WatbusInit)Marshal.GetDelegateForFunctionPointer(Kernel.GetProcAddress(pDll, "WatbusLink_Init"), typeof(WatbusInit));
                    if (watbusInit != null)
                    {
                        // This PC's address is passed as the node address; it falls in the PC
                        // range of GetDeviceType.
                        Results = watbusInit((Byte)myPortNumber, g_PCAddress, this.tokenObtainedDel, this.upCallDel);
                    }
                    else
                    {
                        Results = 1;
                    }
                }
                else
                {
                    //              otherwise use DllImport to load the DLL from whatever directory location the system default is
                    //              check the platform we are running on -- 4 bytes for 32 bit app; 8 bytes for a 64bit app

                    if (IntPtr.Size == 8)
                    {
                        // The bitness test selects the DllImport class whose library matches the
                        // process; every native call here repeats the same test.
                        Results = WatbusLink64.WatbusLink_Init((Byte)myPortNumber, g_PCAddress, tokenObtainedDel, upCallDel);
                    }
                    else
                    {
                        Results = WatbusLink32.WatbusLink_Init((Byte)myPortNumber, g_PCAddress, tokenObtainedDel, upCallDel);
                    }
                }
            }
            //              could not find the dll file or call the function in the dll successfully
            catch (Exception e)
            {
                // Native load or call failures surface as ApplicationException, whereas a nonzero
                // init result only leaves the port closed.
                Results = -1;
                portOpen = false;
                // The response thread started above has no port to serve.
                processResponseThreadRunning = false;
                waitForResponse.Set();
                throw new System.ApplicationException("Error trying to call WatbusLink.WatbusLink_Init", e);
            }

            //              check for errors
            if (Results != 0)
            {
                //              if there was an error starting the port then set our reference and return
                portOpen = false;
                // A nonzero init result returns normally with portOpen false, so callers must
                // check the port state rather than expect an exception.
                processResponseThreadRunning = false;
                waitForResponse.Set();
                return;
            }

            portOpen = true;
            // Wakes the finder thread so the port list is rescanned right after this port opens.
            UpdatePorts.Set();
        }


        /// <summary>
        /// destructor
        /// </summary>
        ~Serial()
        {
            // Only a port whose native init succeeded is torn down.
            if (portOpen)
            { 
                Cleanup(); 
            }
        }
        #endregion


        /// <summary>
        /// Must run after DllLocation is set and before ports are opened or checked. It picks the
        /// library file name by bitness, takes the static library handle when DllLocation is
        /// non-empty, starts the finder thread at lowest priority as a background thread, and
        /// subscribes to network availability changes. A null DllLocation makes the Length check
        /// throw NullReferenceException.
        /// </summary>
        public static void Init()
        {
            if (DllLocation.Length > 0)
            {
                if (IntPtr.Size == 8)
                {
                    Serial.dllName = "SerialLink64.dll";
                }
                else
                {
                    Serial.dllName = "SerialLink.dll";
                }
                Serial.pDll = Kernel.LoadLibrary(DllLocation + Serial.dllName);
            }

            Serial.portFinderThread = new Thread(new ThreadStart(Serial.PortFinderThread));
            portFinderThread.Name = "PortFinderThread - Serial";
            portFinderThread.IsBackground = true;
            Serial.portFinderThread.Priority = ThreadPriority.Lowest;
            Serial.portFinderThread.Start();

            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
        }


        /// <summary>
        /// Steps run in this order: the response thread is told to stop and is waited for, the
        /// finder is woken, the native link is uninitialized, and then both queues are emptied.
        /// </summary>
        protected override void Cleanup()
        {
            //              call the parent first to handle the things that all derived classes will need
            base.Cleanup();

            processResponseThreadRunning = false;
            if (waitForResponse != null)
            {
                waitForResponse.Set();
            }
            // Polls every 10 ms until waitForResponse is null; the loop can end only when another
            // thread clears that field.
            while (waitForResponse != null)
            {
                Thread.Sleep(10);
            }

            // Triggers a rescan so the port list reflects that this link is closing.
            Serial.UpdatePorts.Set();

            //              call the method in the WatbusLink.dll file to do the unique cleanup for this derived class
            try
            {
                if (DllLocation.Length > 0)
                {
                    WatbusUnInit watbusUnInit = (WatbusUnInit)Marshal.GetDelegateForFunctionPointer(Kernel.GetProcAddress(pDll, "WatbusLink_UnInit"), typeof(WatbusUnInit));
                    if (watbusUnInit != null)
                    {
                        watbusUnInit();
                    }
                    // Releases the reference the constructor took; Init's own keeps the library
                    // loaded for the other instances and CanOpenPort.
                    Kernel.FreeLibrary(pDll);
                }
                else
                {
                    if (IntPtr.Size == 8)
                    {
                        WatbusLink64.WatbusLink_UnInit();
                    }
                    else
                    {
                        WatbusLink32.WatbusLink_UnInit();
                    }
                }
            }
            catch (Exception e)
            {
                // UnInit failures are reported and not thrown, so the queues below are still
                // cleared.
                Serial.DisplayErrorMessage("Error trying to call WatbusLink_UnInit: " + e.ToString());
            }

            //              make sure that each queue of packets to send is empty so nothing gets sent before we close the connection
            watbusRequestQueue.Clear();
            watbusResponseQueue.Clear();
        }



        /// <summary>
        /// Builds a SendPacketInfo from the frame and enqueues it for TokenObtained, returning
        /// before anything is sent. It returns silently when the port is closed. The packet must be
        /// non-empty, because packet[0] is read to size the copy.
        /// </summary>
        public override void SendPacket(DeviceType deviceType, int zone, WatbusLinkFrameType frameType, byte[] packet, UInt32 transactionId)
        {
            //              before we do a bunch of work, make sure the connection is opened
            if (!portOpen) 
            {
                return;
            }

            SendPacketInfo sendPacket = new SendPacketInfo();
            // Marshal.SizeOf of a byte is 1, so Size equals packet.Length; a 10-byte packet copies
            // 10 bytes.
            Int32 Size = Marshal.SizeOf(packet[0]) * packet.Length;
            // The constructor's 512-byte buffer is freed in TokenObtained, UpCall or
            // FreeSendPacketInfo once the frame is finished.
            Marshal.Copy(packet, 0, sendPacket.aduFrame, Size);

            if (frameType == WatbusLinkFrameType.Broadcast) 
            {
                // Broadcast frames go to target 255 without an address lookup.
                sendPacket.targetAddress = 255;
            }
            else
            {
                // Convert.ToByte throws OverflowException for an address outside 0 to 255; a PC
                // with zone 0, whose address is -1, is one such case.
                sendPacket.targetAddress = Convert.ToByte(this.GetAddress(deviceType, zone));
            }

            sendPacket.aduFrameSize = (UInt16)packet.Length;
            sendPacket.packetId = transactionId;
            sendPacket.timesSent = 0;
            // BaseFunction.FUNCTION indexes the function-code byte within the frame.
            sendPacket.functionCode = packet[BaseFunction.FUNCTION];

            // Once an address-change frame is sent, TokenObtained sets PauseSending, and UpCall
            // then drops incoming broadcasts.
            if (frameType == WatbusLinkFrameType.ChangeAddressRequest)
            {
                sendPacket.addressChange = true;
            }
            else
            {
                sendPacket.addressChange = false;
            }

            if (frameType == WatbusLinkFrameType.RequestExpectingReply) 
            {
                // Only RequestExpectingReply allows three sends; ChangeAddressRequest also expects
                // a reply but gets a single attempt.
                sendPacket.maxTries = 3;
            }
            else
            {
                sendPacket.maxTries = 1;
            }

            if (frameType == WatbusLinkFrameType.RequestExpectingReply || frameType == WatbusLinkFrameType.ChangeAddressRequest)
            {
                sendPacket.expectingReply = true;
            }
            else
            {
                sendPacket.expectingReply = false;
            }


            lock (this.watbusRequestQueue.SyncRoot)
            {
                // An idle link, with nothing queued and no packets counted, restarts the timing
                // window TokenObtained uses to update typicalRequestTime.
                if (watbusRequestQueue.Count == 0 && packetCounter == 0)
                {
                    lastRequestTime = DateTime.Now;
                }

                this.watbusRequestQueue.Enqueue(sendPacket);
            }
            // The signal is sent after the lock is released.
            this.waitForRequest.Set();
        }


        internal override void FreeSendPacketInfo(SendPacketInfo sendPacketInfo)
        {
            // Dispose releases the unmanaged frame buffer that SendPacket copied into.
            sendPacketInfo.Dispose();
        }



        /// <summary>
        /// Maps a device type and zone to a bus address in fixed bands: PC zone 1 is 0, RUI zone 1
        /// is 4, comms card zone 1 is 12 and controller zone 1 is 16. Unlisted device types take
        /// the controller case. GetDeviceType and GetZone invert the mapping, so RUI zone 3 gives
        /// address 6, which maps back to RUI and zone 3.
        /// </summary>
        protected override int GetAddress(DeviceType deviceType, int zone)
        {
            int addr = 0;

            switch (deviceType)
            { 
                case DeviceType.PC:
                    addr = zone - 1;
                    break;
                case DeviceType.Controller:
                default:
                    addr = zone + 15;
                    break;
                case DeviceType.RUI:
                    addr = zone + 3;
                    break;
                case DeviceType.CommsCard:
                    addr = zone + 11;
                    break;
            }
            return addr;
        }

        /// <summary>
        /// Classifies an address by the same bands: 0 to 3 is PC, 4 to 11 RUI, 12 to 15 comms card
        /// and 16 upward controller. Negative addresses also count as PC.
        /// </summary>
        protected override DeviceType GetDeviceType(Int32 address)
        {
            DeviceType deviceType;

            if (address <= 3)
            {
                deviceType = DeviceType.PC;
            }
            else if (address <= 11)
            {
                deviceType = DeviceType.RUI;
            }
            else if (address <= 15)
            {
                deviceType = DeviceType.CommsCard;
            }
            else
            {
                deviceType = DeviceType.Controller;
            }

            return deviceType;
        }
        /// <summary>
        /// Removes each band's offset; address 20 gives controller zone 5 and address 13 gives
        /// comms card zone 2.
        /// </summary>
        protected override int GetZone(Int32 address)
        {
            int zone;
            if (address <= 3)
            {
                //  PC: address 0 maps back to zone 1, as GetAddress maps it.
                zone = address + 1;
            }
            else if (address <= 11)
            {
                //  RUI
                zone = address - 3;
            }
            else if (address <= 15)
            {
                // CommsCard
                zone = address - 11;
            }
            else
            {
                // Controller band: address 16 maps back to zone 1.
                zone = address - 15;
            }

            return zone;
        }

        /// <summary>
        /// Asks the native library whether a port can be opened, accepting either "COM5" or "5". A
        /// name without a number returns false, a native result of 1 returns true, and any other
        /// result returns false. Native failures, including a port number above 255 rejected by
        /// Convert.ToByte, are rethrown as ApplicationException.
        /// </summary>
        internal static bool CanOpenPort(string port)
        {
            Int16 results = 0;
            int portNumber = 0;

            string portName = port.Replace("COM", "");

            if (!Int32.TryParse(portName, out portNumber))
            {
                return false;
            }

            WatbusCanOpen watbusCanOpen;
            // Only one native check or library reload runs at a time across threads.
            lock (Serial.lockObjectCanOpenPort)
            {
                try
                {
                    if (DllLocation.Length > 0)
                    {
                        // GetProcAddress returns a zero pointer for a missing export, and that
                        // pointer's ToString is "0".
                        if (Kernel.GetProcAddress(pDll, "WatbusLink_CanOpen").ToString().Equals("0"))
                        {
                            pDll = Kernel.LoadLibrary(DllLocation + Serial.dllName);
                        }
                        watbusCanOpen = (WatbusCanOpen)Marshal.GetDelegateForFunctionPointer(Kernel.GetProcAddress(pDll, "WatbusLink_CanOpen"), typeof(WatbusCanOpen));
                        if (watbusCanOpen != null)
                        {
                            results = watbusCanOpen(Convert.ToByte(portName));
                        }
                        else
                        {
                            results = 0;
                        }
                    }
                    else
                    {
                        if (IntPtr.Size == 8)
                        {
                            results = WatbusLink64.WatbusLink_CanOpen(Convert.ToByte(portName));
                        }
                        else
                        {
                            results = WatbusLink32.WatbusLink_CanOpen(Convert.ToByte(portName));
                        }
                    }
                }
                catch (Exception e)
                {
                    results = 0;
                    // A native failure is rethrown; the finder thread counts the port as not
                    // openable.
                    throw new System.ApplicationException("Error trying to call WatbusLink_CanOpen(portNumber)", e);
                }
            }

            return results == 1;
        }


        /// <summary>
        /// Loops for the life of the process on a background thread. It scans once after 200 ms,
        /// then again whenever UpdatePorts is set or portScanTime milliseconds pass, 5000 by
        /// default. WaitOne's result is ignored, so a signal and a timeout lead to the same rescan.
        /// </summary>
        private static void PortFinderThread()
        {
            Thread.Sleep(200);
            UpdatePortsStatus();

            while (true)
            {
                UpdatePorts.WaitOne(Serial.portScanTime);
                UpdatePortsStatus();
            }
        }


        /// <summary>
        /// Only a change to available triggers a rescan; losing the network does nothing.
        /// </summary>
        protected static void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable)
            {
                UpdatePorts.Set();
            }
        }


        /// <summary>
        /// Loops through each known port on this machine using 'SerialPort.GetPortNames', 
        /// then checks to see if a specific port can be opened; comparing the updated list to the 
        /// stored one we iterate actions for any changes (new device added, existing device removed)
        /// </summary>
        private static void UpdatePortsStatus()
        {
            List<WatbusLocation> list = new List<WatbusLocation>();
            string[] comPorts = SerialPort.GetPortNames();
            // Sorting is by string, so COM10 comes before COM2; the order only affects the order
            // of insertion into availableDevices.
            Array.Sort(comPorts);

            foreach (string port in comPorts)
            {
                int portNumber = 0;
                string portName = port.Replace("COM", "");

                if (!Int32.TryParse(portName, out portNumber))
                {
                    continue;
                }


                // Ports this process already has open probably fail this check, so they drop out
                // of the list, as do ports the native check fails on or whose number does not fit
                // in a byte.
                bool canOpen = false;
                try
                {
                    canOpen = CanOpenPort(portName);
                }
                catch (ApplicationException)
                {
                }
                if (canOpen)
                {
                    // Builds a serial location from the bare number and the COM name.
                    WatbusLocation device = new WatbusLocation(InterfaceType.Serial, portName, "COM" + portName, "COM" + portName, "");
                    list.Add(device);
                }
            }


            bool raiseEvent = false;
            lock (availableDevices)
            {
                // Except compares with WatbusLocation equality, so a scan that finds the same
                // ports changes nothing and raises no event.
                var removed = availableDevices.Except(list).ToList();
                var added = list.Except(availableDevices).ToList();

                if (added.Count > 0)
                {
                    foreach (WatbusLocation device in added)
                    {
                        availableDevices.Add(device);
                    }

                    raiseEvent = true;
                }

                if (removed.Count > 0)
                {
                    foreach (WatbusLocation device in removed)
                    {
                        availableDevices.Remove(device);
                    }

                    raiseEvent = true;
                }
            }

            // The event fires after the lock is released, with a null sender.
            if (raiseEvent)
            {
                if (AvailableLocationsChanged != null)
                {
                    AvailableLocationsChanged(null, EventArgs.Empty);
                }
            }
        }



        /// <summary>
        /// This callback is called by the WatbusLink.dll each time there
        /// is a packet in the TX buffer and token has been obtained to transmit it. 
        /// </summary>
        /// <returns>Transmitted flag</returns>
        private Byte TokenObtained()
        {
            // Returns 1 when a frame was handed to the native send and 0 to decline the token. A
            // new frame is dequeued only while packetLastSent is empty; otherwise the tracked
            // frame is sent again, and that is how retries happen.
            TimeSpan requestTime;
            TimeSpan averageRequestTime;

            if (packetLastSent == null)
            {
                // One token is declined before the next frame goes out, giving a slow target a
                // pause.
                if (this.delaySendingNextPacket)
                {
                    this.delaySendingNextPacket = false;
                    return 0;
                }

                lock (this.watbusRequestQueue.SyncRoot)
                {
                    // PauseSending holds back new frames but not a tracked frame, which is still
                    // resent below.
                    if (watbusRequestQueue.Count > 0 && !PauseSending) 
                    {
                        //              is there a packet waiting to be sent
                        packetLastSent = (SendPacketInfo)watbusRequestQueue.Dequeue();
                        Interlocked.Increment(ref totalSentItems);
                        packetCounter++;

                        // Every 11 dequeues, typicalRequestTime moves one eleventh of the way
                        // toward the mean time per packet: 110 ms over 11 packets gives 10 ms, and
                        // a typical 21 ms becomes (10 + 210) / 11 = 20 ms.
                        if (packetCounter > 10)
                        {
                            DateTime now = DateTime.Now;
                            TimeSpan nowMinusLastRequestTime = now.Subtract(lastRequestTime);
                            requestTime = new TimeSpan(nowMinusLastRequestTime.Ticks);
                            averageRequestTime = new TimeSpan(((requestTime.Ticks / packetCounter) + (typicalRequestTime.Ticks * 10)) / 11);
                            typicalRequestTime = averageRequestTime;
                            lastRequestTime = DateTime.Now;
                            packetCounter = 0;
                        }
                    }
                    else if (packetCounter > 0)
                    {
                        // When the queue runs dry, the partial window is folded in with weight
                        // 1/21: 50 ms over 5 packets gives 10 ms, and a typical 31 ms becomes (10
                        // + 620) / 21 = 30 ms.
                        TimeSpan nowMinusLastRequestTime = new TimeSpan(DateTime.Now.Subtract(lastRequestTime).Ticks);
                        TimeSpan averageWaitTime = new TimeSpan(((nowMinusLastRequestTime.Ticks / packetCounter) + (typicalRequestTime.Ticks * 20)) / 21);
                        typicalRequestTime = averageWaitTime;
                        lastRequestTime = DateTime.Now;
                        packetCounter = 0;
                    }
                }
            }

            if (packetLastSent != null)
            {
                bool sendFailure = false;
                // After the target sent a DelayedResponse, the resend waits 10 ms first.
                if (packetLastSent.delayedResponse)
                {
                    packetLastSent.delayedResponse = false;
                    Thread.Sleep(10);
                }

                if (packetLastSent.addressChange)
                {
                    // From here no new frames are dequeued until other code clears PauseSending.
                    this.PauseSending = true;
                }

                try
                {
                    if (DllLocation.Length > 0)
                    {
                        WatbusSendFrame watbusSendFrame = (WatbusSendFrame)Marshal.GetDelegateForFunctionPointer(Kernel.GetProcAddress(pDll, "WatbusLink_SendFrame"), typeof(WatbusSendFrame));
                        if (watbusSendFrame != null)
                        {
                            watbusSendFrame(packetLastSent.targetAddress, packetLastSent.aduFrame, packetLastSent.aduFrameSize, Convert.ToByte(packetLastSent.expectingReply));
                        }
                        else
                        {
                            sendFailure = true;
                        }
                    }
                    else
                    {
                        if (IntPtr.Size == 8)
                        {
                            WatbusLink64.WatbusLink_SendFrame(packetLastSent.targetAddress, packetLastSent.aduFrame, packetLastSent.aduFrameSize, Convert.ToByte(packetLastSent.expectingReply));
                        }
                        else
                        {
                            WatbusLink32.WatbusLink_SendFrame(packetLastSent.targetAddress, packetLastSent.aduFrame, packetLastSent.aduFrameSize, Convert.ToByte(packetLastSent.expectingReply));
                        }
                    }
                }
                catch (Exception e)
                {
                    // A send that throws still counts as an attempt against maxTries before it is
                    // rethrown wrapped.
                    packetLastSent.timesSent++;
                    sendFailure = true;
                    throw new System.ApplicationException("Error trying to call WatbusLink_SendFrame", e);
                }

                // A missing send delegate declines the token while the frame stays tracked, so the
                // next token tries it again.
                if (sendFailure) { return 0; }

                if (packetLastSent != null && !packetLastSent.expectingReply)
                {
                    //              stop tracking if no reply is expected
                    packetLastSent.Dispose();
                    // Clearing packetLastSent lets the next token dequeue the following frame.
                    packetLastSent = null;
                }
                else if (packetLastSent != null)
                {
                    // Frames that expect a reply stay tracked; UpCall releases them on a matching
                    // reply or a final timeout.
                    packetLastSent.timesSent++;
                }

                return 1;
            }

            return 0;
        }


        /// <summary>
        /// This callback is called by the WatbusLink.dll when a packet is received from the bus.
        /// </summary>
        /// <param name="adu">The received data.</param>
        /// <param name="source">The source ID.</param>
        /// <param name="size">The size.</param>
        /// <param name="frameStatus">Validity status of the received packet.</param>
        private void UpCall(IntPtr adu, Byte source, UInt16 size, Int32 frameStatus)
        {
            //          check to see if the last known action created an error we should wait to see how many more tries before erroring out
            if (frameStatus != 0 && packetLastSent != null && packetLastSent.timesSent < packetLastSent.maxTries)
            {
                // The tracked frame stays in packetLastSent, and TokenObtained resends it at the
                // next token.
                return;
            }

            // Paths that drop the frame hand this object back through FreeReceivePacketInfo.
            ReceivePacketInfo packetReceived = receivePool.Get();

            if (size >= 1 && frameStatus == 0)
            {
                try
                {
                    // The size comes from the native library; a size beyond the 512-byte buffer
                    // makes Marshal.Copy throw ArgumentOutOfRangeException, which is rethrown
                    // wrapped.
                    Marshal.Copy(adu, packetReceived.packet, 0, size);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    throw new System.ApplicationException("Error attempting to UpCall in Serial WatbusConnection",e);
                }

                // Any first byte other than 1, 2, 3, 5 or 6 drops the frame.
                switch (packetReceived.packet[0])
                {
                    case 1:
                        packetReceived.frameType = WatbusLinkFrameType.RequestExpectingReply;
                        break;
                    case 2:
                        packetReceived.frameType = WatbusLinkFrameType.Reply;
                        break;
                    case 3:
                        packetReceived.frameType = WatbusLinkFrameType.Broadcast;
                        break;
                    case 5:
                        packetReceived.frameType = WatbusLinkFrameType.ReplyTimeout;
                        break;
                    case 6:
                        packetReceived.frameType = WatbusLinkFrameType.DelayedResponse;
                        break;
                    default:
                        //              oops; shouldn't happen so just return
                        this.FreeReceivePacketInfo(packetReceived);
                        return;
                }
            }
            else
            {
                // A failed or empty frame with no sends left becomes a timeout, and the queued
                // entry holds a copy of the tracked request's bytes.
                packetReceived.frameType = WatbusLinkFrameType.ReplyTimeout;
                if (packetLastSent != null)
                {
                    // With no tracked frame, size stays as received and the buffer keeps whatever
                    // it already held.
                    size = packetLastSent.aduFrameSize;
                    try
                    {
                        Marshal.Copy(packetLastSent.aduFrame, packetReceived.packet, 0, size);
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        throw new System.ApplicationException("Error attempting to UsbUpCall in USB WatbusConnection", e);
                    }
                }
            }

            packetReceived.sourceAddress = source;
            packetReceived.packetLength = size;

            if (packetReceived.frameType == WatbusLinkFrameType.Reply)
            {
                if (packetLastSent != null)
                {
                    // A reply that arrives after more than three sends makes the next token be
                    // declined once.
                    if (this.packetLastSent.timesSent > 3)
                    {
                        this.delaySendingNextPacket = true;
                    }
                    // A reply is matched to the tracked frame only by source address; copying
                    // packetId carries over the transactionId that SendPacket stored.
                    if (packetLastSent.targetAddress == source)
                    {
                        packetReceived.packetId = packetLastSent.packetId;
                        packetLastSent.Dispose();
                        packetLastSent = null;
                    }
                    else
                    {
                        //              error; responses are sending messages back out of sequence so wait for the next packet
                        this.FreeReceivePacketInfo(packetReceived);
                        return;
                    }
                }
                else
                {
                    // A reply with nothing outstanding is dropped, and any pending delay is
                    // cancelled.
                    this.delaySendingNextPacket = false;
                    this.FreeReceivePacketInfo(packetReceived);
                    return;
                }
            }
            else if (packetReceived.frameType == WatbusLinkFrameType.ReplyTimeout)
            {
                if (packetLastSent != null)
                {
                    // A timeout is reported only once the tracked frame has used all its sends, so
                    // for a three-try request the third timeout ends it; earlier timeouts are
                    // dropped and the frame is sent again.
                    if (packetLastSent.timesSent >= packetLastSent.maxTries)
                    {
                        packetReceived.packetId = packetLastSent.packetId;
                        packetLastSent.Dispose();
                        packetLastSent = null;
                    }
                    else
                    {
                        //              error; responses are sending messages back out of sequence so wait for the next packet
                        this.FreeReceivePacketInfo(packetReceived);
                        return;
                    }
                }
            }
            else if (packetReceived.frameType == WatbusLinkFrameType.DelayedResponse)
            {
                if (packetLastSent != null)
                {
                    // The retry count restarts and the next send waits 10 ms, while the frame
                    // stays tracked.
                    this.packetLastSent.delayedResponse = true;
                    this.packetLastSent.timesSent = 0;
                    this.FreeReceivePacketInfo(packetReceived);
                    return;
                }
            }
            else
            {
                //              a 'request' coming in so process it
                if (this.PauseSending && packetReceived.frameType == WatbusLinkFrameType.Broadcast)
                {
                    // While PauseSending is set, incoming broadcasts are dropped; requests still
                    // pass through.
                    this.FreeReceivePacketInfo(packetReceived);
                    return;
                }

                // Id 0 marks a frame that is not tied to any sent packet.
                packetReceived.packetId = 0;
            }

            lock (this.watbusResponseQueue.SyncRoot)
            {
                this.watbusResponseQueue.Enqueue(packetReceived);
                // Only replies count as received; timeouts, requests and broadcasts are all added
                // to totalFailedReceivedItems.
                if (packetReceived.frameType == WatbusLinkFrameType.Reply)
                {
                    Interlocked.Increment(ref totalReceivedItems);
                }
                else
                {
                    Interlocked.Increment(ref totalFailedReceivedItems);
                }
                // The signal is set inside the lock after the enqueue, so the frame is already
                // queued when the response thread wakes.
                this.waitForResponse.Set();
            }
        }


        public override string ToString()
        {
            return "Serial";
        }

        #region Properties
        public static event EventHandler AvailableLocationsChanged;

        internal static List<WatbusLocation> AvailableLocations
        {
            get
            {
                lock (availableDevices)
                {
                    // Returns a copy taken under the lock, so callers can iterate it while the
                    // finder thread changes the list.
                    return new List<WatbusLocation>(availableDevices);
                }
            }
        }

        public override InterfaceType BusInterfaceType
        {
            get
            {
                return InterfaceType.Serial;
            }
        }

        public override string BusLocation
        {
            get
            {
                return "COM" + this.myPortNumber;
            }
        }


        /// <summary>
        /// Gets a pre-allocated ReceivePacketInfo object to work with
        /// </summary>
        internal override ReceivePacketInfo GetReceivePacketInfo
        {
            get
            {
                // Takes objects from the same pool UpCall uses for incoming frames.
                return receivePool.Get();
            }
        }


        /// <summary>
        /// When non-empty, the value is joined directly to the file name, so it must end with a
        /// separator; "libs\" gives "libs\SerialLink.dll". An empty value selects the DllImport
        /// classes, and a null value makes every Length check throw.
        /// </summary>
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
        #endregion


        #region Delegate | Function signatures of dll file functions
        /// <summary>
        /// Signatures for the exports that are looked up by name through GetProcAddress when
        /// DllLocation is set; each uses cdecl.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U2)]
        delegate Int16 WatbusInit(
            Byte PortName,
            Byte NodeAddress,
            TokenObtainedDel fnTokenObtained,
            UpCallDel fnUpcall);


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U2)]
        delegate Int16 WatbusSendFrame(
            [MarshalAs(UnmanagedType.U1)] Byte destination,
            IntPtr AduFrame,
            UInt16 Size,
            [MarshalAs(UnmanagedType.U1)] Byte ExpectingReply);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U2)]
        delegate Int16 WatbusUnInit();


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U2)]
        delegate Int16 WatbusCanOpen(
            [MarshalAs(UnmanagedType.U1)] Byte PortName);
        #endregion

        #region Delegate | Function addresses of callbacks
        /// <summary>
        /// The library calls this when the node holds the token; TokenObtained returns 1 if it sent
        /// a frame.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        delegate Byte TokenObtainedDel();


        /// <summary>
        /// Called for each received frame or failure; UpCall reads size bytes from adu and treats a
        /// nonzero frameStatus as a failure.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void UpCallDel(
            IntPtr adu,
            Byte source,
            UInt16 size,
            Int32 frameStatus);
        #endregion

        #region DLL DeclSpecs | Dll functions called
        /// <summary>
        /// DllImport bindings for 32-bit processes, used when DllLocation is empty; the system's
        /// default DLL search resolves the file.
        /// </summary>
        private class WatbusLink32
        {
            [DllImport("SerialLink.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int16 WatbusLink_Init(
                Byte PortName,
                Byte NodeAddress,
                TokenObtainedDel fnTokenObtained,
                UpCallDel fnUpcall);

            [DllImport("SerialLink.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int16 WatbusLink_SendFrame(
                Byte destination, 
                IntPtr AduFrame, 
                UInt16 Size, 
                Byte ExpectingReply);

            [DllImport("SerialLink.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int16 WatbusLink_UnInit();

            [DllImport("SerialLink.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int16 WatbusLink_CanOpen(
                Byte PortName);
        }


        /// <summary>
        /// The same exports from the 64-bit library, chosen when IntPtr.Size is 8.
        /// </summary>
        private class WatbusLink64
        {
            [DllImport("SerialLink64.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int16 WatbusLink_Init(
                Byte PortName,
                Byte NodeAddress,
                TokenObtainedDel fnTokenObtained,
                UpCallDel fnUpcall);

            [DllImport("SerialLink64.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int16 WatbusLink_SendFrame(
                Byte destination,
                IntPtr AduFrame,
                UInt16 Size,
                Byte ExpectingReply);

            [DllImport("SerialLink64.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int16 WatbusLink_UnInit();

            [DllImport("SerialLink64.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int16 WatbusLink_CanOpen(
                Byte PortName);
        }
        #endregion

        #region DLL import
        /// <summary>
        /// Win32 loader calls for the path-based library: GetProcAddress returns zero for a missing
        /// export, and each LoadLibrary call adds a reference that FreeLibrary removes.
        /// </summary>
        class Kernel
        {
            [DllImport("kernel32.dll")]
            public static extern IntPtr LoadLibrary(string dllToLoad);

            [DllImport("kernel32.dll")]
            public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

            [DllImport("kernel32.dll")]
            public static extern bool FreeLibrary(IntPtr dllToLoad);
        }
        #endregion
    }
}
