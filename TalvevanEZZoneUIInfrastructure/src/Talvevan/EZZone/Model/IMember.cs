namespace Talvevan.EZZone.Model
{
    using System.Collections.Generic;
    using System.ComponentModel;

    using Talvevan.EZZone.Watbus;

    /// <summary>
    /// One member (parameter) of a feature. Raises PropertyChanged with the name of each property
    /// whose value changes when the member is read or written, and "Type" when its type becomes known.
    /// </summary>
    public interface IMember : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a value indicating whether the member currently has a value.
        /// </summary>
        bool Active { get; }

        /// <summary>
        /// Gets the attributes last read, null when the member has not been read.
        /// </summary>
        WatbusAttributes Attributes { get; }

        /// <summary>
        /// Gets the class id.
        /// </summary>
        int ClassId { get; }

        /// <summary>
        /// Gets the number of decimals the value is shown with.
        /// </summary>
        NumberPrecision DisplayResolution { get; }

        /// <summary>
        /// Gets the instance id.
        /// </summary>
        int InstanceID { get; }

        /// <summary>
        /// Gets the choices of an enumeration (their values, which are also their text ids).
        /// </summary>
        IEnumerable<int> ListOfValues { get; }

        /// <summary>
        /// Gets the longest text a string member takes.
        /// </summary>
        int MaxStringLength { get; }

        /// <summary>
        /// Gets the largest value allowed.
        /// </summary>
        double MaxValue { get; }

        /// <summary>
        /// Gets the member id.
        /// </summary>
        int MemberId { get; }

        /// <summary>
        /// Gets the smallest value allowed.
        /// </summary>
        double MinValue { get; }

        /// <summary>
        /// Gets the text id of the member's name.
        /// </summary>
        int NameId { get; }

        /// <summary>
        /// Gets the kind of value.
        /// </summary>
        MemberType Type { get; }

        /// <summary>
        /// Gets the text id of the value's units, 0 when it has none.
        /// </summary>
        int UnitsId { get; }

        /// <summary>
        /// Gets or sets the value of a member reference; setting writes it to the device.
        /// </summary>
        Cmi ValueAsCmi { get; set; }

        /// <summary>
        /// Gets or sets the value of an enumeration; setting writes it to the device.
        /// </summary>
        int ValueAsEnum { get; set; }

        /// <summary>
        /// Gets or sets the value of a list of numbers; setting writes it to the device.
        /// </summary>
        List<int> ValueAsListOfNumbers { get; set; }

        /// <summary>
        /// Gets the value rounded to <see cref="DisplayResolution"/>, or sets it, writing it to the device.
        /// </summary>
        double ValueAsNumber { get; set; }

        /// <summary>
        /// Gets the value as the device holds it, or sets it, writing it to the device.
        /// </summary>
        double ValueAsRawNumber { get; set; }

        /// <summary>
        /// Gets or sets the value of a string; setting writes it to the device.
        /// </summary>
        string ValueAsString { get; set; }

        /// <summary>
        /// Gets a value indicating whether the member can be written.
        /// </summary>
        bool Writable { get; }

        /// <summary>
        /// Marks the member as shown, so its value keeps being read from the device.
        /// </summary>
        void InUse();

        /// <summary>
        /// Checks a number against the member's range.
        /// </summary>
        /// <param name="value">The number.</param>
        /// <returns>True when the number is within the minimum and maximum.</returns>
        bool IsValid(double value);

        /// <summary>
        /// Undoes one <see cref="InUse"/>.
        /// </summary>
        void NotInUse();
    }
}
