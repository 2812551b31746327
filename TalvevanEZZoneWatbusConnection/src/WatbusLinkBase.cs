using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using ExtendedObjectPool;

namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// What every link (Serial, Usb, Enet) shares: the request and response queues, the response
    /// thread that hands received frames to the registered ReceivedPacket method, the statistics,
    /// the bus address ranges and the frame CRC tables. A derived class queues requests, sends
    /// them, and queues what comes back on watbusResponseQueue before setting waitForResponse.
    /// </summary>
    public abstract class WatbusLinkBase : IWatbusLink
    {
        #region Fields
        /// <summary>
        /// Milliseconds between location rescans, shared by all link types.
        /// </summary>
        protected static int portScanTime = 5000;

        /// <summary>
        /// This PC's own address on the bus, written as the source of every frame; it is in the
        /// PC range of GetDeviceType.
        /// </summary>
        protected static byte g_PCAddress = 3;

        /// <summary>
        /// Header CRC table of the frame: CRC-8 with polynomial x^8 + x^7 + 1, reflected, one
        /// entry per value of (crc ^ byte).
        /// </summary>
        protected static readonly byte[] Crc8Table = new byte[256];

        /// <summary>
        /// Data CRC table of the frame: CRC-16 with polynomial x^16 + x^12 + x^5 + 1, reflected,
        /// one entry per value of ((crc ^ byte) &amp; 0xFF).
        /// </summary>
        protected static readonly ushort[] Crc16Table = new ushort[256];

        protected Queue watbusRequestQueue;
        protected Queue watbusResponseQueue;
        protected Thread processResponseThread;
        protected Thread processRequestThread;
        protected bool processResponseThreadRunning;
        protected bool processRequestThreadRunning;
        /// <summary>
        /// Set when a received frame is queued; the response thread sets it to null when it exits.
        /// </summary>
        protected AutoResetEvent waitForResponse;
        /// <summary>
        /// Set when a request is queued.
        /// </summary>
        protected AutoResetEvent waitForRequest;
        protected bool portOpen;
        /// <summary>
        /// The request sent and not yet answered, or null.
        /// </summary>
        internal SendPacketInfo packetLastSent;
        protected int packetCounter;
        protected DateTime lastRequestTime;
        protected TimeSpan typicalRequestTime;
        protected long totalSentItems;
        protected long totalReceivedItems;
        protected long totalFailedReceivedItems;
        internal Pool<ReceivePacketInfo> receivePool = new Pool<ReceivePacketInfo>();
        internal Pool<SendPacketInfo> sendPool = new Pool<SendPacketInfo>();
        protected DeviceChanged deviceChangedHandler;
        private ReceivedPacket receivedPacketHandler;
        #endregion

        #region Constructors
        static WatbusLinkBase()
        {
            for (int i = 0; i < 256; i++)
            {
                int crc8 = i;
                int crc16 = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc8 = ((crc8 & 1) != 0) ? ((crc8 >> 1) ^ 0x81) : (crc8 >> 1);
                    crc16 = ((crc16 & 1) != 0) ? ((crc16 >> 1) ^ 0x8408) : (crc16 >> 1);
                }
                Crc8Table[i] = (byte)crc8;
                Crc16Table[i] = (ushort)crc16;
            }
        }

        /// <param name="location">The port or host the derived link opens.</param>
        protected WatbusLinkBase(string location)
        {
            waitForResponse = new AutoResetEvent(false);
            waitForRequest = new AutoResetEvent(false);
            // Set before the derived class starts its threads, so a Cleanup that comes first still
            // stops them.
            processResponseThreadRunning = true;
            processRequestThreadRunning = true;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when the received frames have been handled while PauseSending is set.
        /// </summary>
        public event EventHandler ReceivedBufferEmptyWhilePaused;
        #endregion

        #region Properties
        /// <summary>
        /// The same value as portScanTime, for all link types.
        /// </summary>
        public static int PortScanTimeMs
        {
            get { return portScanTime; }
            set { portScanTime = value; }
        }

        /// <summary>
        /// The interface type of the link.
        /// </summary>
        public abstract InterfaceType BusInterfaceType { get; }

        /// <summary>
        /// The port or host the link is on.
        /// </summary>
        public abstract string BusLocation { get; }

        /// <summary>
        /// True from a successful open until the link is closed.
        /// </summary>
        public bool IsOpen
        {
            get { return portOpen; }
        }

        /// <summary>
        /// While true, queued requests stay queued.
        /// </summary>
        public bool PauseSending { get; set; }

        /// <summary>
        /// The same as SendQueueSize.
        /// </summary>
        [Obsolete("Use SendQueueSize property instead")]
        public int QueueSize
        {
            get { return SendQueueSize; }
        }

        /// <summary>
        /// Received frames not yet handled.
        /// </summary>
        public int ReceiveQueueSize
        {
            get { return watbusResponseQueue.Count; }
        }

        /// <summary>
        /// Requests waiting to be sent.
        /// </summary>
        public int SendQueueSize
        {
            get { return watbusRequestQueue.Count; }
        }

        /// <summary>
        /// Frames received other than matched replies, timeouts included.
        /// </summary>
        public long TotalFailedReceivedItems
        {
            get { return Interlocked.Read(ref totalFailedReceivedItems); }
        }

        /// <summary>
        /// Replies matched to a request.
        /// </summary>
        public long TotalReceivedItems
        {
            get { return Interlocked.Read(ref totalReceivedItems); }
        }

        /// <summary>
        /// Requests taken from the queue and sent.
        /// </summary>
        public long TotalSentItems
        {
            get { return Interlocked.Read(ref totalSentItems); }
        }

        /// <summary>
        /// Running average of the time one request takes.
        /// </summary>
        public TimeSpan TypicalTimePerQueueItem
        {
            get { return typicalRequestTime; }
        }

        /// <summary>
        /// Gets a pooled ReceivePacketInfo, to be given back through FreeReceivePacketInfo.
        /// </summary>
        internal abstract ReceivePacketInfo GetReceivePacketInfo { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Reports an error that cannot be thrown, for example on a cleanup path.
        /// </summary>
        protected static void DisplayErrorMessage(string message)
        {
            Trace.WriteLine(message);
        }

        /// <summary>
        /// Queues a packet for the device of the given type and zone.
        /// </summary>
        public abstract void SendPacket(DeviceType deviceType, int zoneId, WatbusLinkFrameType frameType, byte[] packet, uint transactionId);

        /// <summary>
        /// With flush, waits until the queued requests and the one outstanding are done (unless
        /// sending is paused), then closes the link once.
        /// </summary>
        public void Close(bool flush)
        {
            while (flush && portOpen && !PauseSending && (SendQueueSize > 0 || packetLastSent != null))
            {
                Thread.Sleep(10);
            }

            if (portOpen)
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Drops the queued requests whose target is in the given zone.
        /// </summary>
        public void Flush(int destination)
        {
            lock (watbusRequestQueue.SyncRoot)
            {
                Queue kept = new Queue();
                foreach (SendPacketInfo sendPacketInfo in watbusRequestQueue)
                {
                    if (GetZone(sendPacketInfo.targetAddress) == destination)
                    {
                        FreeSendPacketInfo(sendPacketInfo);
                    }
                    else
                    {
                        kept.Enqueue(sendPacketInfo);
                    }
                }
                watbusRequestQueue.Clear();
                foreach (object sendPacketInfo in kept)
                {
                    watbusRequestQueue.Enqueue(sendPacketInfo);
                }
            }
        }

        /// <summary>
        /// Sets the method called when a device is added or removed.
        /// </summary>
        public void RegisterDeviceChangedMethod(DeviceChanged deviceChangedMethod)
        {
            deviceChangedHandler = deviceChangedMethod;
        }

        /// <summary>
        /// Sets the method called for each received frame.
        /// </summary>
        public void RegisterReceivedPacketMethod(ReceivedPacket receivedPacketMethod)
        {
            receivedPacketHandler = receivedPacketMethod;
        }

        /// <summary>
        /// Marks the link closed. A derived class calls this first, then stops its threads.
        /// </summary>
        protected virtual void Cleanup()
        {
            portOpen = false;
        }

        /// <summary>
        /// Thread body: passes each queued frame to the ReceivedPacket method with the sender's
        /// device type and zone, until processResponseThreadRunning is cleared.
        /// </summary>
        protected void ProcessResponseThread()
        {
            while (processResponseThreadRunning)
            {
                waitForResponse.WaitOne();
                while (true)
                {
                    ReceivePacketInfo packetReceived = null;
                    lock (watbusResponseQueue.SyncRoot)
                    {
                        if (watbusResponseQueue.Count > 0)
                        {
                            packetReceived = (ReceivePacketInfo)watbusResponseQueue.Dequeue();
                        }
                    }
                    if (packetReceived == null)
                    {
                        break;
                    }

                    if (receivedPacketHandler != null)
                    {
                        receivedPacketHandler(GetDeviceType(packetReceived.sourceAddress), GetZone(packetReceived.sourceAddress), packetReceived.frameType, packetReceived.packetLength, packetReceived.packet, packetReceived.packetId);
                    }
                    FreeReceivePacketInfo(packetReceived);
                }

                // An address change pauses sending until its reply has been handled.
                if (PauseSending && processResponseThreadRunning && ReceivedBufferEmptyWhilePaused != null)
                {
                    ReceivedBufferEmptyWhilePaused(this, EventArgs.Empty);
                }
            }
            // Cleanup waits for this.
            waitForResponse = null;
        }

        internal void FreeReceivePacketInfo(ReceivePacketInfo receivePacketInfo)
        {
            receivePool.Free(receivePacketInfo);
        }

        internal virtual void FreeSendPacketInfo(SendPacketInfo sendPacketInfo)
        {
            sendPool.Free(sendPacketInfo);
        }

        /// <summary>
        /// Bus address ranges: PC 0–3 (zone 1 maps to 0), RUI 4–11, CommsCard 12–15, Controller 16
        /// and up. For example, controller zone 2 maps to 17.
        /// </summary>
        protected virtual int GetAddress(DeviceType deviceType, int zone)
        {
            switch (deviceType)
            {
                case DeviceType.PC:
                    return zone - 1;
                case DeviceType.RUI:
                    return zone + 3;
                case DeviceType.CommsCard:
                    return zone + 11;
                default:
                    return zone + 15;
            }
        }

        protected virtual DeviceType GetDeviceType(int address)
        {
            if (address <= 3)
            {
                return DeviceType.PC;
            }
            else if (address <= 11)
            {
                return DeviceType.RUI;
            }
            else if (address <= 15)
            {
                return DeviceType.CommsCard;
            }
            return DeviceType.Controller;
        }

        protected virtual int GetZone(int address)
        {
            if (address <= 3)
            {
                return address + 1;
            }
            else if (address <= 11)
            {
                return address - 3;
            }
            else if (address <= 15)
            {
                return address - 11;
            }
            return address - 15;
        }
        #endregion
    }
}
