namespace Talvevan.EZZone.Model.Utility
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Rounds and formats numbers to a <see cref="NumberPrecision"/>, in the current culture.
    /// </summary>
    public static class NumberFormatter
    {
        #region Properties

        /// <summary>
        /// Gets the current culture's decimal separator.
        /// </summary>
        public static string NumberDecimalSeparator
        {
            get { return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the numeric format string of a precision, for double.ToString.
        /// </summary>
        /// <param name="precision">The precision.</param>
        /// <returns>The format string, for example "0.00" for hundredths.</returns>
        public static string FormatString(NumberPrecision precision)
        {
            switch (precision)
            {
                case NumberPrecision.Tenths:
                    return "0.0";
                case NumberPrecision.Hundredths:
                    return "0.00";
                case NumberPrecision.Thousands:
                    return "0.000";
                case NumberPrecision.Exponential:
                    return "0.000E+0";
                default:
                    return "0";
            }
        }

        /// <summary>
        /// Rounds a number to a precision, halves away from zero; exponential keeps four significant digits.
        /// </summary>
        /// <param name="value">The number.</param>
        /// <param name="precision">The precision.</param>
        /// <returns>The rounded number.</returns>
        public static double FormatValue(double value, NumberPrecision precision)
        {
            if (precision == NumberPrecision.Exponential)
            {
                return double.Parse(value.ToString(FormatString(precision)));
            }

            return Math.Round(value, (int)precision, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Rounds a number to a precision and formats it.
        /// </summary>
        /// <param name="value">The number.</param>
        /// <param name="precision">The precision.</param>
        /// <returns>The text, for example "1.3" for 1.25 in tenths.</returns>
        public static string FormatValueToString(double value, NumberPrecision precision)
        {
            return FormatValue(value, precision).ToString(FormatString(precision));
        }

        #endregion Methods
    }
}
