namespace Talvevan.EZZone.Model
{
    #region LoggerCategory

    /// <summary>
    /// The kinds of message the model writes through <see cref="IModelLogger"/>.
    /// </summary>
    public enum LoggerCategory
    {
        /// <summary>
        /// A message with no particular kind.
        /// </summary>
        Undefined,

        /// <summary>
        /// A failure.
        /// </summary>
        Exception,

        /// <summary>
        /// A trace for debugging.
        /// </summary>
        Debug,

        /// <summary>
        /// A warning.
        /// </summary>
        Warn,

        /// <summary>
        /// A time-out.
        /// </summary>
        Timeout,

        /// <summary>
        /// A step of a service's work.
        /// </summary>
        Service,

        /// <summary>
        /// A step the user started from the user interface.
        /// </summary>
        ControlSurface
    }

    #endregion LoggerCategory

    #region ResetState

    /// <summary>
    /// The stages of a device reset.
    /// </summary>
    public enum ResetState
    {
        /// <summary>
        /// No reset is pending.
        /// </summary>
        NotStarted,

        /// <summary>
        /// A device has been registered for a reset.
        /// </summary>
        ResetNeeded,

        /// <summary>
        /// The reset is under way.
        /// </summary>
        Started,

        /// <summary>
        /// The device answered again after the reset.
        /// </summary>
        Completed,

        /// <summary>
        /// The device did not answer in time.
        /// </summary>
        TimedOut
    }

    #endregion ResetState

    #region NumberPrecision

    /// <summary>
    /// The number of decimals a value is shown with; the values are the decimal counts a
    /// floating point member's Presentation attribute gives.
    /// </summary>
    public enum NumberPrecision
    {
        /// <summary>
        /// No decimals.
        /// </summary>
        Whole = 0,

        /// <summary>
        /// One decimal.
        /// </summary>
        Tenths = 1,

        /// <summary>
        /// Two decimals.
        /// </summary>
        Hundredths = 2,

        /// <summary>
        /// Three decimals.
        /// </summary>
        Thousands = 3,

        /// <summary>
        /// Scientific notation.
        /// </summary>
        Exponential = 4
    }

    #endregion NumberPrecision

    #region MemberType

    /// <summary>
    /// The kind of value a member holds, taken from its data representation.
    /// </summary>
    public enum MemberType
    {
        /// <summary>
        /// The member's attributes have not been read yet.
        /// </summary>
        Unknown,

        /// <summary>
        /// A number (integer or floating point).
        /// </summary>
        Value,

        /// <summary>
        /// A text.
        /// </summary>
        String,

        /// <summary>
        /// An enumeration with a list of choices.
        /// </summary>
        Enum,

        /// <summary>
        /// An enumeration whose choices are the numbers from its minimum to its maximum.
        /// </summary>
        Indirect,

        /// <summary>
        /// A reference to another member (class, member, instance).
        /// </summary>
        CMI,

        /// <summary>
        /// A list of numbers.
        /// </summary>
        ListOfNumbers,

        /// <summary>
        /// Raw bytes.
        /// </summary>
        File
    }

    #endregion MemberType

    #region SecurityAccess

    /// <summary>
    /// What a security profile lets its user do.
    /// </summary>
    public enum SecurityAccess
    {
        /// <summary>
        /// No access.
        /// </summary>
        None = 0,

        /// <summary>
        /// Read only.
        /// </summary>
        Read = 1,

        /// <summary>
        /// Read and write.
        /// </summary>
        Write = 2
    }

    #endregion SecurityAccess

    #region TypeOfInstance

    /// <summary>
    /// What the instances of a class are.
    /// </summary>
    public enum TypeOfInstance
    {
        /// <summary>
        /// Plain settings.
        /// </summary>
        None,

        /// <summary>
        /// A function block.
        /// </summary>
        FunctionBlock,

        /// <summary>
        /// A control loop.
        /// </summary>
        Control,

        /// <summary>
        /// A cascade loop.
        /// </summary>
        Cascade,

        /// <summary>
        /// A profile.
        /// </summary>
        Profile
    }

    #endregion TypeOfInstance
}
