/*
 * Reads values from the application's appSettings section as strings, ints or doubles. The numeric
 * readers go through the string reader and turn missing or unparsable values into zero.
 */
using System;
using System.Configuration;

namespace Talvevan.EZZone.UI.Infrastructure.Utility
{
    public static class ConfigurationHelper
    {

        /// <summary>
        /// Gets the string from application settings.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>String representation of the settings value</returns>
        public static string GetStringFromAppSettings(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Argument is missing", key);
            }

            // Get returns null when the key is not present in appSettings.
            string value = ConfigurationManager.AppSettings.Get(key);
            return value;
        }

        public static int GetValueFromAppSettings(string key)
        {
            var value = 0;
            var stringValue = GetStringFromAppSettings(key);
            // TryParse leaves value at 0 on failure, so "abc", "3.5" and a missing key all yield
            // 0.
            int.TryParse(stringValue, out value);

            return value;
        }

        public static double GetDoubleFromAppSettings(string key)
        {
            var value = 0.0;
            var stringValue = GetStringFromAppSettings(key);
            // Parsing follows the current culture, so on a culture that uses a comma as the
            // decimal separator, "1.5" may not parse as one and a half.
            double.TryParse(stringValue, out value);

            return value;
        }
    }
}
