/*
 * WPF validation rule that accepts text parsing as an Int32 strictly between MinimumValue and
 * MaximumValue, which default to the ends of the Int32 range.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Talvevan.EZZone.UI.Infrastructure.ValidationRules
{
    public class IntegerRule : ValidationRule
    {
        private int minimumValue = Int32.MinValue;
        public int MinimumValue
        {
            get
            {
                return minimumValue;
            }
            set
            {
                minimumValue = value;
            }
        }


        private int maximumValue = Int32.MaxValue;
        public int MaximumValue
        {
            get
            {
                return maximumValue;
            }
            set
            {
                maximumValue = value;
            }
        }


        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A null input throws instead of failing validation.
            if (value == null)
                throw new ArgumentNullException("value");

            int inputValue = 0;
            // Decimal text such as "3.5" and numbers beyond the Int32 range fail parsing and are
            // reported as not an integer.
            bool isInteger = Int32.TryParse(value.ToString(), out inputValue);
            if (!isInteger)
            {
                return new ValidationResult(false, "Value must be a valid integer");
            }

            // The bounds are exclusive, so with the defaults, Int32.MinValue and Int32.MaxValue
            // themselves are rejected. With MinimumValue 0, an input of 0 fails and 1 passes.
            if (inputValue <= MinimumValue)
            {
                return new ValidationResult(false, string.Format("Value must be greater than {0}", MinimumValue));
            }

            if (inputValue >= MaximumValue)
            {
                return new ValidationResult(false, string.Format("Value must be less than {0}", MaximumValue));
            }

            return new ValidationResult(true, null);
        }
    }
}
