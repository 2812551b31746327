namespace Talvevan.EZZone.Model.Utility
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// What the instances of each class (1 to 255) are.
    /// </summary>
    public static class ClassTypeIDs
    {
        #region Fields

        /// <summary>
        /// The type of instance per class id; every class not listed holds plain settings.
        /// </summary>
        public static readonly Dictionary<int, TypeOfInstance> IDs = Enumerable.Range(1, 255).ToDictionary(classId => classId, classId => TypeOfInstance.None);

        #endregion Fields

        #region Constructors

        static ClassTypeIDs()
        {
            IDs[97] = TypeOfInstance.Control;
            IDs[98] = TypeOfInstance.Cascade;
            IDs[99] = TypeOfInstance.FunctionBlock;
            IDs[100] = TypeOfInstance.FunctionBlock;
            IDs[122] = TypeOfInstance.Profile;
        }

        #endregion Constructors
    }
}
