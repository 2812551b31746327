namespace Talvevan.EZZone.UI.Infrastructure.ViewModels
{
    using Talvevan.EZZone.Model;

    /// <summary>
    /// Contract for Device Affected by Reset
    /// </summary>
    public interface IDeviceResetAffected
    {
        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        IDevice Device { get; }

        /// <summary>
        /// Gets a value indicating whether [remove on reload].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [remove on reload]; otherwise, <c>false</c>.
        /// </value>
        bool RemoveOnReload { get; }

        /// <summary>
        /// Initializes the specified system.
        /// </summary>
        /// <param name="system">The system.</param>
        /// <param name="device">The device.</param>
        void Initialize(IEZSystem system, IDevice device);
    }
}
