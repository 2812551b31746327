namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// An interface type on which at least one location is available, with its display text.
    /// </summary>
    public class WatbusInterface
    {
        #region Constructors
        /// <summary>
        /// An interface type with its display text, for example "USB".
        /// </summary>
        public WatbusInterface(InterfaceType interfaceType, string description)
        {
            Interface = interfaceType;
            Description = description;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The interface type.
        /// </summary>
        public InterfaceType Interface { get; private set; }

        /// <summary>
        /// Callers may replace it, for example with localized text.
        /// </summary>
        public string Description { get; set; }
        #endregion
    }
}
