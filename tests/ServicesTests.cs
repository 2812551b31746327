using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DeviceStandIn;
using InfrastructureExample;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Logging;
using Talvevan.EZZone.Model;
using Talvevan.EZZone.UI.Infrastructure.Events;
using Talvevan.EZZone.UI.Infrastructure.Exceptions;
using Talvevan.EZZone.UI.Infrastructure.Services;
using Talvevan.EZZone.Watbus;
using Talvevan.EZZone.Watbus.Connection;
using Unity;
using Xunit;

namespace TalvevanEZZone.Tests
{
    /// <summary>
    /// The shell's services with the stand-in controllers scanned once by the model service
    /// (about 20 s, as in OnlineSystemFixture).
    /// </summary>
    public class ScannedSystemFixture : IDisposable
    {
        /// <summary>
        /// ScanForOnlineSystems has its systems in place on return, since OnlineSystems is read
        /// right after it. Single fails the whole fixture if the scan found no system or more than
        /// one.
        /// </summary>
        public ScannedSystemFixture()
        {
            StandIn = new StandInBus(0);
            StandIn.Start();
            Container = Shell.Create();
            ModelService = Container.Resolve<IModelService>();
            // Attached before the scan, so the scan's own completion is counted. The scanned tests
            // expect the count to stay at one.
            ModelService.ScanCompleted += (sender, e) => ScanCompletedCount++;
            ModelService.ScanForOnlineSystems(new List<WatbusLocation> { new WatbusLocation(InterfaceType.Ethernet, "127.0.0.1:" + StandIn.Port, "Ethernet", "Ethernet test", "") });
            // Every test in the class reads this system, so the writes and exports they make act
            // on the same controllers.
            Scanned = ModelService.OnlineSystems.Single();
        }

        public StandInBus StandIn { get; private set; }

        public IUnityContainer Container { get; private set; }

        public IModelService ModelService { get; private set; }

        public IEZSystem Scanned { get; private set; }

        public int ScanCompletedCount { get; private set; }

        public void Dispose()
        {
            ModelService.CloseOnlineSystems();
            StandIn.Stop();
        }
    }

    /// <summary>
    /// The shell's services at work on a scanned system. A console shell has no
    /// synchronization context, so UI-thread subscribers run at once; the tests run the same way.
    /// </summary>
    public class ScannedSystemServicesTests : IClassFixture<ScannedSystemFixture>
    {
        private readonly ScannedSystemFixture fixture;

