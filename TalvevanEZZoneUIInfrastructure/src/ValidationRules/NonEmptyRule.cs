/*
 * Fails input that is empty or only whitespace. A non-null value that is not a string also fails,
 * because the as cast yields null.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Talvevan.EZZone.UI.Infrastructure.ValidationRules
{
    public class NonEmptyRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            string stringValue = value as string;
            if (string.IsNullOrWhiteSpace(stringValue))
            {
                return new ValidationResult(false, "Field cannot be empty");
            }

            return new ValidationResult(true, null);
        }
    }
}
