namespace Talvevan.EZZone.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Talvevan.EZZone.Watbus;
    using Talvevan.EZZone.Watbus.Connection;

    /// <summary>
    /// What online and offline systems share. A system with a bus connection reads its devices
    /// over it and keeps the members in use read; one without works on its devices' images.
    /// </summary>
    public abstract class EZSystemBase : IEZSystem
    {
        #region Fields

        /// <summary>
        /// Milliseconds between two readings of the members in use.
        /// </summary>
        private const int SUBSCRIPTION_INTERVAL = 1000;

        /// <summary>
        /// Milliseconds between two checks whether a restarted device answers again.
        /// </summary>
        private const int RESTART_CHECK_INTERVAL = 1000;

        /// <summary>
        /// How often a restarted device is checked before it counts as gone.
        /// </summary>
        private const int RESTART_CHECKS = 120;

        private readonly object subscriptionLock = new object();
        private IDevice activeDevice;
        private int refreshDevicesPercentComplete;
        private IList<IDevice> devices = new List<IDevice>();
        private Timer subscriptionTimer;
        private bool closed;

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with a <see cref="DeviceIdentifier"/> when a device reset by <see cref="Reset"/> answers again.
        /// </summary>
        public event ResetCompleteHandler ResetComplete;

        /// <summary>
        /// Raised with a <see cref="DeviceIdentifier"/> when a device restarted by <see cref="RebuildDevice"/> answers again.
        /// </summary>
        public event ResetCompleteHandler ResetQuickComplete;

        /// <summary>
        /// Raised once the system has been closed.
        /// </summary>
        public event EventHandler SystemClosed;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets or sets the device being edited.
        /// </summary>
        public IDevice ActiveDevice
        {
            get
            {
                return this.activeDevice;
            }

            set
            {
                this.activeDevice = value;
                this.NotifyPropertyChanged("ActiveDevice");
            }
        }

        /// <summary>
        /// Gets or sets the system's description.
        /// </summary>
        public string Description { get; protected set; }

        /// <summary>
        /// Gets or sets the devices of the system.
        /// </summary>
        public IList<IDevice> Devices
        {
            get
            {
                return this.devices;
            }

            protected set
            {
                this.devices = value;
                this.NotifyPropertyChanged("Devices");
            }
        }

        /// <summary>
        /// Gets or sets the file the system image is saved to.
        /// </summary>
        public string ExportFileLocation { get; set; }

        /// <summary>
        /// Gets a value indicating whether the system's bus connection is open.
        /// </summary>
        public bool IsConnected
        {
            get { return this.Bus != null && !this.closed && this.Bus.IsOpen(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether devices answered at the last discovery or ping.
        /// </summary>
        public bool IsOnline { get; protected set; }

        /// <summary>
        /// Gets or sets how far <see cref="RefreshDevices"/> has come, 0 to 100.
        /// </summary>
        public int RefreshDevicesPercentComplete
        {
            get
            {
                return this.refreshDevicesPercentComplete;
            }

            protected set
            {
                this.refreshDevicesPercentComplete = value;
                this.NotifyPropertyChanged("RefreshDevicesPercentComplete");
            }
        }

        /// <summary>
        /// Sets the temperature units temperature members are shown in.
        /// </summary>
        public int TemperatureUnits
        {
            set
            {
                foreach (Device device in this.Devices)
                {
                    device.TemperatureUnits = value;
                }
            }
        }

        /// <summary>
        /// Gets the bus connection, null for a system without one.
        /// </summary>
        internal IWatbusData Bus { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Closes the system: closes its bus connection, whose closing raises <see cref="SystemClosed"/>
        /// on another thread; a system without one is closed at once.
        /// </summary>
        public void Close()
        {
            this.closed = true;
            if (this.Bus != null)
            {
                this.Bus.Close(false);
            }
            else
            {
                this.Bus_BusClosed(this, null);
            }
        }

        /// <summary>
        /// Waits for a device whose restore action has been written to come back, then reads it
        /// again and raises PropertyChanged("IsFactoryDefaultCompleteSet").
        /// </summary>
        /// <param name="type">The device type.</param>
        /// <param name="zone">The zone.</param>
        public void FactoryDefault(DeviceType type, int zone)
        {
            this.Restart(type, zone, false, identifier => this.NotifyPropertyChanged("IsFactoryDefaultCompleteSet"));
        }

        /// <summary>
        /// Checks whether any device of the system answers.
        /// </summary>
        /// <returns>True when a device answered.</returns>
        public bool PingSystem()
        {
            this.IsOnline = this.Devices.Cast<Device>().ToList().Any(d => d.Ping());
            return this.IsOnline;
        }

        /// <summary>
        /// Restarts a device and reads it again; raises <see cref="ResetQuickComplete"/>.
        /// </summary>
        /// <param name="device">The device.</param>
        public void RebuildDevice(IDevice device)
        {
            this.Restart(device.ProductType, device.Zone, true, identifier => this.RaiseResetComplete(this.ResetQuickComplete, identifier));
        }

        /// <summary>
        /// Finds the system's devices again.
        /// </summary>
        public abstract void RefreshDevices();

        /// <summary>
        /// Resets a device and reads it again; raises <see cref="ResetComplete"/>.
        /// </summary>
        /// <param name="type">The device type.</param>
        /// <param name="zone">The zone.</param>
        public void Reset(DeviceType type, int zone)
        {
            this.Restart(type, zone, true, identifier => this.RaiseResetComplete(this.ResetComplete, identifier));
        }

        /// <summary>
        /// Uses a bus connection: follows its closing and devices leaving, and keeps the members
        /// in use read.
        /// </summary>
        /// <param name="bus">The connection, null when the location could not be opened.</param>
        protected void Open(IWatbusData bus)
        {
            this.Bus = bus;
            if (bus != null)
            {
                bus.BusClosed += this.Bus_BusClosed;
                bus.DeviceLeftBus += this.Bus_DeviceLeftBus;
                this.subscriptionTimer = new Timer(this.ReadMembersInUse, null, SUBSCRIPTION_INTERVAL, SUBSCRIPTION_INTERVAL);
            }
        }

        /// <summary>
        /// Raises PropertyChanged.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Resets a device (or, without sendReset, only waits for it), then on another thread waits
        /// until it answers, forgets what was read from it and calls done. A device that does not
        /// come back within the checks is logged and done is not called.
        /// </summary>
        private void Restart(DeviceType type, int zone, bool sendReset, Action<DeviceIdentifier> done)
        {
            Device device = this.Devices.Cast<Device>().First(d => d.ProductType == type && d.Zone == zone);
            device.Resetting = true;
            if (sendReset && this.Bus != null)
            {
                lock (this.Bus)
                {
                    this.Bus.ResetDevice(type, zone);
                }
            }

            Task.Run(() =>
            {
                try
                {
                    int checks = 0;
                    if (this.Bus != null)
                    {
                        do
                        {
                            if (++checks > RESTART_CHECKS)
                            {
                                Model.ConsoleMessage(string.Format("{0} did not come back", device.FullDescription), LoggerCategory.Timeout);
                                return;
                            }

                            Thread.Sleep(RESTART_CHECK_INTERVAL);
                        }
                        while (!device.Ping());
                    }

                    device.Rebuild();
                }
                finally
                {
                    device.Resetting = false;
                }

                done(new DeviceIdentifier(type, zone));
            });
        }

        private void RaiseResetComplete(ResetCompleteHandler handler, DeviceIdentifier identifier)
        {
            if (handler != null)
            {
                handler(this, identifier);
            }
        }

        private void ReadMembersInUse(object state)
        {
            if (Monitor.TryEnter(this.subscriptionLock))
            {
                try
                {
                    foreach (Device device in this.Devices.Cast<Device>().Where(d => d.IsDeviceReady).ToList())
                    {
                        device.RefreshMembersInUse();
                    }
                }
                finally
                {
                    Monitor.Exit(this.subscriptionLock);
                }
            }
        }

        private void Bus_DeviceLeftBus(object sender, WatbusEventArgs e)
        {
            foreach (Device device in this.Devices.Cast<Device>().Where(d => d.ProductType == e.deviceType && d.Zone == e.zone).ToList())
            {
                device.RaiseDeviceClosed();
            }
        }

        private void Bus_BusClosed(object sender, WatbusEventArgs e)
        {
            this.closed = true;
            this.IsOnline = false;
            if (this.subscriptionTimer != null)
            {
                this.subscriptionTimer.Dispose();
            }

            foreach (Device device in this.Devices.Cast<Device>().ToList())
            {
                device.RaiseDeviceClosed();
            }

            EventHandler handler = this.SystemClosed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion Methods
    }
}
