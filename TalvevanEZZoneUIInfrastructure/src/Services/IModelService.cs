namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Xml.Linq;
    using Talvevan.EZZone.Model;
    using Talvevan.EZZone.Watbus;
    using Talvevan.EZZone.Watbus.Connection;

    /// <summary>
    /// Model service for the UI. An abstraction around the EZZone Model.
    /// </summary>
    public interface IModelService : INotifyPropertyChanged
    {
        /// <summary>
        /// This is a plain EventHandler, so listeners get only EventArgs. Systems found by
        /// ScanForOnlineSystems have to be read from the service's collections after it fires.
        /// </summary>
        event EventHandler ScanCompleted;

        /// <summary>
        /// This also carries only EventArgs and does not say which systems were closed, so
        /// listeners must re-read OnlineSystems and OfflineSystems.
        /// </summary>
        event EventHandler SystemsClosed;

        /// <summary>
        /// Gets the systems.
        /// </summary>
        /// <value>The systems.</value>
        ObservableCollection<IEZSystem> OnlineSystems { get; }

        /// <summary>
        /// Gets the systems.
        /// </summary>
        /// <value>The systems.</value>
        ObservableCollection<IEZSystem> OfflineSystems { get; }

        /// <summary>
        /// Stores the loaded offline system with its XDoc on the model for re-serialization support in controllers not available yet!
        /// </summary>
        /// <value>
        /// The loaded offline system.
        /// </value>
        Dictionary<string, XDocument> LoadedOfflineSystems { get; set; }

        /// <summary>
        /// Gets the available interfaces.
        /// </summary>
        /// <value>The available interfaces.</value>
        ObservableCollection<WatbusInterface> AvailableInterfaces { get; }

        /// <summary>
        /// The version of the Watbus Connection DLL.
        /// </summary>
        /// <value>
        /// Version of the Watbus Connection DLL.
        /// </value>
        string WatbusConnectionVersion { get; }

        /// <summary>
        /// The version of the Serial dll.
        /// </summary>
        /// <value>
        /// Version of the Serial dll.
        /// </value>
        string SerialConnectionVersion { get; }

        /// <summary>
        /// The version of the USB dll.
        /// </summary>
        /// <value>
        /// Version of the USB dll.
        /// </value>
        string UsbConnectionVersion { get; }

        /// <summary>
        /// Gets the current architecture of the Windows OS as reported by WMI.
        /// </summary>
        /// <value>
        /// The current os architecture.
        /// If 1, the OS is 32 bit.
        /// If 2, the OS is 64 bit.
        /// </value>
        int CurrentOsArchitecture { get; }

        /// <summary>
        /// Gets or sets the device to reset.
        /// </summary>
        /// <value>
        /// The device to reset.
        /// </value>
        IDevice DeviceToReset { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is device reset required.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is device reset required; otherwise, <c>false</c>.
        /// </value>
        bool IsDeviceResetRequired { get; }

        /// <summary>
        /// Gets the state of the device reset.
        /// </summary>
        /// <value>
        /// The state of the device reset.
        /// </value>
        ResetState DeviceResetState { get; }

        /// <summary>
        /// Get the available locations.
        /// </summary>
        /// <param name="desiredInterface">The desired interface.</param>
        /// <returns>A collection of <see cref="WatbusLocation"/>s.</returns>
        ObservableCollection<WatbusLocation> GetAvailableLocations(InterfaceType desiredInterface);

        /// <summary>
        /// Scans for online systems.
        /// </summary>
        /// <param name="locations">The locations to scan.</param>
        void ScanForOnlineSystems(List<WatbusLocation> locations);

        /// <summary>
        /// Loading from a file takes no WatbusLocation, unlike the online path through
        /// GetAvailableLocations and ScanForOnlineSystems.
        /// </summary>
        void LoadOfflineSystem(string fileLocation);

        /// <summary>
        /// Closes online systems with no location filter. The overload below narrows this to the
        /// given locations.
        /// </summary>
        void CloseOnlineSystems();

        void CloseOnlineSystems(List<WatbusLocation> locations);

        /// <summary>
        /// Online and offline systems are held in separate collections, so each has its own close
        /// method. Pass a system to the method that matches the collection it is in.
        /// </summary>
        void CloseOnlineSystem(IEZSystem system);

        void CloseOfflineSystem(IEZSystem system);

        /// <summary>
        /// Registers the device to reset.
        /// </summary>
        /// <param name="device">The device.</param>
        void RegisterDeviceToReset(IDevice device);

        /// <summary>
        /// Unregisters the device to reset.
        /// </summary>
        /// <param name="device">The device.</param>
        void UnRegisterDeviceToReset(IDevice device);

        /// <summary>
        /// Resets the device.
        /// </summary>
        /// <param name="waitForReset">if set to <c>true</c> the call will wait for the reset to happen.</param>
        void ResetDevice(bool waitForReset = true);
    }
}
