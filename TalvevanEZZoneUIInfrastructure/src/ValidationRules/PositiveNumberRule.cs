/*
 * Accepts zero as well as positive values: "0" passes, while "-0.5" and non-numeric text fail with
 * the same message. A null value throws.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Talvevan.EZZone.UI.Infrastructure.ValidationRules
{
    public class PositiveNumberRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            var numberValue = 0.0;
            if (Double.TryParse(value.ToString(), out numberValue) && numberValue >= 0)
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, "Value must be a positive number");
        }
    }
}
