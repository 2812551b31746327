namespace Talvevan.EZZone.Model.Profiles
{
    using System.Linq;

    using Talvevan.EZZone.Model.Utility;

    /// <summary>
    /// A profile: one instance of a device's profile class. Its members below
    /// <see cref="DeviceClassIDs.PROFILE_FIRST_STEP_MEMBER"/> describe the profile, the others its steps.
    /// </summary>
    internal class Profile : IProfile
    {
        #region Fields

        private readonly Feature feature;

        #endregion Fields

        #region Constructors

        internal Profile(ProfileContainerBase coordinator, Feature feature)
        {
            this.Coordinator = coordinator;
            this.feature = feature;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the device's profiles the profile is one of.
        /// </summary>
        public ProfileContainerBase Coordinator { get; private set; }

        /// <summary>
        /// Gets the device.
        /// </summary>
        public IDevice Device
        {
            get { return this.Coordinator.Device; }
        }

        /// <summary>
        /// Gets the profile's name.
        /// </summary>
        public string Name
        {
            get { return this.feature.Member(DeviceClassIDs.PROFILE_NAME).ValueAsString; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Reads the step members again.
        /// </summary>
        public void LoadProfileSteps()
        {
            foreach (Member member in this.feature.Members.Where(m => m.MemberId >= DeviceClassIDs.PROFILE_FIRST_STEP_MEMBER))
            {
                member.Load();
            }
        }

        /// <summary>
        /// Reads the members describing the profile again.
        /// </summary>
        public void Reload()
        {
            foreach (Member member in this.feature.Members.Where(m => m.MemberId < DeviceClassIDs.PROFILE_FIRST_STEP_MEMBER))
            {
                member.Load();
            }
        }

        #endregion Methods
    }
}
