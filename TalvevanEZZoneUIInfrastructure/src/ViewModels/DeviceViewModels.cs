/*
 * Builds WPF view models over a device model: DeviceClassViewModel lists the instances of one
 * class id, and DeviceOnlyViewModel shows zone, part number and thumbnail for a whole device.
 * DeviceClassViewModel lazily creates one InstanceViewModel per instance id and listens to each
 * child's PropertyChanged. When a child becomes selected, it re-raises that as InstanceSelected.
 * DeviceOnlyViewModel loads its thumbnail on first read through the part image service and reports
 * load failures on the event aggregator. Both Close methods unhook and release what the getters
 * created.
 */
#region Using Directives

using Unity;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Talvevan.EZZone.Model;
using Talvevan.EZZone.UI.Infrastructure.Events;
using Talvevan.EZZone.UI.Infrastructure.Exceptions;
using Talvevan.EZZone.UI.Infrastructure.Services;
using Microsoft.Practices.Prism.Logging;

#endregion

namespace Talvevan.EZZone.UI.Infrastructure.ViewModels
{
    /// <summary>
    /// Represents a device class as a view model
    /// </summary>
    public class DeviceClassViewModel : ViewModelBase
    {
        #region Variables

        /// <summary>
        /// Must match the property name the base class raises for IsSelected, or the handler never
        /// sees selection changes.
        /// </summary>
        private const string ISSELECTED = "IsSelected";
        private int classId;
        private IDevice device;
        private ObservableCollection<InstanceViewModel> instances;
        private string displayName;
        private InstanceViewModel instanceViewModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container">The unity container</param>
        /// <param name="device">The device model</param>
        /// <param name="classId">The class id</param>
        public DeviceClassViewModel(IUnityContainer container, IDevice device, int classId) :
            base(container)
        {
            this.device = device;
            this.classId = classId;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised only when a child instance turns selected, never on deselection; the sender is
        /// this class view model, and the child is carried in the args.
        /// </summary>
        public event EventHandler<InstanceSelectedEventArgs> InstanceSelected;
        #endregion

        #region Properties

        /// <summary>
        /// Indicates that this node should be expanded to show its features
        /// </summary>
        public bool IsExpanded
        {
            get;
            set;
        }

        /// <summary>
        /// The name of this class
        /// </summary>
        public string DisplayName
        {
            get
            {
                // The name is built once and cached. For example, a resolved name X and class id 4
                // give "X (4)". Because the id suffix is always present, even an empty resource
                // value still caches.
                if (string.IsNullOrEmpty(displayName))
                {
                    int messageCode = device.ClassNameId(classId);
                    displayName = string.Format("{0} ({1})", ResourceManager.GetValue(messageCode), classId);
                }
                return displayName;
            }
        }

        /// <summary>
        /// The collection of instances in this class
        /// </summary>
        public ObservableCollection<InstanceViewModel> Instances
        {
            get
            {
                // Built once on first read. A class with no instance ids yields an empty, cached
                // collection that is not rebuilt later.
                if (instances == null)
                {
                    instances = new ObservableCollection<InstanceViewModel>();
                    // Create new view models
                    List<int> instanceIDs = device.Instances(classId);
                    foreach (int instanceId in instanceIDs)
                    {
                        IFeature feature = device.Feature(classId, instanceId);
                        InstanceViewModel instaneViewModel = new InstanceViewModel(Container, feature);
                        // Subscribing here is what lets a child's selection bubble up as
                        // InstanceSelected; Close removes this handler.
                        instaneViewModel.PropertyChanged += instanceViewModel_PropertyChanged;
                        instances.Add(instaneViewModel);
                    }
                }
                return instances;
            }
        }

        #endregion

        #region Event handling
        void instanceViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Fires only for an IsSelected change whose new value is true.
            if (e.PropertyName == ISSELECTED && sender is InstanceViewModel && (sender as InstanceViewModel).IsSelected)
            {
                InstanceViewModel instanceViewModel = sender as InstanceViewModel;
                if (instanceViewModel != null)
                {
                    if (InstanceSelected != null)
                    {
                        InstanceSelected(this, new InstanceSelectedEventArgs(instanceViewModel));
                    }
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Close
        /// </summary>
        public override void Close()
        {
            // Reading Instances builds the children if they were never built, so they are created
            // and then closed here.
            foreach (InstanceViewModel instance in Instances)
            {
                instance.PropertyChanged -= instanceViewModel_PropertyChanged;
                instance.Close();
            }
            // Cleared after unsubscribing, so no removed child keeps a handler pointing back at
            // this view model.
            Instances.Clear();
            base.Close();
        }
        #endregion
    }

    /// <summary>
    /// Represents a device when only supporting a device.
    /// </summary>
    public class DeviceOnlyViewModel : ViewModelBase
    {
        #region Variables

        private IPartImageService PartImageService;
        
        private IDevice device;
        private BitmapImage deviceImage;
        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="container">The unity container</param>
        /// <param name="device">The current device</param>
        public DeviceOnlyViewModel(IUnityContainer container, IDevice device) : base(container)
        {
            // Only the constructor rejects null. Close later sets Device to null, which is why
            // every getter below checks for it.
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            // Goes through the property setter, so a PropertyChanged for Device is raised during
            // construction.
            Device = device;

            deviceImage = null;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The current device.  This can be null.
        /// </summary>

        public IDevice Device
        {
            get { return device; }
            set
            {
                device = value;
                RaisePropertyChanged(() => Device);
            }
        }

        /// <summary>
        /// The zone of the current device
        /// </summary>
        public string Zone
        {
            get
            {
                if (Device == null)
                {
                    return string.Empty;
                }
                else
                {
                    return Device.Zone.ToString();
                }
            }
        }

        /// <summary>
        /// Returns the display text for the zone
        /// </summary>
        public string ZoneDescription
        {
            get
            {
                if (Device == null)
                {
                    return string.Empty;
                }
                else
                {
                    // Produces the localized label followed by a space and the zone number.
                    return string.Format(ResourceManager.GetValue("eTEXT_CURRENT_ZONE") + " {0}", Device.Zone);
                }
            }
        }

        /// <summary>
        /// Returns the part number for the device.  This may be blank.
        /// </summary>
        public string PartNumber
        {
            get
            {
                if (Device == null)
                {
                    return string.Empty;
                }
                else
                {
                    return Device.PartNumber;
                }
            }
        }

        /// <summary>
        /// DeviceImage
        /// </summary>
        public BitmapImage DeviceImage
        {
            get
            {
                // Loaded once and cached, including the empty placeholder image. After a
                // PartImageException the field stays null, so a later read retries the load and
                // may publish the error again.
                if (deviceImage == null)
                {
                    if (device == null)
                    {
                        // A non-null empty image is returned so bindings still refresh, matching
                        // the reason given below.
                        deviceImage = new BitmapImage();
                    }
                    else
                    {
                        try
                        {
                            // The service is kept in a field so Close can close it; it stays null
                            // if no load was ever attempted.
                            this.PartImageService = ServiceLocator.Current.GetInstance<IPartImageService>();
                            deviceImage = PartImageService.GetThumbnailImageForDevice(Device.PartNumber);

                            // We are setting this to null instead of leaving it null because a null return value on this property binding will not refresh if notifications are fired
                            if (deviceImage == null)
                            {
                                deviceImage = new BitmapImage();
                            }
                            else
                            {
                                // Freezing makes the image read-only, so WPF can use it from
                                // threads other than the one that loaded it.
                                deviceImage.Freeze();
                            }
                        }
                        catch (PartImageException e)
                        {

                            // Define the message payload
                            MessagePayload payload = new MessagePayload(MessageState.Load, MessageType.Error, Title, e.Message);

                            // Get the event 
                            EventAggregator.GetEvent<MessageEvent>().Publish(payload);
                        }
                    }
                }
                return deviceImage;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Close
        /// </summary>
        public override void Close()
        {
            // The cached image is cleared before Device is nulled. A rebind triggered by that
            // change then gets a fresh empty image instead of the old thumbnail.
            deviceImage = null; 
            Device = null;
            
            // Only non-null if a thumbnail load ran; the field is nulled afterwards so a second
            // Close does not close it again.
            if (this.PartImageService != null)
            {
                this.PartImageService.Close();
            }
            this.PartImageService = null;
            base.Close();
        }
        #endregion
    }
}
