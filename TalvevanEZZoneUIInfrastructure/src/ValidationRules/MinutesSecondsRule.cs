/*
 * Accepts numbers from 0 through 59 inclusive, as for a minutes or seconds field. Fractions such
 * as 30.5 also pass because the text is parsed as a double.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Talvevan.EZZone.UI.Infrastructure.ValidationRules
{
    public class MinutesSecondsRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            double timeValue = 0;
            if (Double.TryParse(value.ToString(), out timeValue) && timeValue >= 0 && timeValue <= 59)
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, "Value must be between 0 and 59");
        }
    }
}
