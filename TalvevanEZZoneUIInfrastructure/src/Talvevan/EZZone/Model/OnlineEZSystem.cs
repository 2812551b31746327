namespace Talvevan.EZZone.Model
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Talvevan.EZZone.Watbus;
    using Talvevan.EZZone.Watbus.Connection;

    /// <summary>
    /// The controllers found on one bus location.
    /// </summary>
    public class OnlineEZSystem : EZSystemBase
    {
        #region Fields

        /// <summary>
        /// The first zone searched for devices.
        /// </summary>
        private const int FIRST_ZONE = 1;

        /// <summary>
        /// The last zone searched for devices.
        /// </summary>
        private const int LAST_ZONE = 16;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OnlineEZSystem"/> class and opens the
        /// location.
        /// </summary>
        /// <param name="location">The bus location.</param>
        /// <exception cref="IOException">The location could not be opened.</exception>
        public OnlineEZSystem(WatbusLocation location)
        {
            this.CommsInterface = location.Interface;
            this.CommsPort = location.Location;
            this.Description = location.Description;
            IWatbusData bus = WatbusFactory.GetWatbusConnection(location);
            if (bus == null)
            {
                throw new IOException("Unable to open " + location.Interface + " " + location.Location);
            }

            this.Open(bus);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the interface of the location.
        /// </summary>
        public InterfaceType CommsInterface { get; private set; }

        /// <summary>
        /// Gets the port or address of the location.
        /// </summary>
        public string CommsPort { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Discovers the controllers in zones 1 to 16; progress runs from 0 to 100, then
        /// AllDevicesReady is raised.
        /// </summary>
        public override void RefreshDevices()
        {
            this.RefreshDevicesPercentComplete = 0;
            List<IDevice> found = new List<IDevice>();
            if (this.IsConnected)
            {
                Dictionary<int, WatbusEventArgs> joined;
                lock (this.Bus)
                {
                    joined = this.Bus.DiscoverDevicesSync(DeviceType.Controller, FIRST_ZONE, LAST_ZONE);
                }

                foreach (WatbusEventArgs info in joined.OrderBy(d => d.Key).Select(d => d.Value))
                {
                    found.Add(new Device(this, DeviceType.Controller, info.zone, info.partNumber, info.revision, info.name, null));
                    this.RefreshDevicesPercentComplete = found.Count * 99 / joined.Count;
                }
            }

            this.Devices = found;
            this.IsOnline = found.Count > 0;
            this.RefreshDevicesPercentComplete = 100;
            this.NotifyPropertyChanged("AllDevicesReady");
        }

        #endregion Methods
    }
}
