namespace Talvevan.EZZone.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;

    using Talvevan.EZZone.Model.Utility;
    using Talvevan.EZZone.Watbus;

    /// <summary>
    /// A member of a feature, holding the attributes last read from (or written to) its device.
    /// </summary>
    internal class Member : IMember
    {
        #region Fields

        /// <summary>
        /// Access attribute bit that allows writing.
        /// </summary>
        private const int ACCESS_WRITE = 0x02;

        /// <summary>
        /// Presentation attribute bits that give the decimals of a floating point value.
        /// </summary>
        private const int PRESENTATION_DECIMALS = 0x0F;

        /// <summary>
        /// Presentation attribute bit of a temperature, shown in the system's temperature units.
        /// </summary>
        private const int PRESENTATION_TEMPERATURE = 0x10;

        /// <summary>
        /// The property names compared by <see cref="Snapshot"/>, in its order.
        /// </summary>
        private static readonly string[] PropertyNames =
        {
            "ValueAsNumber", "ValueAsString", "ValueAsEnum", "ValueAsCmi", "Active", "Writable", "MaxValue",
            "MinValue", "MaxStringLength", "DisplayResolution", "UnitsId", "NameId", "ListOfValues", "Type"
        };

        private readonly Feature feature;
        private WatbusAttributes attributes;
        private int inUseCount;

        #endregion Fields

        #region Constructors

        internal Member(Feature feature, int memberId)
        {
            this.feature = feature;
            this.MemberId = memberId;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the member currently has a value.
        /// </summary>
        public bool Active
        {
            get { return this.attributes != null && this.attributes.Active != 0; }
        }

        /// <summary>
        /// Gets the attributes last read, null when the member has not been read.
        /// </summary>
        public WatbusAttributes Attributes
        {
            get { return this.attributes; }
        }

        /// <summary>
        /// Gets the class id.
        /// </summary>
        public int ClassId
        {
            get { return this.feature.ClassId; }
        }

        /// <summary>
        /// Gets the decimals of a floating point value; other values are whole.
        /// </summary>
        public NumberPrecision DisplayResolution
        {
            get
            {
                if (this.attributes == null || this.attributes.Representation != DataRepresentation.FloatingPoint)
                {
                    return NumberPrecision.Whole;
                }

                return (NumberPrecision)Math.Min(this.attributes.Presentation & PRESENTATION_DECIMALS, (int)NumberPrecision.Exponential);
            }
        }

        /// <summary>
        /// Gets the instance id.
        /// </summary>
        public int InstanceID
        {
            get { return this.feature.InstanceId; }
        }

        /// <summary>
        /// Gets the enumeration values the member can take.
        /// </summary>
        public IEnumerable<int> ListOfValues
        {
            get { return this.attributes.EnumerationList ?? new List<int>(); }
        }

        /// <summary>
        /// Gets the longest text a string member takes (its maximum attribute).
        /// </summary>
        public int MaxStringLength
        {
            get { return (int)this.attributes.MaxLongValue; }
        }

        /// <summary>
        /// Gets the largest value allowed.
        /// </summary>
        public double MaxValue
        {
            get { return this.IsFloat ? this.attributes.MaxFloatValue : this.attributes.MaxLongValue; }
        }

        /// <summary>
        /// Gets the member id.
        /// </summary>
        public int MemberId { get; private set; }

        /// <summary>
        /// Gets the smallest value allowed.
        /// </summary>
        public double MinValue
        {
            get { return this.IsFloat ? this.attributes.MinFloatValue : this.attributes.MinLongValue; }
        }

        /// <summary>
        /// Gets the text id of the member's name.
        /// </summary>
        public int NameId
        {
            get { return this.attributes.NameId; }
        }

        /// <summary>
        /// Gets the kind of value, from the data representation.
        /// </summary>
        public MemberType Type
        {
            get
            {
                if (this.attributes == null)
                {
                    return MemberType.Unknown;
                }

                switch (this.attributes.Representation)
                {
                    case DataRepresentation.EnumeratedList:
                    case DataRepresentation.WideEnumerationList:
                        return this.attributes.EnumerationList != null && this.attributes.EnumerationList.Count > 0 ? MemberType.Enum : MemberType.Indirect;
                    case DataRepresentation.NullTerminatedString:
                    case DataRepresentation.NullTerminatedUTF16String:
                        return MemberType.String;
                    case DataRepresentation.ParameterReference:
                        return MemberType.CMI;
                    case DataRepresentation.ListOfInts:
                        return MemberType.ListOfNumbers;
                    case DataRepresentation.ListOfBytes:
                    case DataRepresentation.Raw:
                    case DataRepresentation.RawShort:
                        return MemberType.File;
                    default:
                        return MemberType.Value;
                }
            }
        }

        /// <summary>
        /// Gets the device's temperature units for a temperature, 0 for other values.
        /// </summary>
        public int UnitsId
        {
            get { return (this.attributes.Presentation & PRESENTATION_TEMPERATURE) != 0 ? this.feature.Device.TemperatureUnits : 0; }
        }

        /// <summary>
        /// Gets or sets the value of a member reference.
        /// </summary>
        public Cmi ValueAsCmi
        {
            get { return this.attributes.ValueAsCmi; }
            set { this.Write(a => a.ValueAsCmi = value); }
        }

        /// <summary>
        /// Gets or sets the value of an enumeration.
        /// </summary>
        public int ValueAsEnum
        {
            get { return (int)this.attributes.ValueAsLong; }
            set { this.Write(a => a.ValueAsLong = value); }
        }

        /// <summary>
        /// Gets or sets the value of a list of numbers.
        /// </summary>
        public List<int> ValueAsListOfNumbers
        {
            get { return this.attributes.ValueAsListOfNumbers; }
            set { this.Write(a => a.ValueAsListOfNumbers = value); }
        }

        /// <summary>
        /// Gets the value rounded to its display resolution, or sets it.
        /// </summary>
        public double ValueAsNumber
        {
            get { return NumberFormatter.FormatValue(this.ValueAsRawNumber, this.DisplayResolution); }
            set { this.ValueAsRawNumber = value; }
        }

        /// <summary>
        /// Gets or sets the value as the device holds it; an integer member takes the nearest whole number.
        /// </summary>
        public double ValueAsRawNumber
        {
            get { return this.IsFloat ? this.attributes.ValueAsFloat : this.attributes.ValueAsLong; }
            set
            {
                this.Write(a =>
                {
                    if (this.IsFloat)
                    {
                        a.ValueAsFloat = (float)value;
                    }
                    else
                    {
                        a.ValueAsLong = (long)Math.Round(value, MidpointRounding.AwayFromZero);
                    }
                });
            }
        }

        /// <summary>
        /// Gets or sets the value of a string.
        /// </summary>
        public string ValueAsString
        {
            get { return this.attributes.ValueAsString; }
            set { this.Write(a => a.ValueAsString = value); }
        }

        /// <summary>
        /// Gets a value indicating whether the access attribute allows writing.
        /// </summary>
        public bool Writable
        {
            get { return (this.attributes.Access & ACCESS_WRITE) != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether the member is shown and its value is to be kept read.
        /// </summary>
        internal bool IsInUse
        {
            get { return this.inUseCount > 0; }
        }

        private bool IsFloat
        {
            get { return this.attributes.Representation == DataRepresentation.FloatingPoint; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Marks the member as shown.
        /// </summary>
        public void InUse()
        {
            Interlocked.Increment(ref this.inUseCount);
        }

        /// <summary>
        /// Checks a number against the member's range.
        /// </summary>
        /// <param name="value">The number.</param>
        /// <returns>True when the number is within the minimum and maximum.</returns>
        public bool IsValid(double value)
        {
            return value >= this.MinValue && value <= this.MaxValue;
        }

        /// <summary>
        /// Undoes one <see cref="InUse"/>.
        /// </summary>
        public void NotInUse()
        {
            if (Interlocked.Decrement(ref this.inUseCount) < 0)
            {
                Interlocked.Increment(ref this.inUseCount);
            }
        }

        /// <summary>
        /// Reads the member's attributes from the device.
        /// </summary>
        internal void Load()
        {
            this.SetAttributes(this.feature.Device.Read(this.ClassId, this.InstanceID, this.MemberId));
        }

        /// <summary>
        /// Raises PropertyChanged for one property.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        internal void Notify(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Writes a changed copy of the attributes to the device and keeps it.
        /// </summary>
        private void Write(Action<WatbusAttributes> change)
        {
            WatbusAttributes written = new WatbusAttributes(this.attributes);
            change(written);
            this.feature.Device.Write(this.ClassId, this.InstanceID, this.MemberId, written);
            this.SetAttributes(written);
        }

        /// <summary>
        /// Replaces the attributes and raises PropertyChanged for each property whose value changed.
        /// </summary>
        private void SetAttributes(WatbusAttributes value)
        {
            object[] before = this.Snapshot();
            this.attributes = value;
            object[] after = this.Snapshot();
            for (int i = 0; i < PropertyNames.Length; i++)
            {
                if (!object.Equals(before[i], after[i]))
                {
                    this.Notify(PropertyNames[i]);
                }
            }
        }

        /// <summary>
        /// Takes the values of the properties named in <see cref="PropertyNames"/>.
        /// </summary>
        private object[] Snapshot()
        {
            if (this.attributes == null)
            {
                return new object[PropertyNames.Length];
            }

            return new object[]
            {
                this.ValueAsRawNumber, this.ValueAsString, this.ValueAsEnum, Convert.ToString(this.ValueAsCmi), this.Active, this.Writable, this.MaxValue,
                this.MinValue, this.MaxStringLength, this.DisplayResolution, this.UnitsId, this.NameId, string.Join(",", this.ListOfValues), this.Type
            };
        }

        #endregion Methods
    }
}
