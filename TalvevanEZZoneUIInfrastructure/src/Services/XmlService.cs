namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    using Talvevan.EZZone.Model;
    using Talvevan.EZZone.Model.Profiles;
    using Talvevan.EZZone.Model.Utility;
    using Talvevan.EZZone.Watbus;

    /// <summary>
    /// Makes and reads the XML of system images and profiles: a File element (Type, Version,
    /// Composer), then one Device element (Zone, PartNumber, Firmware) per device holding its
    /// members' attributes as serialized <see cref="WatbusAttributes"/> elements.
    /// </summary>
    public class XmlService : ServiceBase, IXmlService
    {
        #region Fields

        /// <summary>
        /// Access attribute bit that allows writing; only such members are taken from a file.
        /// </summary>
        private const int ACCESS_WRITE = 0x02;

        private static readonly XmlSerializer AttributesSerializer = new XmlSerializer(typeof(WatbusAttributes));

        private string progressLabel;
        private string completionMessage;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets a value indicating whether a document is being made. It is not announced through
        /// PropertyChanged: the services calling this one are already in a run of their own.
        /// </summary>
        public bool ExportOrImportInProgress { get; private set; }

        /// <summary>
        /// Gets the progress label: the step and the device being worked on.
        /// </summary>
        public string ProgressLabel
        {
            get
            {
                return this.progressLabel;
            }

            private set
            {
                this.progressLabel = value;
                this.NotifyPropertyChanged("ProgressLabel");
            }
        }

        /// <summary>
        /// Gets the completion message: what could not be taken from a document.
        /// </summary>
        public string CompletionMessage
        {
            get
            {
                return this.completionMessage;
            }

            private set
            {
                this.completionMessage = value;
                this.NotifyPropertyChanged("CompletionMessage");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a converted configurator document names no zone
        /// for a device, so the user must choose it.
        /// </summary>
        public bool NeedZoneFromUser { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates the document of a profile: a PROFILE_EXPORT File element and the profile's
        /// device with the members of the profile's instance.
        /// </summary>
        /// <param name="profileToSerialize">The profile to serialize.</param>
        /// <param name="displayProgressMessage">A value indicating whether the progress label is set.</param>
        /// <returns>The profile's document.</returns>
        public XDocument CreateSerializedProfile(IProfile profileToSerialize, bool displayProgressMessage)
        {
            IDevice device = profileToSerialize.Device;
            if (displayProgressMessage)
            {
                this.ProgressLabel = string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_RETRIEVING_PROFILES"), device.FullDescription);
            }

            // The coordinator lists the profiles in the order of the instances whose profile id is not 0.
            List<int> inUse = device.Instances(device.ProfileClass).Where(i => device.Feature(device.ProfileClass, i).Member(DeviceClassIDs.PROFILE_ID).ValueAsNumber != 0).ToList();
            IFeature feature = device.Feature(device.ProfileClass, inUse[profileToSerialize.Coordinator.Profiles.IndexOf(profileToSerialize)]);
            this.ExportOrImportInProgress = true;
            feature.Load(false);
            XDocument profile = new XDocument(new XElement("Profile", this.CreateFileElement(SystemImageService.PROFILE_EXPORT), this.CreateDeviceElement(device, new[] { feature })));
            this.ExportOrImportInProgress = false;
            return profile;
        }

        /// <summary>
        /// Creates the document of a system: a SYSTEM_EXPORT File element and every device with
        /// the members of its classes, the classes a full read leaves out excepted.
        /// </summary>
        /// <param name="systemToSerialize">The system to serialize.</param>
        /// <returns>The system's document.</returns>
        public XDocument CreateSerializedSystem(IEZSystem systemToSerialize)
        {
            this.ExportOrImportInProgress = true;
            XElement system = new XElement("System", this.CreateFileElement(SystemImageService.SYSTEM_EXPORT));
            foreach (IDevice device in systemToSerialize.Devices)
            {
                this.ProgressLabel = string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_PREP_SYSTEM_IMAGE"), device.FullDescription);
                system.Add(this.CreateDeviceElement(device, device.Classes.Except(DeviceClassIDs.CLASSES_TO_IGNORE).SelectMany(c => device.Instances(c).Select(i => device.Feature(c, i)))));
            }

            this.ExportOrImportInProgress = false;
            return new XDocument(system);
        }

        /// <summary>
        /// Puts the prefix before the profile's name (member 4) in a copy of the document.
        /// </summary>
        /// <param name="sourceXDocument">The profile's document.</param>
        /// <param name="prefix">The prefix to add to the name.</param>
        /// <returns>The updated copy.</returns>
        public XDocument UpdateProfileNameAndPassword(XDocument sourceXDocument, string prefix)
        {
            XDocument updated = new XDocument(sourceXDocument);
            XElement name = updated.Descendants("WatbusAttributes").First(a => (int)a.Element("MemberId") == DeviceClassIDs.PROFILE_NAME).Element("ValueAsString");
            name.Value = prefix + name.Value;
            return updated;
        }

        /// <summary>
        /// Serializes an object with the standard XML serializer, without namespace declarations.
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize.</param>
        /// <returns>The object's element.</returns>
        public XElement CreateXElement(object objectToSerialize)
        {
            XmlSerializerNamespaces noNamespaces = new XmlSerializerNamespaces();
            noNamespaces.Add(string.Empty, string.Empty);
            XDocument document = new XDocument();
            using (XmlWriter writer = document.CreateWriter())
            {
                new XmlSerializer(objectToSerialize.GetType()).Serialize(writer, objectToSerialize, noNamespaces);
            }

            return document.Root;
        }

        /// <summary>
        /// Parses the writable attributes of the plug-in modules (device manager instances above
        /// 1) of the file's devices that fit a device of the system.
        /// </summary>
        /// <param name="system">The system the file is loaded into.</param>
        /// <param name="xDocument">The system's document.</param>
        /// <param name="allAttributes">The selected attributes.</param>
        /// <returns>"devices": the fitting devices; "modules": each attribute with its device.</returns>
        public Dictionary<string, object> ParseModuleAttributesFromXDocument(IEZSystem system, XDocument xDocument, List<AttributeId> allAttributes)
        {
            List<IDevice> devices = new List<IDevice>();
            Dictionary<string, object> parsed = new Dictionary<string, object>();
            parsed["modules"] = this.ParseWritableAttributes(system, xDocument, devices).Where(p => IsModule(p.Key)).ToDictionary(p => p.Key, p => p.Value);
            parsed["devices"] = devices;
            return parsed;
        }

        /// <summary>
        /// Parses the writable attributes, modules excepted, of the file's devices that fit a
        /// device of the system; of the profiles, only those in use (profile id not 0).
        /// </summary>
        /// <param name="system">The system the file is loaded into.</param>
        /// <param name="xDocument">The system's document.</param>
        /// <param name="allAttributes">The selected attributes.</param>
        /// <returns>"devices": the fitting devices; "configuration" and "profile": each attribute with its device.</returns>
        public Dictionary<string, object> ParseConfigurationAttributesFromXDocument(IEZSystem system, XDocument xDocument, List<AttributeId> allAttributes)
        {
            List<IDevice> devices = new List<IDevice>();
            List<KeyValuePair<WatbusAttributes, IDevice>> attributes = this.ParseWritableAttributes(system, xDocument, devices);
            Dictionary<string, object> parsed = new Dictionary<string, object>();
            parsed["devices"] = devices;
            parsed["configuration"] = attributes.Where(p => !IsModule(p.Key) && !IsProfile(p.Key)).ToDictionary(p => p.Key, p => p.Value);
            parsed["profile"] = attributes.Where(p => IsProfile(p.Key)).ToDictionary(p => p.Key, p => p.Value);
            return parsed;
        }

        /// <summary>
        /// Parses the writable profile attributes of a profile's document, moved to the device's
        /// profile class and its first unused instance. When the device has none, the completion
        /// message says so and nothing is parsed.
        /// </summary>
        /// <param name="device">The device the profile is loaded into.</param>
        /// <param name="xDocument">The profile's document.</param>
        /// <param name="allAttributes">The selected attributes.</param>
        /// <returns>"profile": each attribute with the device.</returns>
        public Dictionary<string, object> ParseProfileAttributesFromXDocument(IDevice device, XDocument xDocument, List<AttributeId> allAttributes)
        {
            Dictionary<WatbusAttributes, IDevice> profile = new Dictionary<WatbusAttributes, IDevice>();
            int instance = device.Instances(device.ProfileClass).FirstOrDefault(i => device.Feature(device.ProfileClass, i).Member(DeviceClassIDs.PROFILE_ID).ValueAsNumber == 0);
            if (instance == 0)
            {
                this.CompletionMessage = string.Format(this.ResourceManager.GetValue("eTEXT_IMPORT_WARNING_MESSAGE_PROFILES"), device.FullDescription);
            }
            else
            {
                foreach (WatbusAttributes attributes in xDocument.Descendants("WatbusAttributes").Select(Deserialize).Where(a => IsProfile(a) && (a.Access & ACCESS_WRITE) != 0))
                {
                    attributes.ClassId = device.ProfileClass;
                    attributes.Instance = instance;
                    profile.Add(attributes, device);
                }
            }

            return new Dictionary<string, object> { { "profile", profile } };
        }

        /// <summary>
        /// Converts a version 0 or 1 document in place: a Device element lacking its part number
        /// or firmware takes them from the system's device in its zone; the File element becomes
        /// version 2.
        /// </summary>
        /// <param name="system">The system the file is loaded into.</param>
        /// <param name="xdoc">The document.</param>
        public void ConvertVersion1XDocument(IEZSystem system, XDocument xdoc)
        {
            foreach (XElement element in xdoc.Descendants("Device"))
            {
                IDevice device = system.Devices.FirstOrDefault(d => d.Zone == (int)element.Attribute("Zone"));
                if (device != null)
                {
                    element.SetAttributeValue("PartNumber", (string)element.Attribute("PartNumber") ?? device.PartNumber);
                    element.SetAttributeValue("Firmware", (string)element.Attribute("Firmware") ?? device.SoftwareRevision);
                }
            }

            foreach (XElement file in xdoc.Descendants("File"))
            {
                file.SetAttributeValue("Version", 2);
            }
        }

        /// <summary>
        /// Converts a configurator document: each Config element becomes a Device element with
        /// the same attributes and members. <see cref="NeedZoneFromUser"/> tells whether one of
        /// them names no zone.
        /// </summary>
        /// <param name="xdoc">The configurator document.</param>
        /// <returns>The converted copy.</returns>
        public XDocument ConvertConfiguratorXDocument(XDocument xdoc)
        {
            XDocument converted = new XDocument(xdoc);
            foreach (XElement config in converted.Descendants("Config"))
            {
                config.Name = "Device";
            }

            this.NeedZoneFromUser = converted.Descendants("Device").Any(d => d.Attribute("Zone") == null);
            return converted;
        }

        private static bool IsModule(WatbusAttributes attributes)
        {
            return attributes.ClassId == DeviceClassIDs.DEVICE_MANAGER && attributes.Instance > 1;
        }

        private static bool IsProfile(WatbusAttributes attributes)
        {
            return ClassTypeIDs.IDs[attributes.ClassId] == TypeOfInstance.Profile;
        }

        private static WatbusAttributes Deserialize(XElement element)
        {
            return (WatbusAttributes)AttributesSerializer.Deserialize(element.CreateReader());
        }

        private XElement CreateFileElement(string type)
        {
            return new XElement("File", new XAttribute("Type", type), new XAttribute("Version", SystemImageService.CURRENT_FILE_VERSION), new XAttribute("Composer", this.GetType().Assembly.GetName().Version));
        }

        private XElement CreateDeviceElement(IDevice device, IEnumerable<IFeature> features)
        {
            return new XElement(
                "Device",
                new XAttribute("Zone", device.Zone),
                new XAttribute("PartNumber", device.PartNumber),
                new XAttribute("Firmware", device.SoftwareRevision),
                features.SelectMany(f => f.Members).Where(m => m.Attributes != null).Select(m => this.CreateXElement(m.Attributes)));
        }

        /// <summary>
        /// Reads the writable attributes of each Device element that fits a device of the system:
        /// same zone, and a part number the device accepts. Profile instances whose profile id is
        /// 0 are not in use and left out. The fitting devices are added to devices.
        /// </summary>
        private List<KeyValuePair<WatbusAttributes, IDevice>> ParseWritableAttributes(IEZSystem system, XDocument xDocument, List<IDevice> devices)
        {
            List<KeyValuePair<WatbusAttributes, IDevice>> found = new List<KeyValuePair<WatbusAttributes, IDevice>>();
            foreach (XElement element in xDocument.Descendants("Device"))
            {
                string partNumber = element.Attribute("PartNumber").Value;
                IDevice device = system.Devices.FirstOrDefault(d => d.Zone == (int)element.Attribute("Zone") && this.PartNumberCompatible(d.PartNumber, d.PartNumberMask, partNumber) != PartNumberCompatibleState.InCompatibleNotAllowed);
                if (device != null)
                {
                    devices.Add(device);
                    List<WatbusAttributes> image = element.Descendants("WatbusAttributes").Select(Deserialize).ToList();
                    List<int> unusedProfiles = image.Where(a => IsProfile(a) && a.MemberId == DeviceClassIDs.PROFILE_ID && a.ValueAsLong == 0 && a.ValueAsFloat == 0).Select(a => a.Instance).ToList();
                    found.AddRange(image.Where(a => (a.Access & ACCESS_WRITE) != 0 && !(IsProfile(a) && unusedProfiles.Contains(a.Instance))).Select(a => new KeyValuePair<WatbusAttributes, IDevice>(a, device)));
                }
            }

            return found;
        }

        #endregion Methods
    }
}
