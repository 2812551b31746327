using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DeviceStandIn;
using Talvevan.EZZone.Model;
using Talvevan.EZZone.Model.Utility;
using Talvevan.EZZone.Watbus;
using Talvevan.EZZone.Watbus.Connection;
using Xunit;

namespace TalvevanEZZone.Tests
{
    /// <summary>
    /// An online system on the Ethernet location of the stand-in controllers (zones 1 and 2),
    /// discovered once for the tests that share it. Discovery searches zones 1 to 16; each empty
    /// zone costs the Ethernet link three reply time-outs, so this takes about 20 s.
    /// </summary>
    public class OnlineSystemFixture : IDisposable
    {
        /// <summary>
        /// Runs once for the test class. The handler is attached before RefreshDevices, so every
        /// change the refresh raises lands in Changes, including each progress step.
        /// </summary>
        public OnlineSystemFixture()
        {
            StandIn = new StandInBus(0);
            StandIn.Start();
            System = new OnlineEZSystem(new WatbusLocation(InterfaceType.Ethernet, "127.0.0.1:" + StandIn.Port, "Ethernet", "Ethernet test", ""));
            // Progress changes are recorded with their value, as in "RefreshDevicesPercentComplete
            // 100", so a test can find where completion fell among the other changes. All other
            // properties are recorded by name alone.
            System.PropertyChanged += (sender, e) => Changes.Add(e.PropertyName + (e.PropertyName == "RefreshDevicesPercentComplete" ? " " + System.RefreshDevicesPercentComplete : ""));
            System.RefreshDevices();
        }

        public StandInBus StandIn { get; private set; }

        public OnlineEZSystem System { get; private set; }

        public List<string> Changes { get; } = new List<string>();

        public void Dispose()
        {
            System.Close();
            StandIn.Stop();
        }
    }

    /// <summary>
    /// The model's online system against the stand-in controllers.
    /// </summary>
    public class OnlineModelTests : IClassFixture<OnlineSystemFixture>
    {
        private readonly OnlineSystemFixture fixture;

        public OnlineModelTests(OnlineSystemFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// ModelService attaches its device handlers when progress reaches 100, so the devices
        /// must be in place before that.
        /// </summary>
        [Fact]
        public void RefreshDevicesFindsControllersBeforeReportingComplete()
        {
            IEZSystem system = fixture.System;

            Assert.True(system.IsConnected);
            Assert.True(system.IsOnline);
            Assert.Equal(new[] { 1, 2 }, system.Devices.Select(d => d.Zone));
            Assert.Equal("Controller 2", system.Devices[1].Description);
            Assert.Equal("PM3R1CA-AAAAAAA", system.Devices[1].PartNumber);
            // Compares first occurrences: the Devices change must come before progress reaches
            // 100. The very last recorded change must be AllDevicesReady.
            Assert.True(fixture.Changes.IndexOf("Devices") < fixture.Changes.IndexOf("RefreshDevicesPercentComplete 100"));
            Assert.Equal("AllDevicesReady", fixture.Changes.Last());
        }

        [Fact]
        public void WrittenValuesAreReadBackFromTheController()
        {
            IDevice device = fixture.System.Devices[0];
            IMember setpoint = device.Feature(7, 1).Member(1);
            List<string> changed = new List<string>();
            setpoint.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // Both writes are made before either feature is reloaded. Load(true) then fetches each
            // feature again, so the values asserted below are the ones read back.
            setpoint.ValueAsNumber = 250.5;
            device.Feature(4, 2).Member(6).ValueAsCmi = new Cmi(4, 3, 2);
            device.Feature(7, 1).Load(true);
            device.Feature(4, 2).Load(true);

            Assert.Equal(MemberType.Value, setpoint.Type);
            Assert.Equal(250.5, device.Feature(7, 1).Member(1).ValueAsNumber);
            // A Cmi prints its three parts in brackets, so Cmi(4, 3, 2) reads back as "[4, 3, 2]".
            Assert.Equal("[4, 3, 2]", device.Feature(4, 2).Member(6).ValueAsCmi.ToString());
            // The handler was attached before the write, so the write or the reload must have
            // raised ValueAsNumber on this member.
            Assert.Contains("ValueAsNumber", changed);
        }

        [Fact]
        public void ResetCompletesWhenTheControllerAnswersAgain()
        {
            IEZSystem system = fixture.System;
            IDevice device = system.Devices[1];
            DeviceIdentifier completed = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // The handler only stores the identifier and signals, and the assertions run on the
            // test thread after the wait.
            system.ResetComplete += (sender, args) => { completed = args as DeviceIdentifier; done.Set(); };

            system.Reset(device.ProductType, device.Zone);

            // Right after Reset the device is already marked not ready. It is expected to be ready
            // again once ResetComplete arrives, which the test waits up to 5 s for.
            Assert.False(device.IsDeviceReady);
            Assert.True(done.WaitOne(5000));
            Assert.Equal(2, completed.Zone);
            Assert.True(device.IsDeviceReady);
        }
    }

