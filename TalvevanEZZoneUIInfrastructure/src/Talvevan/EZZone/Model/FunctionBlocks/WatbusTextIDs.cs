namespace Talvevan.EZZone.Model.FunctionBlocks
{
    using System.Collections.Generic;

    using Talvevan.EZZone.Model.Utility;

    /// <summary>
    /// The text ids function blocks are named with.
    /// </summary>
    public static class WatbusTextIDs
    {
        #region Properties

        /// <summary>
        /// Gets the name's text id per function block (class) id: the class names the devices report.
        /// </summary>
        public static Dictionary<int, int> IDs
        {
            get { return ClassNameIDs.IDs; }
        }

        #endregion Properties
    }
}
