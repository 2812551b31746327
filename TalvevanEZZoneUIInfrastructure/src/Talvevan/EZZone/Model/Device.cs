namespace Talvevan.EZZone.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Talvevan.EZZone.Model.FunctionBlocks;
    using Talvevan.EZZone.Model.Profiles;
    using Talvevan.EZZone.Model.Utility;
    using Talvevan.EZZone.Watbus;
    using Talvevan.EZZone.Watbus.Connection;

    /// <summary>
    /// A device of a system. An online device reads and writes its members over its system's bus
    /// connection; an offline device reads them from, and writes them to, the attributes of its
    /// system file (its image). Classes, instances and members are read once and kept until the
    /// device is rebuilt.
    /// </summary>
    internal class Device : IDevice
    {
        #region Fields

        private readonly IWatbusData bus;
        private readonly Dictionary<Tuple<int, int, int>, WatbusAttributes> image;
        private readonly Dictionary<int, List<int>> instances = new Dictionary<int, List<int>>();
        private readonly Dictionary<int, List<int>> classMembers = new Dictionary<int, List<int>>();
        private readonly Dictionary<int, int> classNameIds = new Dictionary<int, int>();
        private readonly Dictionary<Tuple<int, int>, Feature> features = new Dictionary<Tuple<int, int>, Feature>();
        private readonly HashSet<Tuple<int, int, int>> registeredProducers = new HashSet<Tuple<int, int, int>>();
        private List<int> classes;
        private List<IFunctionBlock> functionBlocks;
        private ProfileContainerBase profileCoordinator;
        private int? temperatureUnits;
        private EventHandler deviceClosed;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Device"/> class.
        /// </summary>
        /// <param name="system">The system; its bus connection is used when it has one.</param>
        /// <param name="type">The device type.</param>
        /// <param name="zone">The zone.</param>
        /// <param name="partNumber">The part number.</param>
        /// <param name="revision">The firmware revision.</param>
        /// <param name="name">The device's name.</param>
        /// <param name="image">The members' attributes of an offline device; null for an online one.</param>
        internal Device(EZSystemBase system, DeviceType type, int zone, string partNumber, string revision, string name, IEnumerable<WatbusAttributes> image)
        {
            this.bus = system.Bus;
            this.ProductType = type;
            this.Zone = zone;
            this.PartNumber = partNumber;
            this.SoftwareRevision = revision;
            this.Description = name;
            if (image != null)
            {
                this.image = new Dictionary<Tuple<int, int, int>, WatbusAttributes>();
                foreach (WatbusAttributes attributes in image)
                {
                    this.image[Tuple.Create(attributes.ClassId, attributes.Instance, attributes.MemberId)] = attributes;
                }
            }
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised when the device has left the bus or its system has closed.
        /// </summary>
        public event EventHandler DeviceClosed
        {
            add { this.deviceClosed += value; }
            remove { this.deviceClosed -= value; }
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets the ids of the device's classes.
        /// </summary>
        public IList<int> Classes
        {
            get
            {
                if (this.classes == null)
                {
                    this.classes = this.bus == null ? this.image.Keys.Select(k => k.Item1).Distinct().OrderBy(c => c).ToList() : this.OnBus(() => this.bus.GetDeviceClasses(this.ProductType, this.Zone));
                }

                return this.classes;
            }
        }

        /// <summary>
        /// Gets the device's name.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the zone, name and part number in one text.
        /// </summary>
        public string FullDescription
        {
            get { return string.Format("{0}: {1} ({2})", this.Zone, this.Description, this.PartNumber); }
        }

        /// <summary>
        /// Gets the instances of the function block, control loop and cascade classes.
        /// </summary>
        public IEnumerable<IFunctionBlock> FunctionBlocks
        {
            get
            {
                if (this.functionBlocks == null)
                {
                    this.functionBlocks = new List<IFunctionBlock>();
                    foreach (int classId in this.Classes)
                    {
                        TypeOfInstance type = ClassTypeIDs.IDs[classId];
                        if (type == TypeOfInstance.FunctionBlock || type == TypeOfInstance.Control || type == TypeOfInstance.Cascade)
                        {
                            foreach (int instance in this.Instances(classId))
                            {
                                this.functionBlocks.Add(type == TypeOfInstance.Cascade ? new CascadeBlock(this, classId, instance) :
                                                        type == TypeOfInstance.Control ? new ControlLoop2Block(this, classId, instance) :
                                                        new FunctionBlockBase(this, classId, instance));
                            }
                        }
                    }
                }

                return this.functionBlocks;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device is not being reset.
        /// </summary>
        public bool IsDeviceReady
        {
            get { return !this.Resetting; }
        }

        /// <summary>
        /// Gets a value indicating whether the administrator is logged in.
        /// </summary>
        public bool LoggedInAsAdmin
        {
            get { return this.SecurityValue(DeviceClassIDs.SECURITY_LOGIN) == DeviceClassIDs.LOGIN_ADMIN; }
        }

        /// <summary>
        /// Gets a value indicating whether the maintenance user is logged in.
        /// </summary>
        public bool LoggedInAsMaintenanceUser
        {
            get { return this.SecurityValue(DeviceClassIDs.SECURITY_LOGIN) == DeviceClassIDs.LOGIN_MAINTENANCE; }
        }

        /// <summary>
        /// Gets a value indicating whether the user with password is logged in.
        /// </summary>
        public bool LoggedInAsUser
        {
            get { return this.SecurityValue(DeviceClassIDs.SECURITY_LOGIN) == DeviceClassIDs.LOGIN_USER; }
        }

        /// <summary>
        /// Gets the maintenance user's access.
        /// </summary>
        public SecurityAccess MaintenanceUserProfileAccess
        {
            get { return (SecurityAccess)this.SecurityValue(DeviceClassIDs.SECURITY_MAINTENANCE_ACCESS); }
        }

        /// <summary>
        /// Gets the part number.
        /// </summary>
        public string PartNumber { get; private set; }

        /// <summary>
        /// Gets the part number with the options after the dash (after the third character when
        /// there is none) replaced by X: another part number may differ there and still fit.
        /// </summary>
        public string PartNumberMask
        {
            get
            {
                int fixedLength = Math.Min(this.PartNumber.Contains("-") ? this.PartNumber.IndexOf('-') + 1 : 3, this.PartNumber.Length);
                return this.PartNumber.Substring(0, fixedLength) + new string('X', this.PartNumber.Length - fixedLength);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the reading of members in use is paused.
        /// </summary>
        public bool PauseSubscriptionThread { get; set; }

        /// <summary>
        /// Gets the device type the device answers as on the bus.
        /// </summary>
        public DeviceType ProductType { get; private set; }

        /// <summary>
        /// Gets the device's first class whose instances are profiles, 0 when it has none.
        /// </summary>
        public int ProfileClass
        {
            get { return this.Classes.FirstOrDefault(c => ClassTypeIDs.IDs[c] == TypeOfInstance.Profile); }
        }

        /// <summary>
        /// Gets the device's profiles, null when it has none.
        /// </summary>
        public ProfileContainerBase ProfileCoordinator
        {
            get
            {
                if (this.profileCoordinator == null && this.SupportsProfiles)
                {
                    this.profileCoordinator = new ProfileContainerBase(this, this.ProfileClass);
                }

                return this.profileCoordinator;
            }
        }

        /// <summary>
        /// Gets the device's profiles.
        /// </summary>
        public IList<IProfile> Profiles
        {
            get { return this.SupportsProfiles ? this.ProfileCoordinator.Profiles : new List<IProfile>(); }
        }

        /// <summary>
        /// Gets a value indicating whether security is switched on.
        /// </summary>
        public bool SecurityEnabled
        {
            get { return this.SecurityValue(DeviceClassIDs.SECURITY_ENABLED) != 0; }
        }

        /// <summary>
        /// Gets the firmware revision.
        /// </summary>
        public string SoftwareRevision { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the device manager has the restore action member.
        /// </summary>
        public bool SupportsDefaultingBeforeImport
        {
            get { return this.Feature(DeviceClassIDs.DEVICE_MANAGER, 1).MemberIds.Contains(DeviceClassIDs.DEVICE_MANAGER_RESET_ACTION); }
        }

        /// <summary>
        /// Gets a value indicating whether the device has the network class of a modular I/O product.
        /// </summary>
        public bool SupportsModularIOProduct
        {
            get { return this.Classes.Contains(DeviceClassIDs.NETWORK); }
        }

        /// <summary>
        /// Gets a value indicating whether the device has a device manager per plug-in module.
        /// </summary>
        public bool SupportsPluggableModules
        {
            get { return this.Instances(DeviceClassIDs.DEVICE_MANAGER).Count > 1; }
        }

        /// <summary>
        /// Gets a value indicating whether the device has a profile class.
        /// </summary>
        public bool SupportsProfiles
        {
            get { return this.ProfileClass != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether the device has the security class.
        /// </summary>
        public bool SupportsSecurity
        {
            get { return this.Classes.Contains(DeviceClassIDs.SECURITY); }
        }

        /// <summary>
        /// Gets the access of the user without password.
        /// </summary>
        public SecurityAccess UserWithOutPasswordProfileAccess
        {
            get { return (SecurityAccess)this.SecurityValue(DeviceClassIDs.SECURITY_NO_PASSWORD_ACCESS); }
        }

        /// <summary>
        /// Gets the access of the user with password.
        /// </summary>
        public SecurityAccess UserWithPasswordProfileAccess
        {
            get { return (SecurityAccess)this.SecurityValue(DeviceClassIDs.SECURITY_PASSWORD_ACCESS); }
        }

        /// <summary>
        /// Gets the zone.
        /// </summary>
        public int Zone { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is being reset.
        /// </summary>
        internal bool Resetting { get; set; }

        /// <summary>
        /// Gets the temperature units of temperature members: the value set by the system, else
        /// the device's own (class 3, instance 1, member 5), else 0. Setting it tells the members.
        /// </summary>
        internal int TemperatureUnits
        {
            get
            {
                if (this.temperatureUnits == null)
                {
                    this.temperatureUnits = 0;
                    if (this.Classes.Contains(DeviceClassIDs.TEMPERATURE) && this.Feature(DeviceClassIDs.TEMPERATURE, 1).MemberIds.Contains(DeviceClassIDs.TEMPERATURE_UNITS))
                    {
                        this.temperatureUnits = this.Feature(DeviceClassIDs.TEMPERATURE, 1).Member(DeviceClassIDs.TEMPERATURE_UNITS).ValueAsEnum;
                    }
                }

                return this.temperatureUnits.Value;
            }

            set
            {
                this.temperatureUnits = value;
                foreach (Member member in this.LoadedMembers())
                {
                    member.Notify("UnitsId");
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the text id of a class's name: read from the device (and noted in
        /// <see cref="ClassNameIDs"/>), or for an offline device taken from <see cref="ClassNameIDs"/>.
        /// </summary>
        /// <param name="classId">The class id.</param>
        /// <returns>The text id.</returns>
        public int ClassNameId(int classId)
        {
            int nameId;
            if (!this.classNameIds.TryGetValue(classId, out nameId))
            {
                if (this.bus == null)
                {
                    ClassNameIDs.IDs.TryGetValue(classId, out nameId);
                }
                else
                {
                    nameId = this.OnBus(() => this.bus.GetClassNameId(this.ProductType, this.Zone, classId));
                    lock (ClassNameIDs.IDs)
                    {
                        ClassNameIDs.IDs[classId] = nameId;
                    }
                }

                this.classNameIds[classId] = nameId;
            }

            return nameId;
        }

        /// <summary>
        /// Removes every handler of <see cref="DeviceClosed"/>.
        /// </summary>
        public void ClearDeviceClosedEventHandlers()
        {
            this.deviceClosed = null;
        }

        /// <summary>
        /// Deletes every profile by clearing its profile id, then reads the profiles again.
        /// </summary>
        public void DeleteAllProfiles()
        {
            foreach (int instance in this.Instances(this.ProfileClass))
            {
                IMember profileId = this.Feature(this.ProfileClass, instance).Member(DeviceClassIDs.PROFILE_ID);
                if (profileId.ValueAsNumber != 0)
                {
                    profileId.ValueAsNumber = 0;
                }
            }

            this.ProfileCoordinator.Reload();
        }

        /// <summary>
        /// Gets one instance of a class.
        /// </summary>
        /// <param name="classId">The class id.</param>
        /// <param name="instance">The instance.</param>
        /// <returns>The feature.</returns>
        public IFeature Feature(int classId, int instance)
        {
            lock (this.features)
            {
                Feature feature;
                if (!this.features.TryGetValue(Tuple.Create(classId, instance), out feature))
                {
                    feature = new Feature(this, classId, instance);
                    this.features.Add(Tuple.Create(classId, instance), feature);
                }

                return feature;
            }
        }

        /// <summary>
        /// Gets the instances of a class.
        /// </summary>
        /// <param name="classId">The class id.</param>
        /// <returns>A copy of the instance ids.</returns>
        public List<int> Instances(int classId)
        {
            List<int> ids;
            if (!this.instances.TryGetValue(classId, out ids))
            {
                ids = this.bus == null ? this.image.Keys.Where(k => k.Item1 == classId).Select(k => k.Item2).Distinct().OrderBy(i => i).ToList() : this.OnBus(() => this.bus.GetClassInstances(this.ProductType, this.Zone, classId));
                this.instances[classId] = ids;
            }

            return new List<int>(ids);
        }

        /// <summary>
        /// Keeps the producer's member read while the producer is selected; a producer is counted once.
        /// </summary>
        /// <param name="producer">The producer.</param>
        public void RegisterProducer(IProducer producer)
        {
            IFeature feature = this.Feature(producer.FunctionBlock.FunctionBlockID, producer.FunctionBlock.Instance);
            if (feature.MemberIds.Contains(producer.MemberID) && this.registeredProducers.Add(Tuple.Create(producer.FunctionBlock.FunctionBlockID, producer.FunctionBlock.Instance, producer.MemberID)))
            {
                feature.Member(producer.MemberID).InUse();
            }
        }

        /// <summary>
        /// Gets the members of one instance of a class, read per class from the device.
        /// </summary>
        internal List<int> MemberIds(int classId, int instance)
        {
            if (this.bus == null)
            {
                return this.image.Keys.Where(k => k.Item1 == classId && k.Item2 == instance).Select(k => k.Item3).OrderBy(m => m).ToList();
            }

            List<int> ids;
            if (!this.classMembers.TryGetValue(classId, out ids))
            {
                ids = this.OnBus(() => this.bus.GetClassMembers(this.ProductType, this.Zone, classId));
                this.classMembers[classId] = ids;
            }

            return new List<int>(ids);
        }

        /// <summary>
        /// Reads all attributes of a member.
        /// </summary>
        internal WatbusAttributes Read(int classId, int instance, int memberId)
        {
            if (this.bus == null)
            {
                return new WatbusAttributes(this.image[Tuple.Create(classId, instance, memberId)]);
            }

            return this.OnBus(() => this.bus.GetAllAttributes(this.ProductType, this.Zone, classId, instance, memberId));
        }

        /// <summary>
        /// Writes a member's value in its data representation.
        /// </summary>
        internal void Write(int classId, int instance, int memberId, WatbusAttributes attributes)
        {
            if (this.bus == null)
            {
                this.image[Tuple.Create(classId, instance, memberId)] = new WatbusAttributes(attributes);
                return;
            }

            this.OnBus(() =>
            {
                switch (attributes.Representation)
                {
                    case DataRepresentation.FloatingPoint:
                        this.bus.SetValue(this.ProductType, this.Zone, classId, instance, memberId, attributes.Representation, attributes.ValueAsFloat);
                        break;
                    case DataRepresentation.NullTerminatedString:
                    case DataRepresentation.NullTerminatedUTF16String:
                        this.bus.SetValue(this.ProductType, this.Zone, classId, instance, memberId, attributes.Representation, attributes.ValueAsString);
                        break;
                    case DataRepresentation.ParameterReference:
                        this.bus.SetValue(this.ProductType, this.Zone, classId, instance, memberId, attributes.Representation, attributes.ValueAsCmi);
                        break;
                    case DataRepresentation.ListOfInts:
                        this.bus.SetValue(this.ProductType, this.Zone, classId, instance, memberId, attributes.Representation, attributes.ValueAsListOfNumbers);
                        break;
                    default:
                        this.bus.SetValue(this.ProductType, this.Zone, classId, instance, memberId, attributes.Representation, attributes.ValueAsLong);
                        break;
                }

                return true;
            });
        }

        /// <summary>
        /// Checks whether the device answers on the bus (a read of class 1, instance 1, member 1).
        /// </summary>
        internal bool Ping()
        {
            try
            {
                return this.bus != null && this.OnBus(() => this.bus.GetValue(this.ProductType, this.Zone, DeviceClassIDs.DEVICE_MANAGER, 1, 1)) != null;
            }
            catch (Exception ex)
            {
                Model.ConsoleMessage(string.Format("Zone {0} does not answer: {1}", this.Zone, ex.Message), LoggerCategory.Timeout);
                return false;
            }
        }

        /// <summary>
        /// Forgets everything read from the device, so it is read again on next use.
        /// </summary>
        internal void Rebuild()
        {
            lock (this.features)
            {
                this.features.Clear();
            }

            this.classes = null;
            this.instances.Clear();
            this.classMembers.Clear();
            this.classNameIds.Clear();
            this.registeredProducers.Clear();
            this.functionBlocks = null;
            this.profileCoordinator = null;
            this.temperatureUnits = null;
        }

        /// <summary>
        /// Reads again the members marked in use, unless the reading is paused.
        /// </summary>
        internal void RefreshMembersInUse()
        {
            foreach (Member member in this.LoadedMembers().Where(m => m.IsInUse))
            {
                if (this.PauseSubscriptionThread)
                {
                    return;
                }

                try
                {
                    member.Load();
                }
                catch (Exception ex)
                {
                    Model.ConsoleMessage(string.Format("Zone {0} class {1} member {2} not read: {3}", this.Zone, member.ClassId, member.MemberId, ex.Message), LoggerCategory.Warn);
                }
            }
        }

        /// <summary>
        /// Raises <see cref="DeviceClosed"/>.
        /// </summary>
        internal void RaiseDeviceClosed()
        {
            EventHandler handler = this.deviceClosed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs one request on the bus; the connection's blocking calls must not overlap.
        /// </summary>
        private T OnBus<T>(Func<T> request)
        {
            lock (this.bus)
            {
                return request();
            }
        }

        /// <summary>
        /// Gets the members that have been read, of every feature made so far.
        /// </summary>
        private List<Member> LoadedMembers()
        {
            lock (this.features)
            {
                return this.features.Values.SelectMany(f => f.CreatedMembers).Cast<Member>().Where(m => m.Attributes != null).ToList();
            }
        }

        /// <summary>
        /// Reads a member of the security class; 0 when the device has none.
        /// </summary>
        private int SecurityValue(int memberId)
        {
            return this.SupportsSecurity ? this.Feature(DeviceClassIDs.SECURITY, 1).Member(memberId).ValueAsEnum : 0;
        }

        #endregion Methods
    }
}