        public ScannedSystemServicesTests(ScannedSystemFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// A location where nothing listens fails the scan and adds no system.
        /// </summary>
        [Fact]
        public void ScanFindsTheControllersAndReportsCompletion()
        {
            // Nothing listens on port 1 here, so this location cannot be opened.
            WatbusLocation silent = new WatbusLocation(InterfaceType.Ethernet, "127.0.0.1:1", "Ethernet", "Ethernet silent", "");
            // The failed scan throws and raises no ScanCompleted: the count stays at the one from
            // the fixture's scan. OnlineSystems still holds only the scanned system.
            Assert.Throws<ModelServiceException>(() => fixture.ModelService.ScanForOnlineSystems(new List<WatbusLocation> { silent }));

            Assert.Equal(1, fixture.ScanCompletedCount);
            Assert.Equal(new[] { fixture.Scanned }, fixture.ModelService.OnlineSystems);
            Assert.True(fixture.Scanned.IsConnected);
            Assert.Equal(new[] { 1, 2 }, fixture.Scanned.Devices.Select(d => d.Zone));
        }

        [Fact]
        public void SavedSystemImageOpensAsOfflineSystem()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            // Subscribed before the export, so the export's result message is caught.
            List<string> messages = ServicesTests.Messages(fixture.Container);
            IEZSystem online = fixture.Scanned;
            // The export writes to this location, and the file name without extension later
            // becomes the offline system's description.
            online.ExportFileLocation = Path.Combine(Path.GetTempPath(), "ServicesTests line.wsi");
            try
            {
                // The test does not assume the export is done on return. It waits up to 10 s for
                // the result message before reading the file.
                fixture.Container.Resolve<ISystemImageService>().ExportSystemImage(online, true);
                Assert.True(SpinWait.SpinUntil(() => messages.Count > 0, 10000));
                // The offline copy is opened from the exported file and compared with the live
                // system. Device descriptions, one number and one list of numbers must survive the
                // round trip.
                fixture.ModelService.LoadOfflineSystem(online.ExportFileLocation);

                IEZSystem offline = fixture.ModelService.OfflineSystems.Single();
                Assert.Equal(new[] { "eTEXT_SYSTEM_IMAGE_SAVED" }, messages);
                Assert.Equal("ServicesTests line", offline.Description);
                Assert.Equal(online.Devices.Select(d => d.FullDescription), offline.Devices.Select(d => d.FullDescription));
                Assert.Equal(online.Devices[0].Feature(7, 1).Member(1).ValueAsNumber, offline.Devices[0].Feature(7, 1).Member(1).ValueAsNumber);
                Assert.Equal(online.Devices[1].Feature(4, 2).Member(7).ValueAsListOfNumbers, offline.Devices[1].Feature(4, 2).Member(7).ValueAsListOfNumbers);
                // Closed so that the model service shared through the fixture holds no offline
                // system afterwards.
                fixture.ModelService.CloseOfflineSystem(offline);

                // This folder does not exist, so the export fails. The failure comes back as a
                // second message rather than an exception here.
                online.ExportFileLocation = Path.Combine(Path.GetTempPath(), "ServicesTests missing", "line.wsi");
                fixture.Container.Resolve<ISystemImageService>().ExportSystemImage(online, true);
                Assert.True(SpinWait.SpinUntil(() => messages.Count > 1, 10000));
                Assert.Equal(new[] { "eTEXT_SYSTEM_IMAGE_SAVED", "eTEXT_ERROR_SAVING_SYSTEM_IMAGE" }, messages);
            }
            finally
            {
                // Only the first export wrote a file, because the second path's folder never
                // existed.
                File.Delete(Path.Combine(Path.GetTempPath(), "ServicesTests line.wsi"));
            }
        }

        /// <summary>
        /// A second location is opened as the scan opens one, without the scan's discovery.
        /// </summary>
        [Fact]
        public void ClosingSystemsByLocationRaisesSystemsClosed()
        {
            StandInBus other = new StandInBus(0);
            other.Start();
            WatbusLocation location = new WatbusLocation(InterfaceType.Ethernet, "127.0.0.1:" + other.Port, "Ethernet", "Ethernet other", "");
            IEZSystem system = new OnlineEZSystem(location);
            ManualResetEvent closed = new ManualResetEvent(false);
            // Added straight to OnlineSystems with no scan and no discovery, so only its location
            // matches the list given to CloseOnlineSystems.
            fixture.ModelService.OnlineSystems.Add(system);
            fixture.ModelService.SystemsClosed += (sender, e) => closed.Set();
            try
            {
                // The test waits up to 3 s for SystemsClosed rather than assuming it was raised
                // before the call returned.
                fixture.ModelService.CloseOnlineSystems(new List<WatbusLocation> { location });

                Assert.True(closed.WaitOne(3000));
                Assert.False(system.IsConnected);
                Assert.True(fixture.Scanned.IsConnected);
            }
            finally
            {
                // Removed from the shared list so the fixture's final close and the other tests
                // see only the scanned system.
                fixture.ModelService.OnlineSystems.Remove(system);
                other.Stop();
            }
        }
    }

