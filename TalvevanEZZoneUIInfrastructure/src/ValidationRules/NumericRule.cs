/*
 * Passes any text that parses as a double in the current culture, with no range limit. A null
 * value throws instead.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Talvevan.EZZone.UI.Infrastructure.ValidationRules
{
    public class NumericRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            double inputValue = 0;
            // ToString is used, so boxed numbers are accepted as well as strings.
            bool isNumber = Double.TryParse(value.ToString(), out inputValue);
            if (isNumber)
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, "Value must be a number");
        }
    }
}
