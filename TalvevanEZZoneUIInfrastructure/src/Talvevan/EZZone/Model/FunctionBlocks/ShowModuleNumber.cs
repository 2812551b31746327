namespace Talvevan.EZZone.Model.FunctionBlocks
{
    using System.Collections.Generic;

    /// <summary>
    /// Function blocks that sit on plug-in modules and are shown with their module number.
    /// </summary>
    public static class ShowModuleNumber
    {
        #region Fields

        /// <summary>
        /// The instances per module, keyed by function block (class) id.
        /// </summary>
        public static readonly Dictionary<int, int> ShowModuleNumberFunctionBlocks = new Dictionary<int, int>
        {
            { 99, 4 },
            { 100, 2 }
        };

        #endregion Fields
    }
}
