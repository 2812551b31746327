/*
 * WPF validation rule that accepts text parsing as a double strictly between MinimumValue and
 * MaximumValue. Both bounds are exclusive and default to the ends of the double range.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Talvevan.EZZone.UI.Infrastructure.ValidationRules
{
    public class DoubleRule : ValidationRule
    {
        private double minimumValue = Double.MinValue;
        public double MinimumValue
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


        private double maximumValue = Double.MaxValue;
        public double MaximumValue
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
            // A null input throws instead of returning a failed result.
            if (value == null)
                throw new ArgumentNullException("value");

            double inputValue = 0;
            // Parses the value's ToString form with the current culture; the cultureInfo argument
            // is not used.
            bool isNumber = double.TryParse(value.ToString(), out inputValue);
            if (!isNumber)
            {
                return new ValidationResult(false, "Value must be a valid number");
            }

            // The bound is exclusive: with MinimumValue 0, an input of 0 fails and 0.001 passes.
            if (inputValue <= MinimumValue)
            {
                return new ValidationResult(false, string.Format("Value must be greater than {0}", MinimumValue));
            }

            // Likewise, an input equal to MaximumValue is rejected.
            if (inputValue >= MaximumValue)
            {
                return new ValidationResult(false, string.Format("Value must be less than {0}", MaximumValue));
            }

            return new ValidationResult(true, null);
        }
    }
}
