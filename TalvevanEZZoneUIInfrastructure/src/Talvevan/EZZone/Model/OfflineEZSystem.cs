namespace Talvevan.EZZone.Model
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    using Talvevan.EZZone.Model.Utility;
    using Talvevan.EZZone.UI.Infrastructure.Services;
    using Talvevan.EZZone.Watbus;

    /// <summary>
    /// The devices of a system file: each Device element (attributes Zone, PartNumber, Firmware)
    /// with its members as serialized WatbusAttributes elements.
    /// </summary>
    public class OfflineEZSystem : EZSystemBase
    {
        #region Fields

        /// <summary>
        /// The device manager member holding the device's name.
        /// </summary>
        private const int DEVICE_NAME = 11;

        private static readonly XmlSerializer AttributesSerializer = new XmlSerializer(typeof(WatbusAttributes));

        private readonly XDocument config;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineEZSystem"/> class from a system file.
        /// </summary>
        /// <param name="fileLocation">The file; its name without extension is the description.</param>
        /// <param name="config">The file's XML.</param>
        /// <exception cref="InvalidDataException">The XML holds no system image: its File element
        /// is of another type, or it has neither a File element nor a Device element.</exception>
        public OfflineEZSystem(string fileLocation, XDocument config)
        {
            XElement file = config.Descendants("File").FirstOrDefault();
            if (file == null ? !config.Descendants("Device").Any() : (string)file.Attribute("Type") != SystemImageService.SYSTEM_EXPORT)
            {
                throw new InvalidDataException(fileLocation + " holds no system image");
            }

            this.config = config;
            this.Description = Path.GetFileNameWithoutExtension(fileLocation);
            this.ExportFileLocation = fileLocation;
            this.RefreshDevices();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Builds the devices from the file again; what was written to them is dropped.
        /// </summary>
        public override void RefreshDevices()
        {
            this.RefreshDevicesPercentComplete = 0;
            List<IDevice> found = new List<IDevice>();
            foreach (XElement element in this.config.Descendants("Device"))
            {
                List<WatbusAttributes> image = element.Descendants("WatbusAttributes").Select(a => (WatbusAttributes)AttributesSerializer.Deserialize(a.CreateReader())).ToList();
                WatbusAttributes name = image.FirstOrDefault(a => a.ClassId == DeviceClassIDs.DEVICE_MANAGER && a.Instance == 1 && a.MemberId == DEVICE_NAME);
                string partNumber = element.Attribute("PartNumber").Value;
                found.Add(new Device(this, DeviceType.Controller, int.Parse(element.Attribute("Zone").Value), partNumber, element.Attribute("Firmware").Value, name != null ? name.ValueAsString : partNumber, image));
            }

            this.Devices = found;
            this.RefreshDevicesPercentComplete = 100;
            this.NotifyPropertyChanged("AllDevicesReady");
        }

        #endregion Methods
    }
}
