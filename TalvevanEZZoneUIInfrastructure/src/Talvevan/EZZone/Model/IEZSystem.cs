namespace Talvevan.EZZone.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using Talvevan.EZZone.Watbus;

    /// <summary>
    /// A system: the devices found on one bus location, or read from one system file. Raises
    /// PropertyChanged for RefreshDevicesPercentComplete, Devices, ActiveDevice, AllDevicesReady
    /// and IsFactoryDefaultCompleteSet.
    /// </summary>
    public interface IEZSystem : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with a <see cref="DeviceIdentifier"/> when a device reset by <see cref="Reset"/> answers again.
        /// </summary>
        event ResetCompleteHandler ResetComplete;

        /// <summary>
        /// Raised with a <see cref="DeviceIdentifier"/> when a device restarted by <see cref="RebuildDevice"/> answers again.
        /// </summary>
        event ResetCompleteHandler ResetQuickComplete;

        /// <summary>
        /// Raised once the system has been closed.
        /// </summary>
        event EventHandler SystemClosed;

        /// <summary>
        /// Gets or sets the device being edited.
        /// </summary>
        IDevice ActiveDevice { get; set; }

        /// <summary>
        /// Gets the system's description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the devices of the system.
        /// </summary>
        IList<IDevice> Devices { get; }

        /// <summary>
        /// Gets or sets the file the system image is saved to.
        /// </summary>
        string ExportFileLocation { get; set; }

        /// <summary>
        /// Gets a value indicating whether the system's bus connection is open.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets a value indicating whether devices answered at the last discovery or ping.
        /// </summary>
        bool IsOnline { get; }

        /// <summary>
        /// Gets how far <see cref="RefreshDevices"/> has come, 0 to 100.
        /// </summary>
        int RefreshDevicesPercentComplete { get; }

        /// <summary>
        /// Sets the temperature units (the enumeration value of class 3, instance 1, member 5)
        /// that temperature members are shown in.
        /// </summary>
        int TemperatureUnits { set; }

        /// <summary>
        /// Closes the system.
        /// </summary>
        void Close();

        /// <summary>
        /// Waits for a device whose restore action has been written to come back, then reads it
        /// again and raises PropertyChanged("IsFactoryDefaultCompleteSet").
        /// </summary>
        /// <param name="type">The device type.</param>
        /// <param name="zone">The zone.</param>
        void FactoryDefault(DeviceType type, int zone);

        /// <summary>
        /// Checks whether any device of the system answers.
        /// </summary>
        /// <returns>True when a device answered.</returns>
        bool PingSystem();

        /// <summary>
        /// Restarts a device and reads it again; raises <see cref="ResetQuickComplete"/>.
        /// </summary>
        /// <param name="device">The device.</param>
        void RebuildDevice(IDevice device);

        /// <summary>
        /// Finds the system's devices again.
        /// </summary>
        void RefreshDevices();

        /// <summary>
        /// Resets a device and reads it again; raises <see cref="ResetComplete"/>.
        /// </summary>
        /// <param name="type">The device type.</param>
        /// <param name="zone">The zone.</param>
        void Reset(DeviceType type, int zone);
    }
}
