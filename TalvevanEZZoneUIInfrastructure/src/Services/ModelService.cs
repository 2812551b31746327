namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Xml.Linq;

    using Microsoft.Practices.Prism.Events;
    using Talvevan.EZZone.Model;
    using Talvevan.EZZone.Model.Utility;
    using Talvevan.EZZone.UI.Infrastructure.Events;
    using Talvevan.EZZone.UI.Infrastructure.ViewModels;
    using Talvevan.EZZone.Watbus;
    using Talvevan.EZZone.Watbus.Connection;
    using Logger = Talvevan.EZZone.UI.Infrastructure.Utility.Logger;

    /// <summary>
    /// ModelService is used for accessing and controlling the physical devices;
    /// specifically getting and using communications locations and ez systems;
    /// </summary>
    public class ModelService : ServiceBase, IModelService, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Service for accessing current file.
        /// </summary>
        private readonly IFileService FileService;

        /// <summary>
        /// track how many selected online systems have been closed
        /// </summary>
        private int selectedLocationsClosedCount;

        /// <summary>
        /// List of locations to close
        /// </summary>
        private IList<WatbusLocation> selectedLocationsToClose;

        /// <summary>
        /// reference to any that might have a device in it that is about to reset
        /// </summary>
        private IEZSystem systemWithDeviceToReset;

        /// <summary>
        /// Full description of device to reset.
        /// </summary>
        private string deviceToResetDescription;

        /// <summary>
        /// Current File Name (Offline)
        /// </summary>
        private string offlineFileLocation;

        /// <summary>
        /// Zone containing a device from the device whose reset caused the system close
        /// </summary>
        private int deviceZoneNeedsClose;

        /// <summary>
        /// Wait handle used to control load of multiple ez systems.
        /// </summary>
        private System.Threading.AutoResetEvent loadWaitHandle;

        /// <summary>
        /// Wait handle used to control loading change for Upgrade of LVIO.
        /// </summary>
        private System.Threading.AutoResetEvent resetWaitHandle;

        /// <summary>
        /// IP address mode member for possible adjustments to timeout length
        /// </summary>
        private IMember ipAddressModeMember;

        /// <summary>
        /// Handles the event upon completion of device reset.
        /// </summary>
        private ResetCompleteHandler DeviceResetCompleteHandler;

        #endregion Fields

        #region Properties

        public ObservableCollection<IEZSystem> OnlineSystems
        {
            get;
            private set;
        }

        public ObservableCollection<IEZSystem> OfflineSystems
        {
            get;
            private set;
        }

        public Dictionary<string, XDocument> LoadedOfflineSystems
        {
            get;
            set;
        }   

        /// <summary>
        /// Gets or sets the IPAddressModeMember.
        /// </summary>
        private MemberViewModel IPAddressModeMember
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a list of WatbusInterfaces representing the available communication interfaces on the host machine.
        /// </summary>
        public ObservableCollection<WatbusInterface> AvailableInterfaces
        {
            get
            {
                // A new collection is built on every get, with each description replaced by its
                // localized text.
                ObservableCollection<WatbusInterface> availableInterfaces = new ObservableCollection<WatbusInterface>();
                List<WatbusInterface> interfaces = WatbusFactory.AvailableInterfaces();
                interfaces.ForEach(anInterface =>
                {
                    anInterface.Description = ResourceManager.GetValue("eTEXT_" + anInterface.Description.ToUpper());
                    availableInterfaces.Add(anInterface);
                });
                return availableInterfaces;
            }
        }

        public string WatbusConnectionVersion
        {
            get
            {
                return WatbusFactory.Version;
            }
        }

        /// <summary>
        /// Gets the Serial Interface version. Used for expected version display.
        /// </summary>
        public string SerialConnectionVersion
        {
            get
            {
                // if we are on a 64bit OS we need the 64bit dll  
                string serialDllName = "SerialLink.dll";
                // IntPtr.Size is 8 only in a 64-bit process, so a 32-bit process on a 64-bit OS
                // reports the 32-bit DLL.
                if (IntPtr.Size == 8)
                {
                    serialDllName = "SerialLink64.dll";
                }

                return this.GetExecutableVersion(serialDllName);
            }
        }

        /// <summary>
        /// Gets the Usb Interface version. Used for expected version display.
        /// </summary>
        public string UsbConnectionVersion
        {
            get
            {
                // if we are on a 64bit OS we need the 64bit dll  
                string usbDllName = "UsbLink.dll";
                if (IntPtr.Size == 8)
                {
                    usbDllName = "UsbLink64.dll";
                }

                return this.GetExecutableVersion(usbDllName);
            }
        }

        /// <summary>
        /// Gets the OS architecture with which we are running
        /// </summary>
        public int CurrentOsArchitecture
        {
            get
            {
                // This reports the bitness of the process, read from IntPtr.Size, which is 64 or
                // 32.
                if (IntPtr.Size == 8)
                {
                    return 64;
                }

                return 32;
            }
        }

        /// <summary>
        /// Gets or sets the device to reset.
        /// </summary>
        public IDevice DeviceToReset
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device reset state.
        /// </summary>
        public ResetState DeviceResetState
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether a device reset is needed
        /// </summary>
        public bool IsDeviceResetRequired
        {
            get
            {
                return this.DeviceToReset != null;
            }
        }

        /// <summary>
        /// Gets or sets the device reset timer.
        /// </summary>
        private Timer DeviceResetTimer
        {
            get;
            set;
        }

        #endregion Properties

        #region Public Events

        /// <summary>
        /// The field starts as an empty handler so it is never null and can be invoked directly.
        /// </summary>
        private EventHandler scanCompleted = (sender, e) => { };
        /// <summary>
        /// Public event to inform the service that the scan is completed.
        /// </summary>
        public event EventHandler ScanCompleted
        {
            // This is a lock-free subscribe. If another thread swapped the delegate between the
            // read and the exchange, the loop retries with the new value, so no handler is lost.
            add
            {
                EventHandler orig, found;
                do
                {
                    orig = this.scanCompleted;
                    EventHandler updated = (EventHandler)Delegate.Combine(orig, value);
                    found = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.scanCompleted, updated, orig);
                }
                while (found != orig);
            }
            // Removal uses the same compare-and-swap retry as add, so concurrent unsubscribes do
            // not overwrite each other.
            remove
            {
                EventHandler orig, found;
                do
                {
                    orig = this.scanCompleted;
                    EventHandler updated = (EventHandler)Delegate.Remove(orig, value);
                    found = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.scanCompleted, updated, orig);
                }
                while (found != orig);
            }
        }

        /// <summary>
        /// The field starts as an empty handler so selectedOnlineSystem_SystemClosed can invoke it
        /// without a null check.
        /// </summary>
        private EventHandler systemsClosed = (sender, e) => { };
        /// <summary>
        /// Public event to inform the service strategy/presentation layers that the systems were closed.
        /// </summary>
        public event EventHandler SystemsClosed
        {
            add
            {
                EventHandler orig, found;
                do
                {
                    orig = this.systemsClosed;
                    EventHandler updated = (EventHandler)Delegate.Combine(orig, value);
                    found = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.systemsClosed, updated, orig);
                }
                while (found != orig);
            }
            remove
            {
                EventHandler orig, found;
                do
                {
                    orig = this.systemsClosed;
                    EventHandler updated = (EventHandler)Delegate.Remove(orig, value);
                    found = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.systemsClosed, updated, orig);
                }
                while (found != orig);
            }
        }

        #endregion Public Events

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the ModelService class.
        /// </summary>
        public ModelService()
        {
            this.FileService = ServiceLocatorInstance<IFileService>();
            this.selectedLocationsToClose = new List<WatbusLocation>();
            this.selectedLocationsClosedCount = 0;
            // The reset timeout is 120000 ms, which is two minutes. The timer is created here but
            // not started until ResetDevice.
            this.DeviceResetTimer = new Timer(120000);
            this.OnlineSystems = new ObservableCollection<IEZSystem>();
            this.OfflineSystems = new ObservableCollection<IEZSystem>();
            this.LoadedOfflineSystems = new Dictionary<string, XDocument>();
            this.deviceToResetDescription = string.Empty;
            // Zone 0 is the starting value until CloseOnlineSystem records a zone.
            this.deviceZoneNeedsClose = 0;
            this.loadWaitHandle = new System.Threading.AutoResetEvent(false);
            this.resetWaitHandle = new System.Threading.AutoResetEvent(false);
            // One delegate instance is kept so every subscribe and unsubscribe of the
            // reset-complete events uses the same handler.
            this.DeviceResetCompleteHandler = new ResetCompleteHandler(this.DeviceResetComplete);
            this.DeviceResetState = ResetState.NotStarted;
            WatbusFactory.Init();
        }

        /// <summary>
        /// Get a list of WatbusLocation objects representing all the locations available based on the interface type requested.
        /// </summary>
        /// <param name="desiredInterface">Interface for which to search for locations.</param>
        /// <returns>List of WatbusLocation objects.</returns>
        public ObservableCollection<WatbusLocation> GetAvailableLocations(InterfaceType desiredInterface)
        {
            try
            {
                ObservableCollection<WatbusLocation> newLocations = new ObservableCollection<WatbusLocation>();
                List<WatbusLocation> locations = WatbusFactory.AvailableLocations(desiredInterface);
                // A null result from the factory yields an empty collection.
                if (locations != null)
                {
                    locations.ForEach(f =>
                        {
                            newLocations.Add(f);
                        });
                }

                return newLocations;
            }
            catch (Exception ex)
            {
                throw new Exceptions.ModelServiceException("GetAvailableLocations failed", ex);
            }
        }

        /// <summary>
        /// Scans given interface and port for systems (controllers) and devices (child modules) on the bus.
        /// </summary>
        /// <param name="locations">Communications ports.</param>
        public void ScanForOnlineSystems(List<WatbusLocation> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException("locations");
            }

            foreach (WatbusLocation location in locations)
            {
                // The interface name inside the description is replaced with its localized text,
                // looked up under "eTEXT_" plus the upper-case interface name.
                location.Description = location.Description.Replace(location.Interface.ToString().ToUpper(), this.ResourceManager.GetValue("eTEXT_" + location.Interface.ToString().ToUpper()));

                try
                {
                    Logger.Log("Create Online System for " + location.Description, Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.None);

                    // The system is added to OnlineSystems before RefreshDevices, so
                    // System_PropertyChanged counts it when checking whether every system has
                    // reached 100 percent.
                    IEZSystem newSystem = new OnlineEZSystem(location);
                    this.OnlineSystems.Add(newSystem);

                    newSystem.PropertyChanged += this.System_PropertyChanged;

                    Logger.Log("Call RefreshDevices for " + location.Description, Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.None);
                    newSystem.RefreshDevices();
                    Logger.Log("RefreshDevices complete for " + location.Description, Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.None);

                    // very safe call to be sure device has properly initialized
                    if (!newSystem.IsConnected)
                    {
                        newSystem = null;
                    }
                }
                catch (Exception ex)
                {
                    string message = "ScanForOnlineSystems failed";
                    Logger.Log(message + ex.ToString(), Microsoft.Practices.Prism.Logging.Category.Exception, Microsoft.Practices.Prism.Logging.Priority.None);
                    // A failure on one location stops the scan. Locations after it are not
                    // processed.
                    throw new Exceptions.ModelServiceException(message, ex);
                }
            }
        }

        /// <summary>
        /// Load configuration of an offline EZ system.
        /// </summary>
        /// <param name="fileLocation">Location of an offline EZ system.</param>
        public void LoadOfflineSystem(string fileLocation)
        {
            this.offlineFileLocation = fileLocation;
            ISystemImageService systemImageService = ServiceLocatorInstance<ISystemImageService>();

            try
            {
                Logger.Log("Create Offline System for " + fileLocation, Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.None);

                Invoker.Invoke(() =>
                {
                    // The subscription is made before the format check so the reply carrying the
                    // document is not missed. The filter passes only payloads in the Receiving
                    // state. Passing false keeps a weak reference to this subscriber.
                    EventAggregator.GetEvent<SelectImportZoneDataEvent>().Subscribe(this.ContinueLoadOfflineSystem, ThreadOption.UIThread, false, payload =>
                    {
                        if (payload.State != SelectImportZoneDataState.Receiving)
                        {
                            return false;
                        }

                        return true;
                    });
                });

                XDocument config = this.FileService.GetConfigFromFile(this.offlineFileLocation);
                systemImageService.CheckSystemImageFormat(SelectImportZoneDataPayloadType.OfflineSystem, config, null);
            }
            catch (Exception ex)
            {
                string message = "Unable to get configuration from file";
                Logger.Log(message + ex.ToString(), Microsoft.Practices.Prism.Logging.Category.Exception, Microsoft.Practices.Prism.Logging.Priority.High);
                MessagePayload payload = new MessagePayload(
                        MessageState.Load,
                        MessageType.Error,
                        ResourceManager.GetValue("eTEXT_ERROR"),
                        ResourceManager.GetValue("eTEXT_ERROR_OPENING_SYSTEM_IMAGE"));

                Invoker.Invoke(() =>
                {
                    EventAggregator.GetEvent<SelectImportZoneDataEvent>().Unsubscribe(this.ContinueLoadOfflineSystem);
                    EventAggregator.GetEvent<MessageEvent>().Publish(payload);
                });
            }
        }

        /// <summary>
        /// Opens a new offline system.
        /// </summary>
        /// <param name="incPayload">The incoming payload.</param>
        public void ContinueLoadOfflineSystem(SelectImportZoneDataPayload incPayload)
        {
            ISystemImageService systemImageService = ServiceLocatorInstance<ISystemImageService>();
            // The working document is set for every payload type, including ones that are not
            // offline systems.
            systemImageService.WorkingXDocument = incPayload.XDoc;

            Invoker.Invoke(() =>
            {
                // Unsubscribing here limits each LoadOfflineSystem call to a single continuation.
                EventAggregator.GetEvent<SelectImportZoneDataEvent>().Unsubscribe(this.ContinueLoadOfflineSystem);
            });

            if (incPayload.Type == SelectImportZoneDataPayloadType.OfflineSystem)
            {
                XDocument config = incPayload.XDoc;
                try
                {
                    var newSystem = new OfflineEZSystem(this.offlineFileLocation, config);
                    // Offline systems are keyed by Description. A second file whose system has the
                    // same Description makes Add throw before the system is listed, which lands in
                    // the catch below and shows the open error.
                    this.LoadedOfflineSystems.Add(newSystem.Description, config);
                    this.OfflineSystems.Add(newSystem);
                }
                catch (Exception ex)
                {
                    string message = "Unable to get configuration from file";
                    Logger.Log(message + ex.ToString(), Microsoft.Practices.Prism.Logging.Category.Exception, Microsoft.Practices.Prism.Logging.Priority.High);
                    MessagePayload payload = new MessagePayload(
                                MessageState.Load,
                                MessageType.Error,
                                ResourceManager.GetValue("eTEXT_ERROR"),
                                ResourceManager.GetValue("eTEXT_ERROR_OPENING_SYSTEM_IMAGE"));

                    Invoker.Invoke(() =>
                    {
                        EventAggregator.GetEvent<MessageEvent>().Publish(payload);
                    });
                }
            }
        }

        /// <summary>
        /// Closes the EZ systems.
        /// </summary>
        public void CloseOnlineSystems()
        {
            try
            {
                // Listeners are notified before any system is closed. Closed systems remain in
                // OnlineSystems.
                this.EventAggregator.GetEvent<AllSystemsCloseEvent>().Publish(null);
                foreach (IEZSystem system in this.OnlineSystems)
                {
                    if (system.IsConnected)
                    {
                        Logger.Log("Close system: " + system.Description, Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.None);
                        system.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                string message = "Unable to close systems";
                Logger.Log(message + ex.ToString(), Microsoft.Practices.Prism.Logging.Category.Exception, Microsoft.Practices.Prism.Logging.Priority.None);
                throw new Exceptions.ModelServiceException(message, ex);
            }
        }

        /// <summary>
        /// Removes given ez systems.
        /// </summary>
        /// <param name="locations">List of systems to close.</param>
        public void CloseOnlineSystems(List<WatbusLocation> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException("locations");
            }

            this.selectedLocationsClosedCount = 0;
            this.selectedLocationsToClose = locations;

            foreach (WatbusLocation location in locations)
            {
                string description = location.Description.Replace(location.Interface.ToString().ToUpper(), this.ResourceManager.GetValue("eTEXT_" + location.Interface.ToString().ToUpper()));
                try
                {
                    // Only objects whose exact type is OnlineEZSystem are matched, found by
                    // interface and port.
                    OnlineEZSystem system = this.OnlineSystems.Where(s => s.GetType() == typeof(OnlineEZSystem)).Cast<OnlineEZSystem>().FirstOrDefault(s => s.CommsInterface == location.Interface && s.CommsPort == location.Location);
                    if (system != null && system.IsConnected)
                    {
                        Logger.Log("Close system: " + system.Description, Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.None);
                        // The handler is attached before Close so that the system's close
                        // notification reaches it.
                        system.SystemClosed += this.selectedOnlineSystem_SystemClosed;
                        system.Close();
                        // Each system that was actually asked to close adds one to the count. The
                        // matching decrement happens in selectedOnlineSystem_SystemClosed when
                        // that system reports it has closed.
                        this.selectedLocationsClosedCount++;

                        EventAggregator.GetEvent<SystemCloseEvent>().Publish(system);
                    }
                }
                catch (Exception ex)
                {
                    string message = string.Format("Unable to close system: {0}", description);
                    Logger.Log(message + ex.ToString(), Microsoft.Practices.Prism.Logging.Category.Exception, Microsoft.Practices.Prism.Logging.Priority.None);
                    throw new Exceptions.ModelServiceException(message, ex);
                }
            }
        }

        /// <summary>
        /// Closes the given online psuedo device or system.
        /// </summary>
        /// <param name="system">EZ psuedo device or system</param>
        public void CloseOnlineSystem(IEZSystem system)
        {
            if (system == null)
            {
                throw new ArgumentNullException("Invalid System");
            }

            try
            {
                // If a reset is registered but not yet started, closing the system starts that
                // reset instead and leaves the system open. The zone is recorded so
                // DeviceResetComplete can close the system once the reset finishes.
                // ResetDevice(false) returns without waiting for the reset.
                if (this.DeviceToReset != null && IsDeviceResetRequired && this.DeviceResetState != ResetState.Started)
                {
                    this.deviceZoneNeedsClose = DeviceToReset.Zone;
                    this.ResetDevice(false);
                }
                else if (system.GetType().Equals(typeof(OnlineEZSystem)))
                {
                    if (system.IsConnected || system.IsOnline)
                    {
                        Logger.Log("Close system: " + system.Description, Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.None);
                        system.Close();
                        // The system is removed and its handler detached only when it was
                        // connected or online. Otherwise nothing changes.
                        this.OnlineSystems.Remove(system);
                        system.PropertyChanged -= this.System_PropertyChanged;
                    }
                }
            }
            catch (Exception ex)
            {
                // Close failures are logged here and not rethrown to the caller.
                string message = "Closed system before completely ready.";
                Logger.Log(message + ex.ToString(), Microsoft.Practices.Prism.Logging.Category.Exception, Microsoft.Practices.Prism.Logging.Priority.None);
            }
        }

        private void selectedOnlineSystem_SystemClosed(object sender, EventArgs e)
        {
            IEZSystem system = sender as IEZSystem;
            // The handler detaches itself, so each close is counted only once.
            system.SystemClosed -= this.selectedOnlineSystem_SystemClosed;

            this.selectedLocationsClosedCount--;
            if (this.selectedLocationsClosedCount == 0)
            {
                // SystemsClosed fires only when this count of outstanding closes drops back to
                // zero. An empty location list never subscribes a handler, so the event is never
                // raised for it. The field starts as a no-op delegate, so Invoke needs no null
                // check here.
                this.systemsClosed.Invoke(this, null);
                Logger.Log("Selected Systems Closed", Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.Medium);
            }
        }

        private void onlineSystem_BusClosed(object sender, EventArgs e)
        {
            IEZSystem onlineSystem = sender as IEZSystem;
            // The handler detaches itself, so each subscription yields one SystemCloseEvent.
            onlineSystem.SystemClosed -= this.onlineSystem_BusClosed;

            this.Invoker.Invoke(() =>
            {
                this.EventAggregator.GetEvent<SystemCloseEvent>().Publish(onlineSystem);
            });

            Logger.Log("Online System Closed", Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.Medium);
        }

        /// <summary>
        /// Handles property changes of the EZ systems.
        /// </summary>
        private void System_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IEZSystem system = sender as IEZSystem;
            if (e.PropertyName == "AllDevicesReady")
            {
                // This signals the load handle whenever any system reports AllDevicesReady.
                this.loadWaitHandle.Set();
            }

            if (e.PropertyName == "IsFactoryDefaultCompleteSet")
            {
                RefreshResetPayload refreshResetPayload = new RefreshResetPayload(RefreshResetEventState.Unload, RefreshResetActionType.FactoryDefault);
                Invoker.Invoke(() =>
                {
                    this.EventAggregator.GetEvent<RefreshResetEvent>().Publish(refreshResetPayload);
                });
            }

            if (system.IsConnected && e.PropertyName == "RefreshDevicesPercentComplete")
            {
                int readyCount = 0;
                if (system.RefreshDevicesPercentComplete > 0)
                {
                    foreach (IEZSystem s in this.OnlineSystems)
                    {
                        if (s.RefreshDevicesPercentComplete == 100)
                        {
                            readyCount++;
                        }
                    }
                }

                // The scan counts as complete only when every online system reports 100 percent.
                // For example, with three systems and two at 100, nothing happens until the third
                // reaches 100. When this system reports 0, readyCount stays 0 and cannot match a
                // non-empty list.
                if (OnlineSystems.Count == readyCount)
                {
                    // ScanCompleted starts as a no-op delegate, so it can be invoked without a
                    // null check.
                    this.Invoker.Invoke(() => { scanCompleted.Invoke(this, new EventArgs()); });

                    // The bus-closed handler is attached only to the system whose progress
                    // notification completed the scan.
                    system.SystemClosed += this.onlineSystem_BusClosed;

                    foreach (IDevice device in system.Devices)
                    {
                        // Existing DeviceClosed handlers are cleared before the new one is added,
                        // so repeated progress notifications do not stack handlers on the same
                        // device.
                        device.ClearDeviceClosedEventHandlers();
                        device.DeviceClosed += this.device_DeviceClosed;
                    }
                }
            }
        }

        /// <summary>
        /// Closes the Profile Editor when the associated device closes
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event Args</param>
        private void device_DeviceClosed(object sender, EventArgs e)
        {
            IDevice device = sender as IDevice;
            IEZSystem system = this.OnlineSystems.FirstOrDefault(s => s.Devices.Contains(device));

            if (device != null)
            {
                // Clearing the handlers means each device close is handled only once.
                device.ClearDeviceClosedEventHandlers();
                if (system != null)
                {
                    // Task.Run lets this handler return without waiting for the profile editor to
                    // unload.
                    Task.Run(() =>
                    {
                        Invoker.Invoke(() =>
                        {
                            this.EventAggregator.GetEvent<ProfileEditorEvent>().Publish(new ProfileEventPayload(ProfileEventState.Unload, system, device));
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Closes the given offline ez system.
        /// </summary>
        /// <param name="system">EZ system</param>
        public void CloseOfflineSystem(IEZSystem system)
        {
            if (system == null)
            {
                throw new ArgumentNullException("Invalid System");
            }

            try
            {
                if (system.GetType().Equals(typeof(OfflineEZSystem)))
                {
                    Logger.Log("Close system: " + system.Description, Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.None);
                    system.Close();
                    this.OfflineSystems.Remove(system);
                    // Offline systems are removed from both collections. The dictionary is keyed
                    // by Description, matching how they were added.
                    this.LoadedOfflineSystems.Remove(system.Description);
                    system.PropertyChanged -= this.System_PropertyChanged;
                }
            }
            catch (Exception ex)
            {
                string message = "Closed system before completely ready.";
                Logger.Log(message + ex.ToString(), Microsoft.Practices.Prism.Logging.Category.Exception, Microsoft.Practices.Prism.Logging.Priority.None);
            }
        }

        /// <summary>
        /// Registers the device to be reset.
        /// </summary>
        /// <param name="device">device to be reset</param>
        public void RegisterDeviceToReset(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            this.DeviceResetState = ResetState.ResetNeeded;
            // Registering replaces any device that was registered before.
            this.DeviceToReset = device;
            this.deviceToResetDescription = this.DeviceToReset.FullDescription;

            Logger.Log("Register device for reset : " + this.deviceToResetDescription, Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.Medium);
        }

        /// <summary>
        /// Unregisters the device to be reset.
        /// </summary>
        /// <param name="device">device to be reset</param>
        public void UnRegisterDeviceToReset(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            Logger.Log("UnRegister device for reset : " + this.deviceToResetDescription, Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.Medium);
            // This clears whichever device is registered. The argument is only checked for null.
            this.DeviceResetState = ResetState.NotStarted;
            this.DeviceToReset = null;
        }

        /// <summary>
        /// Resets given device based on in the system's reset state.
        /// </summary>
        /// <param name="waitForReset">Wait for reset.</param>
        public void ResetDevice(bool waitForReset = true)
        {
            try
            {                
                // The Started state guards against re-entry. A second call while a reset is
                // running does nothing, and the reset moves on to Completed or TimedOut.
                if (this.DeviceToReset != null && IsDeviceResetRequired && this.DeviceResetState != ResetState.Started)
                {
                    this.DeviceResetState = ResetState.Started;

                    // Start the reset timer
                    this.StartTimer(this.DeviceResetTimer);

                    // Set the wait handle
                    this.resetWaitHandle.Reset();

                    this.deviceToResetDescription = (this.DeviceToReset != null && this.DeviceToReset.FullDescription != null) ? this.DeviceToReset.FullDescription : string.Empty;

                    Logger.Log("Begin Reset: " + this.deviceToResetDescription, Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.Medium);

                    systemWithDeviceToReset = OnlineSystems.FirstOrDefault(s => s.Devices.Contains(DeviceToReset));

                    // There was a problem with an online null exception.  But that was only caused
                    // during testing using the VS Debugger where the bus was ALWAYS null.  This guard is
                    // left here in case we have problems when the system is closed during a reset event
                    if (systemWithDeviceToReset != null)
                    {
                        // are we resetting an lvio module, or an i/o module
                        if (!this.DeviceToReset.SupportsModularIOProduct)
                        {
                            this.systemWithDeviceToReset.ResetQuickComplete += DeviceResetCompleteHandler;
                            this.systemWithDeviceToReset.RebuildDevice(DeviceToReset);

                            // Timming is needed fro the LEDs are going green.  Anything less than this
                            // time will leave the LEDs geen and not reset.  This seems to work test time...
                            // Still need to acount for timing to know if OPC is complete.
                            System.Threading.Thread.Sleep(1000);
                        }
                        else
                        {
                            IFeature feature = this.DeviceToReset.Feature(DeviceClassIDs.NETWORK, 1);
                            if (feature.MemberIds.Contains(16))
                            {
                                this.ipAddressModeMember = feature.Member(16);
                                if (this.ipAddressModeMember.Active)
                                {
                                    this.IPAddressModeMember = new MemberViewModel(this.Container, this.ipAddressModeMember);
                                }

                                if (this.DeviceToReset.SoftwareRevision.Substring(0, 2).Equals("01") ||
                                    (this.IPAddressModeMember != null && this.IPAddressModeMember.ValueAsEnum == 1281))
                                {
                                    // Going from 120000 to 240000 ms doubles the timeout from two
                                    // to four minutes. Nothing here sets the interval back, so
                                    // later resets keep the longer value.
                                    this.DeviceResetTimer.Interval = 240000;
                                }
                            }

                            // ResetComplete and ResetQuickComplete share one handler.
                            // DeviceResetComplete and TimerElapsed remove it from both events,
                            // whichever path subscribed it.
                            this.systemWithDeviceToReset.ResetComplete += DeviceResetCompleteHandler;
                            this.systemWithDeviceToReset.Reset(this.DeviceToReset.ProductType, this.DeviceToReset.Zone);
                        }

                        // Wait for reset when requested so we can control reset completion
                        // and timeout within the model service.
                        if (waitForReset)
                        {
                            // This blocks the calling thread until DeviceResetComplete or
                            // TimerElapsed sets the handle.
                            this.resetWaitHandle.WaitOne();
                        }
                    }
                    else
                    {
                        // Clear device reset object
                        this.StopTimer(this.DeviceResetTimer);
                        this.DeviceResetState = ResetState.Completed;
                        Logger.Log(string.Format("Device not found for Reset: {0}", this.deviceToResetDescription), Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.Medium);
                        this.deviceToResetDescription = string.Empty;
                        this.DeviceToReset = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure marks the reset Completed so a later call to ResetDevice is not
                // blocked by the Started guard.
                this.DeviceResetState = ResetState.Completed;
                string message = "Unable to Reset Device system: " + this.DeviceToReset.FullDescription;
                Logger.Log(message + ex.ToString(), Microsoft.Practices.Prism.Logging.Category.Exception, Microsoft.Practices.Prism.Logging.Priority.High);
            }
        }

        #endregion Public Methods

        #region Protected Methods

        #region Private Methods

        private void DeviceResetComplete(object sender, object args)
        {
            // This local is the system that raised the event, not the field with the same name.
            IEZSystem systemWithDeviceToReset = sender as IEZSystem;
            DeviceIdentifier deviceId = args as DeviceIdentifier;

            // The handler is detached from both events because the module path uses
            // ResetQuickComplete and the other path uses ResetComplete. This keeps a later reset
            // from calling it again.
            systemWithDeviceToReset.ResetComplete -= this.DeviceResetCompleteHandler;
            systemWithDeviceToReset.ResetQuickComplete -= this.DeviceResetCompleteHandler;

            // Stop the reset timer
            this.StopTimer(DeviceResetTimer);

            this.DeviceResetState = ResetState.Completed;

            Invoker.Invoke(() =>
            {
                try
                {
                    // If no device matches the reported type and zone, the exception is logged
                    // below and the finally block still releases any waiting caller.
                    IDevice device = systemWithDeviceToReset.Devices.FirstOrDefault(d => d.ProductType == deviceId.Type && d.Zone == deviceId.Zone);
                    string message = string.Format("{0} {1} {2}", ResourceManager.GetValue("eTEXT_RESTARTING"), device.FullDescription, ResourceManager.GetValue("eTEXT_COMPLTED"));
                    RefreshResetPayload payload = new RefreshResetPayload(RefreshResetEventState.Unload, systemWithDeviceToReset, device, message, RefreshResetActionType.Reset);
                    EventAggregator.GetEvent<RefreshResetEvent>().Publish(payload);
                    Logger.Log("End Reset for: " + device.FullDescription, Microsoft.Practices.Prism.Logging.Category.Info, Microsoft.Practices.Prism.Logging.Priority.Medium);

                    this.deviceToResetDescription = string.Empty;
                    this.DeviceToReset = null;
                    // This closes the system only when the finished reset is the one
                    // CloseOnlineSystem started, which is the one that recorded this zone.
                    if (this.deviceZoneNeedsClose == device.Zone)
                    {
                        this.CloseOnlineSystem(systemWithDeviceToReset);
                    }

                    // Setting -1 marks that no close is pending, so a later reset does not close
                    // the system unless a zone is recorded again, given no device zone is -1.
                    this.deviceZoneNeedsClose = -1;
                }
                catch (Exception ex)
                {
                    string errorMessage = "Device Reset Complete";
                    Logger.Log(errorMessage + ex.ToString(), Microsoft.Practices.Prism.Logging.Category.Exception, Microsoft.Practices.Prism.Logging.Priority.High);
                }
                finally
                {
                    // The handle is set in finally so that a caller blocked in ResetDevice is
                    // always released, even when publishing fails.
                    this.resetWaitHandle.Set();
                }
            });
        }

        /// <summary>
        /// Overriden base class method raised when the system service timer elapses
        /// </summary>
        protected override void TimerElapsed()
        {
            Talvevan.EZZone.Model.Model.Logger.Log(string.Format("{0}.TimeoutOccurred() Timeout Occurred", "ModelService"), LoggerCategory.Timeout);

            // The handlers are detached first, so a completion that arrives after the timeout is
            // not also handled as a success.
            systemWithDeviceToReset.ResetComplete -= this.DeviceResetCompleteHandler;
            systemWithDeviceToReset.ResetQuickComplete -= this.DeviceResetCompleteHandler;

            this.DeviceResetState = ResetState.TimedOut;

            // Set the wait event
            this.resetWaitHandle.Set();

            // The device is captured before DeviceToReset is cleared, so the timeout payload can
            // still refer to it.
            IDevice device = DeviceToReset;
            this.DeviceToReset = null;

            string message = string.Format("{0} {1}", this.deviceToResetDescription, ResourceManager.GetValue("eTEXT_DEVICE_RESET_TIMED_OUT"));
            RefreshResetPayload payload = new RefreshResetPayload(RefreshResetEventState.Unload, systemWithDeviceToReset, device, message, RefreshResetActionType.TimedOut);
            EventAggregator.GetEvent<RefreshResetEvent>().Publish(payload);

            this.deviceToResetDescription = string.Empty;
        }

        #endregion Protected Methods

        /// <summary>
        /// Gets executable's version. Returns "Version Not Found" if the file not found.
        /// </summary>
        /// <param name="executableName">Name of the executable.</param>
        /// <returns>Executable's version number.</returns>
        private string GetExecutableVersion(string executableName)
        {
            try
            {
                // This value is returned when the file is missing or has no file version. Other
                // errors are rethrown wrapped.
                string versionToReturn = "Version Not Found";

                FileInfo fileInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);
                // The DLL is looked for beside the executing assembly.
                string path = fileInfo.DirectoryName + "\\" + executableName;
                if (File.Exists(path))
                {
                    System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);

                    if (fileVersionInfo.FileVersion != null)
                    {
                        versionToReturn = fileVersionInfo.FileVersion;
                    }
                }

                return versionToReturn;
            }
            catch (Exception ex)
            {
                string message = "GetExecutableVersion failed";
                Logger.Log(message + ex.ToString(), Microsoft.Practices.Prism.Logging.Category.Exception, Microsoft.Practices.Prism.Logging.Priority.High);
                throw new Exceptions.ModelServiceException(message, ex);
            }
        }

        #endregion Private Methods
    }
}
