namespace Talvevan.EZZone.Model.Utility
{
    using System.Collections.Generic;

    /// <summary>
    /// Members whose exponential display resolution is shown with three decimals instead.
    /// </summary>
    public static class OverrideMemberPrecision
    {
        #region Fields

        /// <summary>
        /// The members as pairs of class id (key) and member id (value): the control loop's
        /// proportional band and integral time.
        /// </summary>
        public static readonly List<KeyValuePair<int, int>> OverridePrecFromExpToThousIDs = new List<KeyValuePair<int, int>>
        {
            new KeyValuePair<int, int>(97, 9),
            new KeyValuePair<int, int>(97, 10)
        };

        #endregion Fields
    }
}
