using Unity;

namespace Talvevan.EZZone.UI.Infrastructure.ViewModels
{
    /// <summary>
    /// One value a member can be set to, with the text shown for it.
    /// </summary>
    public class ChoiceViewModel : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// A choice of a Range member: a number shown as given.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="value">The value.</param>
        /// <param name="text">The text shown.</param>
        /// <param name="classId">The member's class id.</param>
        /// <param name="instanceId">The member's instance id.</param>
        /// <param name="nameId">The member's name text id.</param>
        public ChoiceViewModel(IUnityContainer container, int value, string text, int classId, int instanceId, int nameId)
            : base(container)
        {
            Value = value;
            Text = text;
            ClassId = classId;
            InstanceId = instanceId;
            NameId = nameId;
        }

        /// <summary>
        /// A choice of an enumerated member: the value is also the id of its text, which is shown
        /// in the current language.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="value">The enumeration value.</param>
        public ChoiceViewModel(IUnityContainer container, int value)
            : base(container)
        {
            Value = value;
            Text = ResourceManager.GetValue(value);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The value the member is set to.
        /// </summary>
        public int Value { get; private set; }

        /// <summary>
        /// The text shown for the value.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// The member's class id (Range choices).
        /// </summary>
        public int ClassId { get; private set; }

        /// <summary>
        /// The member's instance id (Range choices).
        /// </summary>
        public int InstanceId { get; private set; }

        /// <summary>
        /// The member's name text id (Range choices).
        /// </summary>
        public int NameId { get; private set; }

        #endregion
    }
}