    /// <summary>
    /// The shell's services on offline systems and files, and the rules they rest on.
    /// </summary>
    public class ServicesTests
    {
        /// <summary>
        /// A one-device image: class 1 member 11 holds the description "Oven", and class 7 instance
        /// 1 member 1 holds a floating-point 212.
        /// </summary>
        private const string SystemFile =
            "<System>" +
            "<File Type=\"SYSTEM_EXPORT\" Version=\"3\" />" +
            "<Device Zone=\"3\" PartNumber=\"PM6C1CA-AAAAAAA\" Firmware=\"A\">" +
            "<WatbusAttributes><ClassId>1</ClassId><Instance>1</Instance><MemberId>11</MemberId><NameId>267</NameId><Representation>NullTerminatedString</Representation><ValueAsString>Oven</ValueAsString><MaxLongValue>31</MaxLongValue><Active>1</Active><Access>3</Access></WatbusAttributes>" +
            "<WatbusAttributes><ClassId>7</ClassId><Instance>1</Instance><MemberId>1</MemberId><NameId>1793</NameId><Representation>FloatingPoint</Representation><ValueAsFloat>212</ValueAsFloat><MaxFloatValue>1500</MaxFloatValue><MinFloatValue>32</MinFloatValue><Active>1</Active><Access>3</Access><Presentation>1</Presentation></WatbusAttributes>" +
            "</Device>" +
            "</System>";

        /// <summary>
        /// Two members of one class 122 instance, filled by string.Format: {0} is the instance, {1}
        /// the value of member 2 and {2} the name in member 4. In the tests below, an instance with
        /// 0 and an empty name is not listed among the controller's Profiles.
        /// </summary>
        private const string ProfileMembers =
            "<WatbusAttributes><ClassId>122</ClassId><Instance>{0}</Instance><MemberId>2</MemberId><Representation>Unsigned8Bit</Representation><ValueAsLong>{1}</ValueAsLong><MaxLongValue>40</MaxLongValue><Active>1</Active><Access>3</Access></WatbusAttributes>" +
            "<WatbusAttributes><ClassId>122</ClassId><Instance>{0}</Instance><MemberId>4</MemberId><Representation>NullTerminatedString</Representation><ValueAsString>{2}</ValueAsString><MaxLongValue>20</MaxLongValue><Active>1</Active><Access>3</Access></WatbusAttributes>";

        /// <summary>
        /// A shared temp path. Tests that write it delete it in finally, and some only pass it as
        /// an offline system's path without writing it.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "ServicesTests.wsi");

        /// <summary>
        /// Collects the texts of the messages published from now on.
        /// </summary>
        internal static List<string> Messages(IUnityContainer container)
        {
            // The lock guards the list because publishers may run on other threads while callers
            // poll Count.
            List<string> messages = new List<string>();
            container.Resolve<IEventAggregator>().GetEvent<MessageEvent>().Subscribe(message => { lock (messages) { messages.Add(message.Message); } });
            return messages;
        }

        [Fact]
        public void DuplicatedProfileTakesTheNextIdAndAPrefixedName()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            IUnityContainer container = Shell.Create();
            List<string> messages = Messages(container);
            // Instance 1 has id 1 and the name Ramp, and instance 2 has id 0 and no name.
            // Duplicating Ramp should fill instance 2 with the next id, 2, and the name "Copy of
            // Ramp".
            string device = "<Device Zone=\"1\" PartNumber=\"PM6C1CA-AAAAAAA\" Firmware=\"A\">" + string.Format(ProfileMembers, 1, 1, "Ramp") + string.Format(ProfileMembers, 2, 0, "") + "</Device>";
            IEZSystem system = new OfflineEZSystem(path, XDocument.Parse("<System>" + device + "</System>"));
            IDevice controller = system.Devices.Single();

            // Profiles.Single() confirms that instance 2 is not yet listed as a profile.
            container.Resolve<ISystemImageService>().DuplicateProfile(system, controller.Profiles.Single());

            Assert.True(SpinWait.SpinUntil(() => messages.Count > 0, 10000));
            Assert.Equal(new[] { "eTEXT_PROFILE_DUPLICATED" }, messages);
            Assert.Equal(new[] { "Ramp", "Copy of Ramp" }, controller.Profiles.Select(p => p.Name));
            Assert.Equal(2, controller.Feature(122, 2).Member(2).ValueAsNumber);
        }

