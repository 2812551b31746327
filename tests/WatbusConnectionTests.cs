/*
 * Drives the Watbus library against loopback TCP listeners. An unconnected bus is closed, Ethernet
 * locations are added and checked for discovery, and a listener thread plays a controller that
 * reads MS/TP frames and writes replies. The helpers build each frame as a header, a header CRC,
 * the data and a two-byte data CRC, and they read frames back using the header's length field.
 * Each device thread accepts the factory's probe connection first and the link second. The test
 * waits on a ManualResetEvent for the library's callback before it closes the bus, joins the
 * thread and stops the listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Talvevan.EZZone.Watbus;
using Talvevan.EZZone.Watbus.Connection;
using Xunit;

namespace TalvevanEZZone.Tests
{
    /// <summary>
    /// The Watbus connection library as WatbusFactory joins it: the unconnected bus, Ethernet
    /// locations, and requests over the Ethernet link to a device played by a loopback listener.
    /// </summary>
    public class WatbusConnectionTests
    {
        [Fact]
        public void UnconnectedBusRaisesClosingThenClosed()
        {
            IWatbusData bus = WatbusFactory.GetWatbusConnection(InterfaceType.Unconnected, "");
            List<string> events = new List<string>();
            bus.BusClosing += (o, e) => events.Add("closing");
            bus.BusClosed += (o, e) => events.Add("closed");

            bus.CloseSync(false);

            Assert.Equal(InterfaceType.Unconnected, bus.BusInterfaceType);
            // The list is read right after CloseSync returns, so both handlers have already run by
            // then, closing first.
            Assert.Equal(new[] { "closing", "closed" }, events);
        }

        [Fact]
        public void EthernetLocationIsDiscoveredOnlyWhileItAnswers()
        {
            TcpListener live = StartListener();
            // A second listener is started and then stopped, which leaves a loopback port with
            // nothing listening on it.
            TcpListener dead = StartListener();
            string deadLocation = "127.0.0.1:" + Port(dead);
            dead.Stop();
            WatbusLocation liveLocation = WatbusFactory.AddLocation("127.0.0.1:" + Port(live), "Ethernet test");
            WatbusLocation deadOne = WatbusFactory.AddLocation(deadLocation, "Ethernet test");
            try
            {
                // An added location is available at once whether or not it answers; only discovery
                // depends on the port accepting connections.
                Assert.Contains(deadOne, WatbusFactory.AllAvailableLocations);
                // Discovery runs in the background, so the live location is polled for up to 3 s
                // instead of being checked once.
                Assert.True(WaitFor(() => WatbusFactory.AllDiscoveredLocations.Contains(liveLocation)));
                Assert.DoesNotContain(deadOne, WatbusFactory.AllDiscoveredLocations);
            }
            finally
            {
                WatbusFactory.RemoveLocation(liveLocation);
                WatbusFactory.RemoveLocation(deadOne);
                live.Stop();
            }
            // RemoveLocation also takes the location off the available list, not only off the
            // discovered one.
            Assert.DoesNotContain(liveLocation, WatbusFactory.AllAvailableLocations);
        }

        [Fact]
        public void VersionOverEthernetSendsMsTpFrameAndTakesReply()
        {
            // The oracle against the MS/TP examples: header 00 10 05 00 00 has CRC 8C, and data
            // 01 22 30 has CRC BD10, sent low byte first.
            Assert.Equal(0x8C, HeaderCrc(new byte[] { 0x00, 0x10, 0x05, 0x00, 0x00 }));
            Assert.Equal(0xBD10, DataCrc(new byte[] { 0x01, 0x22, 0x30 }));

            // The CRC helpers have been checked against known values above, so a mismatch in the
            // frame comparison below points at what the bus sent.
            TcpListener listener = StartListener();
            byte[] request = null;
            Thread device = new Thread(() =>
            {
                using (TcpClient client = AcceptLinkConnection(listener))
                {
                    request = ReadFrame(client.GetStream());
                    // The reply swaps the request's destination (byte 3) and source (byte 4). For
                    // a request from 03 to 10, the reply goes from 10 back to 03.
                    Write(client, Frame(0x06, request[4], request[3], new byte[] { 0x02, 0x01, 0x05, 0x07, 0x00 }));
                    // Blocks until the bus writes again or closes the link, so the device keeps
                    // the connection open until the test calls CloseSync.
                    client.GetStream().Read(new byte[1], 0, 1);
                }
            });
            // As a background thread, the device cannot keep the test process alive if the bus
            // never connects and AcceptTcpClient never returns.
            device.IsBackground = true;
            device.Start();

            IWatbusData bus = WatbusFactory.GetWatbusConnection(InterfaceType.Ethernet, "127.0.0.1:" + Port(listener));
            ManualResetEvent answered = new ManualResetEvent(false);
            byte major = 0, minor = 0;
            CallbackStatus status = CallbackStatus.Incomplete;
            ((IWatbusComplete)bus).Version(DeviceType.Controller, 1, 0, (ma, mi, op, info) =>
            {
                major = ma;
                minor = mi;
                status = info.Status;
                answered.Set();
            });

            // Waits at most 3 s for the callback. The bus, the thread and the listener are torn
            // down only after this wait.
            Assert.True(answered.WaitOne(3000));
            bus.CloseSync(false);
            device.Join();
            listener.Stop();

            // Controller zone 1 is address 16; the PC sends from address 3.
            Assert.Equal(Frame(0x05, 0x10, 0x03, new byte[] { 0x01, 0x01, 0x00 }), request);
            Assert.Equal(CallbackStatus.CompletedSuccessfully, status);
            // The reply data 02 01 05 07 00 carries the bytes 05 and 07, which the callback
            // reports as major 5 and minor 7.
            Assert.Equal(5, major);
            Assert.Equal(7, minor);
        }

        [Fact]
        public void CorruptOrForeignRepliesAreDroppedAndRequestTimesOut()
        {
            TcpListener listener = StartListener();
            int tries = 0;
            Thread device = new Thread(() =>
            {
                using (TcpClient client = AcceptLinkConnection(listener))
                {
                    byte[] reply = { 0x02, 0x01, 0x05, 0x07, 0x00 };
                    // The test reads the loop counter after Join. It reaches 3 only if the bus
                    // sent a new request after each of the first two bad replies.
                    for (tries = 0; tries < 3; tries++)
                    {
                        byte[] request = ReadFrame(client.GetStream());
                        // Each reply starts as a correct answer and is then spoiled, so only one
                        // field is wrong at a time.
                        byte[] frame = Frame(0x06, request[4], request[3], reply);
                        if (tries == 0)
                        {
                            frame[frame.Length - 1] ^= 0xFF;   // bad data CRC
                        }
                        else if (tries == 1)
                        {
                            frame[7] ^= 0xFF;                  // bad header CRC
                        }
                        else
                        {
                            frame = Frame(0x06, request[4], 0x11, reply);   // from zone 2, not zone 1
                        }
                        Write(client, frame);
                    }
                    client.GetStream().Read(new byte[1], 0, 1);
                }
            });
            device.IsBackground = true;
            device.Start();

            IWatbusData bus = WatbusFactory.GetWatbusConnection(InterfaceType.Ethernet, "127.0.0.1:" + Port(listener));
            ManualResetEvent answered = new ManualResetEvent(false);
            CallbackStatusInfo result = null;
            ((IWatbusComplete)bus).Version(DeviceType.Controller, 1, 0, (ma, mi, op, info) =>
            {
                result = new CallbackStatusInfo(info.Status, null, info.Message);
                answered.Set();
            });

            // The bus gives up only after its retries, so this wait is longer than the 3 s in the
            // version test.
            Assert.True(answered.WaitOne(4000));
            bus.CloseSync(true);
            device.Join();
            listener.Stop();

            Assert.Equal(3, tries);
            // None of the three replies is accepted, so the request ends Incomplete with the
            // time-out message instead of a version.
            Assert.Equal(CallbackStatus.Incomplete, result.Status);
            Assert.Equal("Time out", result.Message);
        }

        private static TcpListener StartListener()
        {
            // Port 0 lets the system pick a free port, which Port then reads back from
            // LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private static int Port(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// WatbusFactory first checks that the location opens, then the link connects.
        /// </summary>
        private static TcpClient AcceptLinkConnection(TcpListener listener)
        {
            listener.AcceptTcpClient().Close();
            return listener.AcceptTcpClient();
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms for up to 3 s, then tests the condition once more, so a condition
            // that turns true at the deadline still counts.
            DateTime end = DateTime.Now.AddSeconds(3);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        private static byte[] ReadFrame(NetworkStream stream)
        {
            byte[] header = ReadBytes(stream, 8);
            // The length in header bytes 5 and 6 is high byte first, and the two extra bytes read
            // after the data are the data CRC. For a request with length 00 03, 5 more bytes are
            // read, 13 in all.
            byte[] rest = ReadBytes(stream, ((header[5] << 8) | header[6]) + 2);
            return header.Concat(rest).ToArray();
        }

        private static byte[] ReadBytes(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            // NetworkStream.Read may return fewer bytes than asked for, so reading repeats until
            // count bytes are in; a return of 0 means the other side closed the connection.
            for (int offset = 0; offset < count; )
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                {
                    throw new System.IO.IOException("connection closed");
                }
                offset += read;
            }
            return buffer;
        }

        private static void Write(TcpClient client, byte[] frame)
        {
            client.GetStream().Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// 55 FF type dest src lenHi lenLo hdrCRC ADU… crcLo crcHi
        /// </summary>
        private static byte[] Frame(byte type, byte destination, byte source, byte[] adu)
        {
            // The length is split high byte first. The header CRC covers the type through the low
            // length byte and leaves out the 55 FF preamble, and the data CRC is appended low byte
            // first.
            byte[] header = { 0x55, 0xFF, type, destination, source, (byte)(adu.Length >> 8), (byte)adu.Length };
            int dataCrc = DataCrc(adu);
            return header.Concat(new[] { HeaderCrc(header.Skip(2).ToArray()) }).Concat(adu)
                .Concat(new[] { (byte)dataCrc, (byte)(dataCrc >> 8) }).ToArray();
        }

        /// <summary>
        /// MS/TP header CRC computed bit by bit: x^8 + x^7 + 1, reflected, from FF, inverted.
        /// </summary>
        private static byte HeaderCrc(byte[] bytes)
        {
            int crc = 0xFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    // Shifting right and XORing the polynomial whenever the low bit is set
                    // processes each byte low bit first, as the reflected form needs; the final
                    // XOR with FF sends the complement.
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x81 : crc >> 1;
                }
            }
            return (byte)(crc ^ 0xFF);
        }

        /// <summary>
        /// MS/TP data CRC computed bit by bit: x^16 + x^12 + x^5 + 1, reflected, from FFFF,
        /// inverted.
        /// </summary>
        private static int DataCrc(byte[] bytes)
        {
            int crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    // 0x8408 is 0x1021 with its 16 bits reversed, the reflected form of the
                    // polynomial named above.
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
                }
            }
            // Only the low 16 bits can be set, since crc starts at FFFF and every step shifts
            // right.
            return crc ^ 0xFFFF;
        }
    }
}
