namespace Talvevan.EZZone.Model
{
    using Talvevan.EZZone.Watbus;

    /// <summary>
    /// Called when a device has come back after a reset; args is the device's <see cref="DeviceIdentifier"/>.
    /// </summary>
    /// <param name="sender">The system the device is in.</param>
    /// <param name="args">The <see cref="DeviceIdentifier"/> of the device.</param>
    public delegate void ResetCompleteHandler(object sender, object args);

    /// <summary>
    /// Names a device on the bus by its type and zone.
    /// </summary>
    public class DeviceIdentifier
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceIdentifier"/> class.
        /// </summary>
        /// <param name="type">The device type.</param>
        /// <param name="zone">The zone.</param>
        public DeviceIdentifier(DeviceType type, int zone)
        {
            this.Type = type;
            this.Zone = zone;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the device type.
        /// </summary>
        public DeviceType Type { get; private set; }

        /// <summary>
        /// Gets the zone.
        /// </summary>
        public int Zone { get; private set; }

        #endregion Properties
    }
}