        /// <summary>
        /// The free profile lacks a member the source has: that write fails and is reported.
        /// </summary>
        [Fact]
        public void DuplicatedProfileReportsAWriteThatFails()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            IUnityContainer container = Shell.Create();
            List<string> messages = Messages(container);
            // Member 5 exists only in instance 1, so copying it into instance 2 has no member to
            // write to.
            string step = "<WatbusAttributes><ClassId>122</ClassId><Instance>1</Instance><MemberId>5</MemberId><Representation>Unsigned8Bit</Representation><ValueAsLong>3</ValueAsLong><MaxLongValue>40</MaxLongValue><Active>1</Active><Access>3</Access></WatbusAttributes>";
            string device = "<Device Zone=\"1\" PartNumber=\"PM6C1CA-AAAAAAA\" Firmware=\"A\">" + string.Format(ProfileMembers, 1, 1, "Ramp") + step + string.Format(ProfileMembers, 2, 0, "") + "</Device>";
            IEZSystem system = new OfflineEZSystem(path, XDocument.Parse("<System>" + device + "</System>"));
            IDevice controller = system.Devices.Single();

            container.Resolve<ISystemImageService>().DuplicateProfile(system, controller.Profiles.Single());

            Assert.True(SpinWait.SpinUntil(() => messages.Count > 0, 10000));
            // The failure arrives as one message: the duplication error text and the import error
            // text joined by three newlines.
            Assert.Equal(new[] { "eTEXT_ERROR_DUPLICATING_PROFILE\n\n\neTEXT_PARAMETER_IMPORT_ERROR" }, messages);
        }

        [Fact]
        public void ClosingAnOfflineSystemForgetsItsDocument()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            IModelService model = Shell.Create().Resolve<IModelService>();
            File.WriteAllText(path, SystemFile);
            try
            {
                model.LoadOfflineSystem(path);
                IEZSystem offline = model.OfflineSystems.Single();
                // The description is read from class 1 member 11, "Oven".
                Assert.Equal("Oven", offline.Devices.Single().Description);

                model.CloseOfflineSystem(offline);

                Assert.Empty(model.OfflineSystems);
                // Closing removes the system from both OfflineSystems and LoadedOfflineSystems.
                Assert.Empty(model.LoadedOfflineSystems);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The older configurator format names its devices Config; they are converted first.
        /// </summary>
        [Fact]
        public void ConfiguratorFileOpensAsOfflineSystem()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            IModelService model = Shell.Create().Resolve<IModelService>();
            // Replace renames only the Device element tags, since "Device" appears nowhere else in
            // SystemFile.
            File.WriteAllText(path, SystemFile.Replace("Device", "Config"));
            try
            {
                model.LoadOfflineSystem(path);

                // FullDescription joins zone, description and part number, as in "3: Oven
                // (PM6C1CA-AAAAAAA)".
                Assert.Equal("3: Oven (PM6C1CA-AAAAAAA)", model.OfflineSystems.Single().Devices.Single().FullDescription);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A file that cannot be read, or XML that holds no system image, gives the open error, and
        /// the next file opens once.
        /// </summary>
        [Fact]
        public void OfflineFileThatIsNotASystemImageIsRefused()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            IUnityContainer container = Shell.Create();
            List<string> messages = Messages(container);
            IModelService model = container.Resolve<IModelService>();
            string notAnImage = Path.Combine(Path.GetTempPath(), "ServicesTests note.wsi");
            string recipe = Path.Combine(Path.GetTempPath(), "ServicesTests recipe.wsi");
            // The plain text does not parse as XML. The recipe does parse, but holds no system
            // image.
            File.WriteAllText(notAnImage, "not a system image");
            File.WriteAllText(recipe, "<Recipe><Step Name=\"Ramp\" /><Step Name=\"Soak\" /></Recipe>");
            File.WriteAllText(path, SystemFile);
            try
            {
                model.LoadOfflineSystem(notAnImage);
                model.LoadOfflineSystem(recipe);
                // Both files are refused with the same message and add no system.
                Assert.Equal(new[] { "eTEXT_ERROR_OPENING_SYSTEM_IMAGE", "eTEXT_ERROR_OPENING_SYSTEM_IMAGE" }, messages);
                Assert.Empty(model.OfflineSystems);

                model.LoadOfflineSystem(path);
                Assert.Single(model.OfflineSystems);
                // Opening a valid image adds one system and publishes no message, so the count
                // stays at two.
                Assert.Equal(2, messages.Count);
            }
            finally
            {
                File.Delete(notAnImage);
                File.Delete(recipe);
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FileFormatRoundTripsAndSettingIsKept(bool saveXmlFormat)
        {
            IUnityContainer container = Shell.Create();
            UserSettings settings = container.Resolve<IUserSettingsService>().Settings;
            FileService files = container.Resolve<FileService>();
            XDocument system = XDocument.Parse(SystemFile);
            // Set before the export, since the test expects ExportConfigToFile to pick its format
            // from this setting.
            settings.SaveXMLFormat = saveXmlFormat;
            try
            {
                files.ExportConfigToFile(system, path);

                // Only the XML format starts with an XML declaration. Either format must read
                // back, through GetConfigFromFile, to a root equal to the one written.
                Assert.Equal(saveXmlFormat, File.ReadAllText(path).StartsWith("<?xml"));
                Assert.True(XNode.DeepEquals(system.Root, files.GetConfigFromFile(path).Root));
                // A new UserSettingsService, outside the container, sees the value, so the setting
                // is stored beyond this instance.
                Assert.Equal(saveXmlFormat, new UserSettingsService().Settings.SaveXMLFormat);
            }
            finally
            {
                // Set back to false whichever case ran, so later containers start from the value
                // the false case leaves.
                settings.SaveXMLFormat = false;
                File.Delete(path);
            }
        }

        /// <summary>
        /// The file's device is in the system's zone; its part number differs from the device's
        /// after the dash (the device's mask lets it: the user is asked, and declines) or before it
        /// (refused). Either way the device polls again.
        /// </summary>
        [Theory]
        [InlineData("PM6C1CA-AAAAAAB", "eTEXT_IMPORT_WARNING_MESSAGE")]
        [InlineData("PM6C2CA-AAAAAAA", "eTEXT_NO_MATCHING_DEVICES")]
        public void ImportAsksOrRefusesByPartNumber(string filePartNumber, string expected)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            IUnityContainer container = Shell.Create();
            List<string> messages = Messages(container);
            IEventAggregator events = container.Resolve<IEventAggregator>();
            object extra = null;
            // A second subscriber keeps the Extra of the latest message, which the completion
            // payload has to carry back.
            events.GetEvent<MessageEvent>().Subscribe(m => extra = m.Extra);
            IEZSystem target = new OfflineEZSystem("Target.wsi", XDocument.Parse(SystemFile));
            // The target's device keeps zone 3 and part number PM6C1CA-AAAAAAA, and the file
            // changes only its part number. The first case changes the last character after the
            // dash, and the second a character before it.
            File.WriteAllText(path, SystemFile.Replace("PM6C1CA-AAAAAAA", filePartNumber));
            try
            {
                container.Resolve<ISystemImageService>().ImportSystemImage(target, path);
                // Publishing completion with false declines the question. In the refused case the
                // payload carries whatever Extra the refusal message had, and the device must
                // resume polling either way.
                events.GetEvent<MessageCompletionEvent>().Publish(new MessageCompletionPayload(false, extra));

                Assert.Equal(new[] { expected }, messages);
                // PauseSubscriptionThread is false again, so polling resumed once the import
                // ended.
                Assert.False(target.Devices.Single().PauseSubscriptionThread);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A file that cannot be read gives the open error, and the next file is checked once.
        /// </summary>
        [Fact]
        public void ImportOfAFileThatIsNotASystemImageIsRefused()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            IUnityContainer container = Shell.Create();
            List<string> messages = Messages(container);
            IEZSystem target = new OfflineEZSystem("Target.wsi", XDocument.Parse(SystemFile));
            string notAnImage = Path.Combine(Path.GetTempPath(), "ServicesTests note.wsi");
            File.WriteAllText(notAnImage, "not a system image");
            File.WriteAllText(path, SystemFile.Replace("PM6C1CA-AAAAAAA", "PM6C1CA-AAAAAAB"));
            try
            {
                container.Resolve<ISystemImageService>().ImportSystemImage(target, notAnImage);
                container.Resolve<ISystemImageService>().ImportSystemImage(target, path);

                // The unreadable file gives the open error. The valid file that follows gives
                // exactly one warning, not two.
                Assert.Equal(new[] { "eTEXT_ERROR_OPENING_SYSTEM_IMAGE", "eTEXT_IMPORT_WARNING_MESSAGE" }, messages);
            }
            finally
            {
                File.Delete(notAnImage);
                File.Delete(path);
            }
        }

        /// <summary>
        /// ModelService.ResetDevice names a WPF view model and cannot run under Mono.
        /// </summary>
        [Fact]
        public void RegisteringADeviceToResetSetsTheResetState()
        {
            IModelService model = Shell.Create().Resolve<IModelService>();
            IDevice device = new OfflineEZSystem(path, XDocument.Parse(SystemFile)).Devices.Single();

            // Registering one device moves the state to ResetNeeded. Unregistering that same
            // device returns it to NotStarted.
            model.RegisterDeviceToReset(device);
            Assert.Equal(ResetState.ResetNeeded, model.DeviceResetState);
            Assert.True(model.IsDeviceResetRequired);
            model.UnRegisterDeviceToReset(device);

            Assert.Equal(ResetState.NotStarted, model.DeviceResetState);
            Assert.False(model.IsDeviceResetRequired);
        }

        [Fact]
        public void LoggerWritesPrismAndModelMessagesToOneLog()
        {
            MemoryAppender appender = new MemoryAppender();
            // BasicConfigurator adds the memory appender to the root logger, so entries from both
            // loggers land in it.
            BasicConfigurator.Configure(appender);
            try
            {
                // The Prism Exception category is expected to log as ERROR, and the model's Debug
                // category as INFO.
                Shell.Create().Resolve<ILoggerFacade>().Log("prism entry", Category.Exception, Priority.High);
                Model.Logger.Log("model entry", LoggerCategory.Debug);

                // Filtering on the " entry" suffix ignores anything else logged while the
                // container starts.
                Assert.Equal(new[] { "ERROR prism entry", "INFO model entry" }, appender.GetEvents().Where(e => e.RenderedMessage.EndsWith(" entry")).Select(e => e.Level + " " + e.RenderedMessage));
            }
            finally
            {
                ((Hierarchy)LogManager.GetRepository()).Root.RemoveAppender(appender);
            }
        }

        /// <summary>
        /// Log files created more than 30 days ago are deleted as the service starts, but not the
        /// one the appender writes to.
        /// </summary>
        [Fact]
        public void LoggerDeletesOldLogsButKeepsTheActiveOne()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ServicesTests logs");
            string old = Path.Combine(folder, "old.log");
            RollingFileAppender appender = new RollingFileAppender { File = Path.Combine(folder, "active.log"), Layout = new PatternLayout("%message%newline") };
            // Activating the appender opens active.log, which creates the folder that old.log is
            // written into next.
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
            File.WriteAllText(old, "old entry");
            // Both files get a last write time 40 days back. The service must delete old.log and
            // still leave the appender's file in place.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-40));
            File.SetLastWriteTime(appender.File, DateTime.Now.AddDays(-40));
            try
            {
                // Resolving ILoggerFacade starts the service, which is when the old logs go. The
                // new entry then shows the active file is still written.
                Shell.Create().Resolve<ILoggerFacade>().Log("new entry", Category.Info, Priority.None);

                Assert.False(File.Exists(old));
                Assert.Contains("new entry", File.ReadAllText(appender.File));
            }
            finally
            {
                ((Hierarchy)LogManager.GetRepository()).Root.RemoveAppender(appender);
                // Closed before the folder is deleted, so the active file is released.
                appender.Close();
                Directory.Delete(folder, true);
            }
        }
    }
}
