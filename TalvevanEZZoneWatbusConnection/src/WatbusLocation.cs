namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// One place a bus can be opened: a COM port number, a USB port index or an Ethernet host
    /// ("host" or "host:port"). Two locations are equal when their interface and location are.
    /// </summary>
    public class WatbusLocation
    {
        #region Constructors
        /// <summary>
        /// The port lists pass a name and details as well; they are not kept, since only the
        /// interface, location and description are read.
        /// </summary>
        /// <param name="interfaceType">The interface the location is on.</param>
        /// <param name="location">The port or host to open, for example "5" or "127.0.0.1:47808".</param>
        /// <param name="name">The display name, for example "COM5".</param>
        /// <param name="description">The text shown for the location.</param>
        /// <param name="details">Further text about the port, such as the device it reports.</param>
        public WatbusLocation(InterfaceType interfaceType, string location, string name, string description, string details)
        {
            Interface = interfaceType;
            Location = location;
            Description = description;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The interface the location is on.
        /// </summary>
        public InterfaceType Interface { get; private set; }

        /// <summary>
        /// The port or host to open.
        /// </summary>
        public string Location { get; private set; }

        /// <summary>
        /// Callers may replace it, for example with localized text.
        /// </summary>
        public string Description { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// True for a location with the same interface and location.
        /// </summary>
        public override bool Equals(object obj)
        {
            WatbusLocation other = obj as WatbusLocation;
            return other != null && other.Interface == Interface && string.Equals(other.Location, Location);
        }

        /// <summary>
        /// Agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Interface.GetHashCode() ^ (Location == null ? 0 : Location.GetHashCode());
        }

        /// <summary>
        /// The description.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }
        #endregion
    }
}