    /// <summary>
    /// The model's offline system and its rules.
    /// </summary>
    public class ModelTests
    {
        private const string SystemFile =
            "<System>" +
            "<File Type=\"SYSTEM_EXPORT\" Version=\"3\" />" +
            "<Device Zone=\"3\" PartNumber=\"PM6C1CA-AAAAAAA\" Firmware=\"A\">" +
            "<WatbusAttributes><ClassId>1</ClassId><Instance>1</Instance><MemberId>11</MemberId><NameId>267</NameId><Representation>NullTerminatedString</Representation><ValueAsString>Oven</ValueAsString><MaxLongValue>31</MaxLongValue><Active>1</Active><Access>3</Access></WatbusAttributes>" +
            "<WatbusAttributes><ClassId>4</ClassId><Instance>1</Instance><MemberId>1</MemberId><NameId>1025</NameId><Representation>FloatingPoint</Representation><ValueAsFloat>77.24</ValueAsFloat><MaxFloatValue>2500</MaxFloatValue><MinFloatValue>-328</MinFloatValue><Active>1</Active><Access>1</Access><Presentation>1</Presentation></WatbusAttributes>" +
            "<WatbusAttributes><ClassId>4</ClassId><Instance>1</Instance><MemberId>2</MemberId><NameId>1026</NameId><Representation>EnumeratedList</Representation><ValueAsLong>95</ValueAsLong><Active>1</Active><Access>3</Access><EnumerationList><int>11</int><int>95</int></EnumerationList></WatbusAttributes>" +
            "<WatbusAttributes><ClassId>4</ClassId><Instance>1</Instance><MemberId>3</MemberId><NameId>1027</NameId><Representation>EnumeratedList</Representation><ValueAsLong>2</ValueAsLong><MaxLongValue>4</MaxLongValue><MinLongValue>1</MinLongValue><Active>1</Active><Access>3</Access></WatbusAttributes>" +
            "<WatbusAttributes><ClassId>4</ClassId><Instance>1</Instance><MemberId>4</MemberId><NameId>1028</NameId><Representation>Signed16Bit</Representation><ValueAsLong>0</ValueAsLong><MaxLongValue>9999</MaxLongValue><MinLongValue>-1999</MinLongValue><Active>1</Active><Access>3</Access></WatbusAttributes>" +
            "</Device>" +
            "</System>";

        [Fact]
        public void OfflineSystemBuildsDevicesFromSystemFileAndKeepsWrites()
        {
            // The file name without its extension becomes the system's description, as asserted
            // below.
            string path = Path.Combine(Path.GetTempPath(), "ModelTests Oven line.wsi");
            File.WriteAllText(path, SystemFile);
            try
            {
                IEZSystem system = new OfflineEZSystem(path, XDocument.Load(path));
                IDevice device = system.Devices.Single();
                IFeature feature = device.Feature(4, 1);

                // Member 4 is Signed16Bit, so writing 2.5 is expected to read back as 3 after the
                // reload.
                feature.Member(4).ValueAsNumber = 2.5;
                feature.Load(true);

                Assert.Equal("ModelTests Oven line", system.Description);
                Assert.False(system.IsConnected);
                Assert.Equal(3, device.Zone);
                Assert.Equal("Oven", device.Description);
                // Class 1 holds the name member (member 11, "Oven"), and class 4 holds the rest.
                Assert.Equal(new[] { 1, 4 }, device.Classes);
                // The file holds 77.24, and the member reports 77.2.
                Assert.Equal(77.2, feature.Member(1).ValueAsNumber);
                // Member 2 carries an EnumerationList and is typed Enum. Member 3 is also
                // EnumeratedList but has only a 1-to-4 range and no list, and is typed Indirect.
                Assert.Equal(new[] { MemberType.Value, MemberType.Enum, MemberType.Indirect, MemberType.Value }, feature.Members.Select(m => m.Type).ToArray());
                Assert.Equal(3, feature.Member(4).ValueAsNumber);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void NumberFormatterRoundsHalvesAwayFromZero()
        {
            // The expected text is made with the same "0.0" format, so the decimal separator
            // follows the current culture on both sides. 1.25 is exact in binary, so this is a
            // true half: rounding away from zero gives 1.3 where rounding to even would give 1.2,
            // and -1.25 gives -1.3.
            Assert.Equal(1.3.ToString("0.0"), NumberFormatter.FormatValueToString(1.25, NumberPrecision.Tenths));
            Assert.Equal((-1.3).ToString("0.0"), NumberFormatter.FormatValueToString(-1.25, NumberPrecision.Tenths));
        }

        [Fact]
        public void ExponentialPrecisionKeepsFourSignificantDigits()
        {
            // Kept to four significant digits, 123456 becomes 1234 followed by 56. The dropped 56
            // rounds the fourth digit up, giving 123500.
            Assert.Equal(123500, NumberFormatter.FormatValue(123456, NumberPrecision.Exponential));
        }
    }
}
