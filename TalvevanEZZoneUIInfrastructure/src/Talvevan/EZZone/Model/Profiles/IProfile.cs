namespace Talvevan.EZZone.Model.Profiles
{
    /// <summary>
    /// A profile of a device.
    /// </summary>
    public interface IProfile
    {
        /// <summary>
        /// Gets the device's profiles the profile is one of.
        /// </summary>
        ProfileContainerBase Coordinator { get; }

        /// <summary>
        /// Gets the device.
        /// </summary>
        IDevice Device { get; }

        /// <summary>
        /// Gets the profile's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Reads the profile's steps again.
        /// </summary>
        void LoadProfileSteps();

        /// <summary>
        /// Reads the profile's id, name and settings again.
        /// </summary>
        void Reload();
    }
}
