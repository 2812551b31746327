namespace Talvevan.EZZone.Model.Profiles
{
    using System.Collections.Generic;
    using System.Linq;

    using Talvevan.EZZone.Model.Utility;

    /// <summary>
    /// The profiles of a device: the instances of its profile class whose profile id is not 0.
    /// </summary>
    public class ProfileContainerBase
    {
        #region Fields

        private readonly int profileClass;
        private List<IProfile> profiles;

        #endregion Fields

        #region Constructors

        internal ProfileContainerBase(IDevice device, int profileClass)
        {
            this.Device = device;
            this.profileClass = profileClass;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the device.
        /// </summary>
        public IDevice Device { get; private set; }

        /// <summary>
        /// Gets the lowest profile id no instance uses.
        /// </summary>
        public int NextAvailableProfileID
        {
            get
            {
                List<int> used = this.Device.Instances(this.profileClass).Select(i => (int)this.Device.Feature(this.profileClass, i).Member(DeviceClassIDs.PROFILE_ID).ValueAsNumber).ToList();
                int id = 1;
                while (used.Contains(id))
                {
                    id++;
                }

                return id;
            }
        }

        /// <summary>
        /// Gets the profiles, read on first use.
        /// </summary>
        internal IList<IProfile> Profiles
        {
            get
            {
                if (this.profiles == null)
                {
                    this.Reload();
                }

                return this.profiles;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Reads every instance of the profile class again and lists those in use.
        /// </summary>
        public void Reload()
        {
            List<IProfile> found = new List<IProfile>();
            foreach (int instance in this.Device.Instances(this.profileClass))
            {
                Feature feature = (Feature)this.Device.Feature(this.profileClass, instance);
                feature.Load(true);
                if (feature.Member(DeviceClassIDs.PROFILE_ID).ValueAsNumber != 0)
                {
                    found.Add(new Profile(this, feature));
                }
            }

            this.profiles = found;
        }

        #endregion Methods
    }
}
