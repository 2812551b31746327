/*
 * Runs the Watbus library's requests against StandInBus controllers over an Ethernet connection
 * opened through WatbusFactory. EthernetStandInFixture starts one StandInBus, opens the bus and
 * discovers zones 1 and 2 once. xUnit builds the fixture before the first test of
 * WatbusRequestTests and disposes it after the last, so every test that uses bus shares that
 * connection and any controller state it changes. Await turns an asynchronous request into a
 * blocking check by waiting for the status callback and copying the status. Tests that need their
 * own queue, discovery state or zone numbering open a second connection or a second StandInBus and
 * close it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DeviceStandIn;
using Talvevan.EZZone.Watbus;
using Talvevan.EZZone.Watbus.Connection;
using Xunit;

namespace TalvevanEZZone.Tests
{
    /// <summary>
    /// The stand-in controllers (zones 1 and 2) and one Ethernet connection to them, opened
    /// through WatbusFactory and discovered once for the tests that share it. Zone 1 is only
    /// read; the tests that write use zone 2, each its own members.
    /// </summary>
    public class EthernetStandInFixture : IDisposable
    {
        public EthernetStandInFixture()
        {
            StandIn = new StandInBus(0);
            // Port is read only after Start, and the location string is built from it.
            StandIn.Start();
            Location = "127.0.0.1:" + StandIn.Port;
            Bus = WatbusFactory.GetWatbusConnection(InterfaceType.Ethernet, Location);
            // Zones 1 and 2 are discovered here once, so each test starts with both zones already
            // known to the bus.
            Bus.DiscoverDevicesSync(DeviceType.Controller, 1, 2);
        }

        public StandInBus StandIn { get; private set; }

        public string Location { get; private set; }

        public IWatbusData Bus { get; private set; }

        public void Dispose()
        {
            // The bus is closed first, while its peer is still running, and the controllers are
            // stopped after it.
            Bus.CloseSync(false);
            StandIn.Stop();
        }
    }

    /// <summary>
    /// Each request of the Watbus connection library from WatbusFactory through the Ethernet link
    /// to the stand-in controllers and back, then the rules and error paths those requests rest on.
    /// </summary>
    public class WatbusRequestTests : IClassFixture<EthernetStandInFixture>
    {
        /// <summary>
        /// These are short names for the device type and the two unit choices the tests pass.
        /// Native gives temperatures in the controllers' own units, which the 77 and 25 readings of
        /// the same member show to be Fahrenheit.
        /// </summary>
        private const DeviceType Controller = DeviceType.Controller;
        private const eTemperatureUnits Native = eTemperatureUnits.eTEMPERATURE_UNITS_NATIVE;
        private const eTemperatureUnits Celsius = eTemperatureUnits.eTEMPERATURE_UNITS_CELSIUS;

        private readonly EthernetStandInFixture fixture;
        private readonly IWatbusData bus;

        public WatbusRequestTests(EthernetStandInFixture fixture)
        {
            this.fixture = fixture;
            bus = fixture.Bus;
        }

        /// <summary>
        /// Complete and LabView cast the same connection to its other two interfaces; a failed cast
        /// throws InvalidCastException in the test that uses it.
        /// </summary>
        private IWatbusComplete Complete
        {
            get { return (IWatbusComplete)bus; }
        }

        private ILabVIEW LabView
        {
            get { return (ILabVIEW)bus; }
        }

        [Fact]
        public void FactoryStartsAndListsInterfacesAndLocations()
        {
            WatbusFactory.Init();
            // The USB scan time is kept so it can be restored after the shared value is changed
            // through another interface.
            int scanTime = WatbusFactory.GetScanPortTime(InterfaceType.Usb);
            List<string> changes = new List<string>();
            EventHandler available = (o, e) => changes.Add("available");
            EventHandler discovered = (o, e) => changes.Add("discovered");
            WatbusFactory.AllAvailableLocationsChanged += available;
            WatbusFactory.AllDiscoveredLocationsChanged += discovered;
            // A new location object for the fixture's own address, which only this test adds and
            // removes.
            WatbusLocation location = new WatbusLocation(InterfaceType.Ethernet, fixture.Location, "Ethernet", "Stand-in", "");
            try
            {
                // All three interfaces share one scan time.
                WatbusFactory.SetScanPortTime(InterfaceType.Ethernet, scanTime + 1);
                // After the Ethernet time is set, reading Serial returns the new value, which
                // shows the time is shared; setting Usb back to scanTime then restores all three.
                Assert.Equal(scanTime + 1, WatbusFactory.GetScanPortTime(InterfaceType.Serial));
                WatbusFactory.SetScanPortTime(InterfaceType.Usb, scanTime);

                WatbusFactory.AddLocation(location);

                Assert.Contains(location, WatbusFactory.AvailableLocations(InterfaceType.Ethernet));
                Assert.Contains(InterfaceType.Ethernet, WatbusFactory.AvailableInterfaces().Select(i => i.Interface));
                Assert.True(WaitFor(() => WatbusFactory.AllDiscoveredLocations.Contains(location)));
                // The USB link stand-in lists its one adapter.
                Assert.True(WaitFor(() => WatbusFactory.AllAvailableLocations.Any(l => l.Interface == InterfaceType.Usb)));
            }
            finally
            {
                // The handlers are removed here so that later factory changes in other tests no
                // longer add to this list.
                WatbusFactory.RemoveLocation(location);
                WatbusFactory.AllAvailableLocationsChanged -= available;
                WatbusFactory.AllDiscoveredLocationsChanged -= discovered;
            }
            Assert.Contains("available", changes);
            Assert.Contains("discovered", changes);
            // Unconnected has no scan time of its own and is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => WatbusFactory.GetScanPortTime(InterfaceType.Unconnected));
            // Version is either three dotted numbers or empty.
            Assert.Matches(@"^(\d+\.\d+\.\d+)?$", WatbusFactory.Version);
        }

        [Fact]
        public void ConnectionReportsStateAndStatisticsThenCloses()
        {
            // A port that is taken and released at once has no listener behind it, so the factory
            // returns null instead of a connection.
            TcpListener gone = new TcpListener(IPAddress.Loopback, 0);
            gone.Start();
            string goneLocation = "127.0.0.1:" + ((IPEndPoint)gone.LocalEndpoint).Port;
            gone.Stop();
            Assert.Null(WatbusFactory.GetWatbusConnection(InterfaceType.Ethernet, goneLocation));

            // A second connection to the fixture's address, built from a WatbusLocation instead of
            // a string; the shared bus stays open.
            IWatbusData connection = WatbusFactory.GetWatbusConnection(new WatbusLocation(InterfaceType.Ethernet, fixture.Location, "Ethernet", "Stand-in", ""));
            Assert.True(connection.IsOpen());
            Assert.Equal(InterfaceType.Ethernet, connection.BusInterfaceType);
            Assert.Equal(fixture.Location, connection.BusLocation);

            // The identity probe and the function codes: two requests, two replies.
            connection.DiscoverDevicesSync(Controller, 1, 1);
            Assert.Equal(2, connection.TotalSentItems);
            Assert.Equal(2, connection.TotalReceivedItems);
            Assert.Equal(0, connection.TotalReceivedFailedItems);
            Assert.Equal(0, connection.TotalPendingRequests);
            Assert.Equal(0, connection.TotalPendingResponses);
            // Only the sign is checked, since the time depends on the machine.
            Assert.True(connection.TypicalRequestTimeInMilliseconds >= 0);

            List<string> events = new List<string>();
            ManualResetEvent closed = new ManualResetEvent(false);
            connection.BusClosing += (o, e) => events.Add("closing " + e.busLocation);
            connection.DeviceLeftBus += (o, e) => events.Add("left " + e.zone);
            connection.BusClosed += (o, e) =>
            {
                events.Add("closed");
                closed.Set();
            };
            // Close(false) returns before closing has finished, so the events are collected and
            // BusClosed is awaited for up to 3 s.
            connection.Close(false);

            Assert.True(closed.WaitOne(3000));
            // Closing is announced first with the location, then zone 1, the only zone discovered
            // on this connection, leaves, and closed comes last.
            Assert.Equal(new[] { "closing " + fixture.Location, "left 1", "closed" }, events);
            // IsOpen answers false, also once the closing thread has let go of the link.
            Assert.False(SpinWait.SpinUntil(() => connection.IsOpen(), 200));
        }

        [Fact]
        public void DiscoveryAnnouncesControllersAndZonesWithoutOne()
        {
            // A new connection starts discovery from nothing, so every zone in the range raises an
            // event.
            IWatbusData connection = WatbusFactory.GetWatbusConnection(InterfaceType.Ethernet, fixture.Location);
            try
            {
                Dictionary<int, WatbusEventArgs> joined = new Dictionary<int, WatbusEventArgs>();
                List<int> absent = new List<int>();
                // One signal is expected for each zone from 1 to 3, coming from either
                // DeviceJoinedBus or DeviceNotOnBus.
                CountdownEvent answered = new CountdownEvent(3);
                connection.DeviceJoinedBus += (o, e) =>
                {
                    joined[e.zone] = e;
                    answered.Signal();
                };
                connection.DeviceNotOnBus += (o, e) =>
                {
                    absent.Add(e.zone);
                    answered.Signal();
                };

                connection.DiscoverDevices(Controller, 1, 3);

                Assert.True(answered.Wait(4000));
                // Zones 1 and 2 answer. Zone 3 has no controller, so it raises only
                // DeviceNotOnBus.
                Assert.Equal(new[] { 1, 2 }, joined.Keys.OrderBy(z => z));
                Assert.Equal(new[] { 3 }, absent);
                WatbusEventArgs first = joined[1];
                // The hardware id, release, serial number and part number agree with members 1, 3,
                // 7 and 9 of class 1 as read in WholeClassInstanceIsReadInEveryRepresentation.
                Assert.Equal("PM6C1CA-AAAAAAA", first.partNumber);
                Assert.Equal(100001, first.serialNumber);
                Assert.Equal(0x234, first.hardwareId);
                Assert.Equal(0x105, first.firmwareId);
                Assert.Equal(7, first.releaseVersion);
                Assert.Equal(1234, first.buildNumber);
                Assert.Equal(2417, first.dateCode);
                Assert.Equal("A", first.revision);
                Assert.True(first.deviceOK);
                Assert.Equal(InterfaceType.Ethernet, first.busInterfaceType);

                // Zones already found are answered from what discovery keeps.
                Assert.Equal("PM3R1CA-AAAAAAA", connection.DiscoverDevicesSync(Controller, 1, 2)[2].partNumber);
                // Both forms return a dictionary keyed by zone, so the keys are sorted before they
                // are compared.
                Assert.Equal(new[] { 1, 2 }, ((ILabVIEW)connection).sDiscoverDevices(Controller, 1, 2).Keys.OrderBy(z => z));
                // Only the range's own zones count: zone 1 stays out, and zone 3 is waited for.
                Assert.Equal(new[] { 2 }, ((ILabVIEW)connection).sDiscoverDevices(Controller, 2, 3).Keys);
            }
            finally
            {
                connection.CloseSync(false);
            }
        }

        [Fact]
        public void SupportedFunctionsAreListed()
        {
            List<int> functions = null;
            // DiscoverFunctions calls back with the list and a status; the list is copied inside
            // the callback before the status is passed on.
            CallbackStatusInfo status = Await(reply => Complete.DiscoverFunctions(Controller, 1, (list, s) =>
            {
                functions = new List<int>(list);
                reply(s);
            }));

            Assert.Equal(CallbackStatus.CompletedSuccessfully, status.Status);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 9, 10, 13, 19, 20, 21, 23, 25, 26, 29, 30 }, functions);
            // Zone 2 lacks the multiple reads (29) and consumer data (23).
            Assert.True(bus.GetMultipleSupported(Controller, 1));
            Assert.False(bus.GetMultipleSupported(Controller, 2));
            Assert.True(bus.GetConsumerDataSupported(Controller, 1));
            Assert.False(bus.GetConsumerDataSupported(Controller, 2));
        }

        [Fact]
        public void ClassesInstancesMembersAndNamesAreListed()
        {
            // The s-prefixed ILabVIEW calls block and return arrays. Together with the IWatbusData
            // calls below they show class 4 with two instances and seven members and class 7 with
            // one instance and four members.
            Assert.Equal(new[] { 1, 4, 7 }, LabView.sDiscoverClasses(Controller, 1));
            Assert.Equal(new[] { 1, 2 }, LabView.sDiscoverInstances(Controller, 1, 4));
            Assert.Equal(new[] { 1, 2, 3, 4 }, LabView.sDiscoverMembers(Controller, 1, 7));
            Assert.Equal(7, LabView.sDiscoverName(Controller, 1, 7));

            Assert.Equal(new[] { 1, 4, 7 }, bus.GetDeviceClasses(Controller, 1));
            Assert.Equal(new[] { 1 }, bus.GetClassInstances(Controller, 1, 7));
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, bus.GetClassMembers(Controller, 1, 4));
            Assert.Equal(4, bus.GetClassNameId(Controller, 1, 4));
        }

        [Fact]
        public void MemberAttributeIsRead()
        {
            // The arguments are zone, class, instance and member, here class 7, instance 1, member
            // 3, whose range is 0 to 9999 and whose value is 100.
            WatbusAttributes limit = bus.GetMemberAttribute(Controller, 1, 7, 1, 3, AttributeId.MaxValue);

            Assert.Equal(9999, limit.MaxLongValue);
            Assert.Equal(0, limit.MinLongValue);
            Assert.Equal(100, limit.ValueAsLong);
            // The name id lines up with class 7, member 3, as 0x0401 does with class 4, member 1
            // further down.
            Assert.Equal(0x0703, limit.NameId);

            WatbusAttributes mode = null;
            // Although the enumeration list is asked for, the reply also carries the current value
            // and the access, which the assertions read.
            CallbackStatusInfo status = Await(reply => Complete.DiscoverAttribute(Controller, 1, 4, 1, 2, AttributeId.EnumerationList, (attribute, a, s) =>
            {
                mode = new WatbusAttributes(a);
                reply(s);
            }));

            Assert.Equal(CallbackStatus.CompletedSuccessfully, status.Status);
            Assert.Equal(DataRepresentation.EnumeratedList, mode.Representation);
            Assert.Equal(new[] { 11, 95, 113 }, mode.EnumerationList);
            Assert.Equal(95, mode.ValueAsLong);
            Assert.Equal(3, mode.Access);
        }

        [Fact]
        public void ValueIsReadInNativeUnitsOrCelsius()
        {
            // eREAD_TYPE_VALUE_ONLY returns just the value, in native units.
            WatbusAttributes limit = LabView.sGetValue(Controller, 1, 7, 1, 3, Native, eReadType.eREAD_TYPE_VALUE_ONLY);
            WatbusAttributes release = bus.GetValue(Controller, 1, 1, 1, 3);

            WatbusAttributes fahrenheit = null;
            // The callback form without a unit argument gives the value in native units.
            Await(reply => bus.GetValue(Controller, 1, 4, 1, 1, (a, s) =>
            {
                fahrenheit = new WatbusAttributes(a);
                reply(s);
            }));
            WatbusAttributes celsius = null;
            // The same member read in Celsius: 77 °F becomes (77 − 32) × 5 / 9 = 25 °C.
            CallbackStatusInfo status = Await(reply => Complete.GetValue(Controller, 1, 4, 1, 1, Celsius, new GetSetValueResponse((a, s) =>
            {
                celsius = new WatbusAttributes(a);
                reply(s);
            })));

            Assert.Equal(CallbackStatus.CompletedSuccessfully, status.Status);
            Assert.Equal(100, limit.ValueAsLong);
            Assert.Equal(7, release.ValueAsLong);
            Assert.Equal(77f, fahrenheit.ValueAsFloat);
            Assert.Equal(25f, celsius.ValueAsFloat);
        }

        [Fact]
        public void AllAttributesOfAMemberAreRead()
        {
            // A blocking read that returns the range, access, active flag and presentation
            // together with the value.
            WatbusAttributes process = bus.GetAllAttributes(Controller, 1, 4, 1, 1);

            Assert.Equal(DataRepresentation.FloatingPoint, process.Representation);
            Assert.Equal(0x0401, process.NameId);
            // −328 °F equals (−328 − 32) × 5 / 9 = −200 °C, the minimum that instance 2 reports in
            // Celsius below.
            Assert.Equal(2500f, process.MaxFloatValue);
            Assert.Equal(-328f, process.MinFloatValue);
            Assert.Equal(77f, process.ValueAsFloat);
            Assert.Equal(1, process.Access);
            Assert.Equal(1, process.Active);
            Assert.Equal(1, process.Presentation);

            WatbusAttributes mode = null;
            // Passing a GetAllAttributesResponse instead of a GetSetValueResponse brings back the
            // range and the enumeration list together with the value.
            CallbackStatusInfo status = Await(reply => Complete.GetValue(Controller, 1, 4, 2, 2, Native, new GetAllAttributesResponse((a, s) =>
            {
                mode = new WatbusAttributes(a);
                reply(s);
            })));
            // eREAD_TYPE_VALUE_AND_ATTRIBUTES also returns the minimum, converted to Celsius like
            // the value.
            WatbusAttributes second = LabView.sGetValue(Controller, 1, 4, 2, 1, Celsius, eReadType.eREAD_TYPE_VALUE_AND_ATTRIBUTES);

            Assert.Equal(CallbackStatus.CompletedSuccessfully, status.Status);
            Assert.Equal(113, mode.MaxLongValue);
            Assert.Equal(11, mode.MinLongValue);
            Assert.Equal(new[] { 11, 95, 113 }, mode.EnumerationList);
            Assert.Equal(-200f, second.MinFloatValue);
            Assert.Equal(25f, second.ValueAsFloat);
        }

        [Fact]
        public void ValuesWrittenOneByOneAreReadBack()
        {
            // The ends of the 32-bit ranges, so sign and width survive both ways.
            bus.SetValue(Controller, 2, 7, 1, 4, DataRepresentation.Unsigned32Bit, 4294967295L);
            // int.MinValue is passed as a long, as SetValue takes it, and has to come back
            // unchanged through Signed32Bit.
            bus.SetValue(Controller, 2, 4, 1, 5, DataRepresentation.Signed32Bit, (long)int.MinValue);
            bus.SetValue(Controller, 2, 1, 1, 11, DataRepresentation.NullTerminatedString, "Oven 2");
            bus.SetValue(Controller, 2, 4, 1, 6, DataRepresentation.ParameterReference, new Cmi(7, 2, 1));
            bus.SetValue(Controller, 2, 4, 1, 7, DataRepresentation.ListOfInts, new List<int> { 20, 300, 4000 });
            // sSetValue takes the units last; 113 is one of the list's entries 11, 95 and 113.
            LabView.sSetValue(Controller, 2, 4, 2, 2, DataRepresentation.EnumeratedList, 113L, Native);
            WatbusAttributes echoed = null;
            // 70 °C is stored as 70 × 9 / 5 + 32 = 158 °F, which the native read below returns,
            // while the echo in the callback stays in Celsius.
            CallbackStatusInfo status = Await(reply => Complete.SetValue(Controller, 2, 7, 1, 1, 70f, Celsius, (a, s) =>
            {
                echoed = new WatbusAttributes(a);
                reply(s);
            }));

            Assert.Equal(CallbackStatus.CompletedSuccessfully, status.Status);
            Assert.Equal(70f, echoed.ValueAsFloat);
            Assert.Equal(158f, bus.GetValue(Controller, 2, 7, 1, 1).ValueAsFloat);
            Assert.Equal(4294967295L, bus.GetValue(Controller, 2, 7, 1, 4).ValueAsLong);
            Assert.Equal(int.MinValue, bus.GetValue(Controller, 2, 4, 1, 5).ValueAsLong);
            Assert.Equal("Oven 2", bus.GetValue(Controller, 2, 1, 1, 11).ValueAsString);
            // Cmi prints as class, member, instance.
            Assert.Equal("[7, 2, 1]", bus.GetValue(Controller, 2, 4, 1, 6).ValueAsCmi.ToString());
            Assert.Equal(new[] { 20, 300, 4000 }, bus.GetValue(Controller, 2, 4, 1, 7).ValueAsListOfNumbers);
            Assert.Equal(113, bus.GetValue(Controller, 2, 4, 2, 2).ValueAsLong);
        }

        /// <summary>
        /// Between them the two classes hold every representation the controllers send.
        /// </summary>
        [Fact]
        public void WholeClassInstanceIsReadInEveryRepresentation()
        {
            Dictionary<int, WatbusAttributes> loop = null;
            // GetAllMembers and GetClass both deliver a dictionary keyed by member id, which is
            // copied inside the callback.
            CallbackStatusInfo status = Await(reply => bus.GetAllMembers(Controller, 1, 4, 1, (t, z, members, s) =>
            {
                loop = Copy(members);
                reply(s);
            }));
            Dictionary<int, WatbusAttributes> identity = null;
            CallbackStatusInfo classStatus = Await(reply => Complete.GetClass(Controller, 1, 1, 1, Native, (t, z, members, s) =>
            {
                identity = Copy(members);
                reply(s);
            }));

            Assert.Equal(CallbackStatus.CompletedSuccessfully, status.Status);
            Assert.Equal(77f, loop[1].ValueAsFloat);
            Assert.Equal(95, loop[2].ValueAsLong);
            Assert.Equal(DataRepresentation.Signed16Bit, loop[3].Representation);
            Assert.Equal(-5, loop[4].ValueAsLong);
            Assert.Equal(-100000, loop[5].ValueAsLong);
            Assert.Equal("[7, 1, 1]", loop[6].ValueAsCmi.ToString());
            Assert.Equal(new[] { 10, 500 }, loop[7].ValueAsListOfNumbers);
            Assert.Equal(CallbackStatus.CompletedSuccessfully, classStatus.Status);
            // Class 1 skips some member ids, so the sorted keys are compared as a whole list
            // instead of as a range.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 7, 8, 9, 11, 16, 17 }, identity.Keys.OrderBy(m => m));
            Assert.Equal(0x234, identity[1].ValueAsLong);
            Assert.Equal(7, identity[3].ValueAsLong);
            Assert.Equal(100001, identity[7].ValueAsLong);
            Assert.Equal("PM6C1CA-AAAAAAA", identity[9].ValueAsString);
        }

        [Fact]
        public void WholeClassInstanceIsWritten()
        {
            List<WatbusAttributes> members = new List<WatbusAttributes>
            {
                new WatbusAttributes { MemberId = 2, Representation = DataRepresentation.Unsigned8Bit, ValueAsLong = 50 },
                new WatbusAttributes { MemberId = 3, Representation = DataRepresentation.Unsigned16Bit, ValueAsLong = 1234 },
                // Above its maximum of 1500: refused, and left out of the reply.
                new WatbusAttributes { MemberId = 1, Representation = DataRepresentation.FloatingPoint, ValueAsFloat = 2000f },
            };
            Dictionary<int, WatbusAttributes> written = null;
            // SetClass still completes successfully when a member is refused; the refusal shows
            // only in which members the reply lists.
            CallbackStatusInfo status = Await(reply => Complete.SetClass(Controller, 2, 7, 1, members, Native, (t, z, m, s) =>
            {
                written = Copy(m);
                reply(s);
            }));

            Assert.Equal(CallbackStatus.CompletedSuccessfully, status.Status);
            Assert.Equal(new[] { 2, 3 }, written.Keys.OrderBy(m => m));
            Assert.Equal(50, bus.GetValue(Controller, 2, 7, 1, 2).ValueAsLong);
            Assert.Equal(1234, bus.GetValue(Controller, 2, 7, 1, 3).ValueAsLong);
            // Only inequality is checked, because the value already in member 1 depends on which
            // writing tests ran before.
            Assert.NotEqual(2000f, bus.GetValue(Controller, 2, 7, 1, 1).ValueAsFloat);
        }

        [Fact]
        public void ManyMembersAreReadWithTheirAttributes()
        {
            // Every AttributeId is requested, so each member comes back fully described.
            List<AttributeId> all = Enum.GetValues(typeof(AttributeId)).Cast<AttributeId>().ToList();
            List<WatbusAttributes> read = null;
            CallbackStatusInfo status = Await(reply => Complete.GetRandomAttributes(Controller, 1, new List<Cmi> { new Cmi(4, 2, 1), new Cmi(1, 9, 1) }, all, Native, (list, s) =>
            {
                read = list.Select(a => new WatbusAttributes(a)).ToList();
                reply(s);
            }));

            Assert.Equal(CallbackStatus.CompletedSuccessfully, status.Status);
            // Results follow the order of the Cmi list: read[0] is class 4 member 2, and read[1]
            // is class 1 member 9.
            WatbusAttributes mode = read[0];
            Assert.Equal(0x0402, mode.NameId);
            Assert.Equal(DataRepresentation.EnumeratedList, mode.Representation);
            Assert.Equal(113, mode.MaxLongValue);
            Assert.Equal(11, mode.MinLongValue);
            Assert.Equal(1, mode.Active);
            Assert.Equal(3, mode.Access);
            Assert.Equal(new[] { 11, 95, 113 }, mode.EnumerationList);
            Assert.Equal(95, mode.ValueAsLong);
            Assert.Equal("PM6C1CA-AAAAAAA", read[1].ValueAsString);

            AttributeId[] value = { AttributeId.Value };
            // Member 9 of class 4 does not exist: it reads as an error, and the members after it
            // still come back.
            WatbusAttributes[] byCmi = LabView.sGetRandomAttributes(Controller, 1, new[] { new Cmi(4, 9, 1), new Cmi(4, 4, 1), new Cmi(7, 3, 1) }, new[] { AttributeId.Access, AttributeId.Value }, Native);
            // Rows and triples are instance, class, member.
            WatbusAttributes[] byRows = LabView.sGetRandomAttributes(Controller, 1, new[,] { { 2, 4, 3 } }, value, Native);
            // The triple {1, 4, 5} is instance 1, class 4, member 5, the Signed32Bit member that
            // holds −100000.
            WatbusAttributes[] byTriples = LabView.sGetRandomAttributes(Controller, 1, new[] { 1, 4, 5 }, value, Native);
            List<WatbusAttributes> inCelsius = bus.GetMultipleMembersAttributes(Controller, 1, new List<Cmi> { new Cmi(4, 1, 2) }, value.ToList());

            // Three members were asked for and two values come back, so the failing member is left
            // out of the array and the other two keep their order.
            Assert.Equal(new long[] { -5, 100 }, byCmi.Select(a => a.ValueAsLong));
            // The row {2, 4, 3} is instance 2, class 4, member 3, which Cmi prints as [4, 3, 2].
            Assert.Equal("[4, 3, 2]", new Cmi(byRows.Single().ClassId, byRows[0].MemberId, byRows[0].Instance).ToString());
            Assert.Equal(-100000, byTriples.Single().ValueAsLong);
            Assert.Equal(25f, inCelsius.Single().ValueAsFloat);
        }

        [Fact]
        public void ManyMembersAreWritten()
        {
            List<WatbusAttributes> values = new List<WatbusAttributes>
            {
                new WatbusAttributes { ClassId = 4, MemberId = 4, Instance = 2, Representation = DataRepresentation.Signed8Bit, ValueAsLong = -42 },
                // Read-only: refused.
                new WatbusAttributes { ClassId = 4, MemberId = 1, Instance = 2, Representation = DataRepresentation.FloatingPoint, ValueAsFloat = 5f },
                new WatbusAttributes { ClassId = 4, MemberId = 5, Instance = 2, Representation = DataRepresentation.Signed32Bit, ValueAsLong = 123456 },
            };
            List<string> refused = null;
            // The callback lists the refused members, and the request as a whole still completes
            // successfully.
            CallbackStatusInfo status = Await(reply => Complete.SetRandomValues(Controller, 2, values, Native, (errors, s) =>
            {
                refused = errors.Select(c => c.ToString()).ToList();
                reply(s);
            }));

            Assert.Equal(CallbackStatus.CompletedSuccessfully, status.Status);
            Assert.Equal(new[] { "[4, 1, 2]" }, refused);
            // The two accepted values reach instance 2 even though the entry between them was
            // refused.
            Assert.Equal(-42, bus.GetValue(Controller, 2, 4, 2, 4).ValueAsLong);
            Assert.Equal(123456, bus.GetValue(Controller, 2, 4, 2, 5).ValueAsLong);
        }

        [Fact]
        public void FrontPanelPagesMenusAndElementsAreListed()
        {
            List<PageStructure> pages = null;
            // Each callback turns its list into PageStructure, MenuStructure or Cmi text before it
            // passes the status on.
            Await(reply => bus.GetUiPageInfo(Controller, 1, 1, (set, list, s) =>
            {
                pages = list.Select(p => new PageStructure(p)).ToList();
                reply(s);
            }));
            List<MenuStructure> menus = null;
            Await(reply => bus.GetUiMenuInfo(Controller, 1, 1, 1, (set, page, list, s) =>
            {
                menus = list.Select(m => new MenuStructure(m)).ToList();
                reply(s);
            }));
            List<string> elements = null;
            CallbackStatusInfo status = Await(reply => bus.GetMenuElements(Controller, 1, 1, 1, 2, (set, menu, instance, list, s) =>
            {
                elements = list.Select(c => c.ToString()).ToList();
                reply(s);
            }));
            // An unknown menu gets an exception reply; a menu without elements then still
            // succeeds.
            CallbackStatusInfo unknown = Await(reply => bus.GetMenuElements(Controller, 1, 1, 9, 1, (set, menu, instance, list, s) => reply(s)));
            CallbackStatusInfo empty = Await(reply => bus.GetMenuElements(Controller, 1, 1, 4, 1, (set, menu, instance, list, s) => reply(s)));

            // Pages print as id, name id and security, and menus as id, name id and their
            // instances.
            Assert.Equal(new[] { "1 257 0", "2 258 1" }, pages.Select(p => p.PageId + " " + p.NameId + " " + p.Security));
            Assert.Equal(new[] { "1 513 1,2", "2 514 1" }, menus.Select(m => m.MenuId + " " + m.NameId + " " + string.Join(",", m.Instances)));
            Assert.Equal(CallbackStatus.CompletedSuccessfully, status.Status);
            Assert.Equal(new[] { "[4, 1, 2]", "[4, 2, 2]", "[4, 3, 2]" }, elements);
            Assert.Equal(CallbackStatus.CompletedException, unknown.Status);
            Assert.Equal(CallbackStatus.CompletedSuccessfully, empty.Status);
        }

        [Fact]
        public void ConsumerDataIsRead()
        {
            List<FunctionBlockConsumerData> blocks = null;
            CallbackStatusInfo status = Await(reply => bus.GetConsumerData(Controller, 1, 4, 1, (block, count, list, s) =>
            {
                blocks = new List<FunctionBlockConsumerData>(list);
                reply(s);
            }));

            Assert.Equal(CallbackStatus.CompletedSuccessfully, status.Status);
            Assert.Equal(new[] { 1, 2 }, blocks.Select(b => b.InstanceId));
            // The second block has exactly one consumer; Single throws if it has none or more than
            // one.
            ConsumerData consumer = blocks[1].Consumers.Single();
            Assert.Equal(4, blocks[1].FunctionBlock);
            Assert.Equal(1, consumer.ConsumerId);
            Assert.Equal(0x0701, consumer.SourceEnum);
            Assert.Equal(32, consumer.SourceZone);
        }

        /// <summary>
        /// The form with a callback waits 3 s before the reset, then calls back once the
        /// controller answers again.
        /// </summary>
        [Fact]
        public void ResetRestartsTheControllerAndCallsBack()
        {
            long sent = bus.TotalSentItems;
            bus.ResetDevice(Controller, 1);
            // The blocking form returns before the controller restarts, so the test waits until
            // the two requests it causes have gone out and none is pending.
            Assert.True(WaitFor(() => bus.TotalSentItems == sent + 2 && bus.TotalPendingRequests == 0));

            int zone = 0;
            CallbackStatusInfo status = Await(reply => bus.ResetDevice(Controller, 1, (z, s) =>
            {
                zone = z;
                reply(s);
            }));

            Assert.Equal(CallbackStatus.CompletedSuccessfully, status.Status);
            Assert.Equal(1, zone);

            // A zone that never answers after the reset is not reported as reset, after about 20 s.
            IWatbusData connection = WatbusFactory.GetWatbusConnection(InterfaceType.Ethernet, fixture.Location);
            try
            {
                // The Await limit is raised to 30 s so that it outlasts the roughly 20 s the reset
                // waits for an answer.
                Assert.Equal(CallbackStatus.Incomplete, Await(reply => connection.ResetDevice(Controller, 3, (z, s) => reply(s)), 30000).Status);
            }
            finally
            {
                connection.CloseSync(false);
            }
        }

        [Fact]
        public void ChangeZoneMovesTheController()
        {
            // A StandInBus of its own, since moving zone 2 to zone 5 would otherwise change the
            // controllers that the other tests share.
            StandInBus standIn = new StandInBus(0);
            standIn.Start();
            IWatbusData connection = WatbusFactory.GetWatbusConnection(InterfaceType.Ethernet, "127.0.0.1:" + standIn.Port);
            try
            {
                connection.DiscoverDevicesSync(Controller, 2, 2);

                connection.ChangeZone(Controller, 2, 5);

                // After the move the same controller answers at zone 5: member 9 of class 1 still
                // holds zone 2's part number.
                Assert.Equal("PM3R1CA-AAAAAAA", connection.GetValue(Controller, 5, 1, 1, 9).ValueAsString);
                Assert.Equal(5, connection.DiscoverDevicesSync(Controller, 5, 5)[5].zone);
            }
            finally
            {
                connection.CloseSync(false);
                standIn.Stop();
            }
        }

        [Fact]
        public void ArgumentsOutsideTheirRangesAreRefusedBeforeSending()
        {
            // Every call below has to throw before anything is sent, which the unchanged
            // TotalSentItems confirms at the end.
            long sent = bus.TotalSentItems;

            // Zone 256, class 0, instance 256 and member 0 each fall outside their ranges.
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.GetValue(Controller, 256, 1, 1, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.GetValue(Controller, 1, 0, 1, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.GetValue(Controller, 1, 1, 256, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.GetValue(Controller, 1, 1, 1, 0));
            // Values are checked against the representation: 256 does not fit Unsigned8Bit, a long
            // is not a float, and a list is not Signed16Bit.
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.SetValue(Controller, 2, 7, 1, 2, DataRepresentation.Unsigned8Bit, 256L));
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.SetValue(Controller, 2, 7, 1, 2, DataRepresentation.FloatingPoint, 1L));
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.SetValue(Controller, 2, 4, 1, 7, DataRepresentation.Signed16Bit, new List<int> { 1 }));
            // A discovery range whose start is above its end is refused, as are zone 0 and a
            // target zone of 256.
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.DiscoverDevices(Controller, 3, 2));
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.GetMultipleSupported(Controller, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.ChangeZone(Controller, 2, 256));
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.ResetDevice(Controller, 0));
            // An empty member list is refused as well.
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.GetMultipleMembersAttributes(Controller, 1, new List<Cmi>(), new List<AttributeId> { AttributeId.Value }));
            // The null callbacks are never used, because the range check throws first.
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.GetUiPageInfo(Controller, 1, 256, null));
            Assert.Throws<ArgumentOutOfRangeException>(() => bus.GetConsumerData(Controller, 1, 0, 1, null));

            Assert.Equal(sent, bus.TotalSentItems);
        }

        [Fact]
        public void ExceptionReplyAndMemberReadErrorFailTheRequest()
        {
            // Class 9 does not exist on zone 1, so the controller sends an exception reply and the
            // status message carries its code.
            CallbackStatusInfo status = Await(reply => bus.GetValue(Controller, 1, 9, 1, 1, (a, s) => reply(s)));
            // A missing member inside an existing class gives a member read error, which the
            // blocking form raises as ApplicationException.
            ApplicationException missingMember = Assert.Throws<ApplicationException>(() => bus.GetValue(Controller, 1, 4, 1, 9));

            // 0x83: the get function with the exception bit.
            Assert.Equal(CallbackStatus.CompletedException, status.Status);
            Assert.Equal("Exception response in ProcessGetValueResponse, code: 131", status.Message);
            Assert.Equal("Member Read Error in ProcessGetValueResponse for C:4, M:9, I1", missingMember.Message);
        }

        [Fact]
        public void ZoneWithoutControllerTimesOut()
        {
            // Zone 3 has no controller, so the blocking read gives up and throws with the time-out
            // message.
            ApplicationException timedOut = Assert.Throws<ApplicationException>(() => bus.GetValue(Controller, 3, 1, 1, 1));

            Assert.Equal("Time out", timedOut.Message);
        }

        /// <summary>
        /// Four empty zones hold the queue past the 5 s a blocking read waits; that read's
        /// answer comes late, and the next read still waits for its own.
        /// </summary>
        [Fact]
        public void ReadAfterATimedOutReadGetsItsOwnValue()
        {
            IWatbusData connection = WatbusFactory.GetWatbusConnection(InterfaceType.Ethernet, fixture.Location);
            try
            {
                // Discovery of zones 3 to 6 is queued without waiting, and none of these zones
                // answers, so the read queued after it runs past its wait and throws.
                connection.DiscoverDevices(Controller, 3, 6);
                Assert.Throws<ApplicationException>(() => connection.GetValue(Controller, 1, 1, 1, 3));
                // A read queued behind it calls back once that late answer has been handled.
                Await(reply => connection.GetValue(Controller, 1, 1, 1, 3, (a, s) => reply(s)));

                // This read asks for member 9 of class 1 instead of member 3, so a late answer
                // taken for it would return the wrong value and fail the check.
                Assert.Equal("PM6C1CA-AAAAAAA", connection.GetValue(Controller, 1, 1, 1, 9).ValueAsString);
            }
            finally
            {
                connection.CloseSync(false);
            }
        }

        /// <summary>
        /// Starts a request whose callback hands its status to the given action, and waits for
        /// it. The status is copied, since the connection reuses it once the callback returns.
        /// </summary>
        private static CallbackStatusInfo Await(Action<Action<CallbackStatusInfo>> request, int timeout = 8000)
        {
            CallbackStatusInfo result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            request(s =>
            {
                result = new CallbackStatusInfo(s.Status, null, s.Message);
                done.Set();
            });
            // If no callback arrives within the timeout (8 s unless one is given), the test fails
            // with this message.
            Assert.True(done.WaitOne(timeout), "the callback did not come");
            return result;
        }

        private static Dictionary<int, WatbusAttributes> Copy(Dictionary<int, WatbusAttributes> members)
        {
            // Each entry is copied with the WatbusAttributes copy constructor, so the test keeps
            // its own objects after the callback returns.
            return members.ToDictionary(m => m.Key, m => new WatbusAttributes(m.Value));
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms for up to 3 s, then tests once more, so a condition that turns
            // true at the deadline still counts.
            DateTime end = DateTime.Now.AddSeconds(3);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(20);
            }
            return condition();
        }
    }
}
