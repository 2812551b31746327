namespace Talvevan.EZZone.Model.Utility
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The text id of each class's name (1 to 255), as the devices report them.
    /// </summary>
    public static class ClassNameIDs
    {
        #region Fields

        /// <summary>
        /// The name's text id per class id: 0 (the unknown text) until a device has reported it.
        /// </summary>
        public static readonly Dictionary<int, int> IDs = Enumerable.Range(1, 255).ToDictionary(classId => classId, classId => 0);

        #endregion Fields
    }
}
