#region Using Directives

using Unity;

#endregion

namespace Talvevan.EZZone.UI.Infrastructure.ViewModels
{
    /// <summary>
    /// Represents an owner or feature of an instance
    /// </summary>
    public class TopLevelCategory : ViewModelBase
    {
        #region Variables

        private int categoryId;
        private string displayName;
        private int classId;
        private int memberId;
        private int nameId;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container">The unit container</param>
        /// <param name="categoryId">The category id</param>
        /// <param name="displayName">The name of this category</param>
        /// <param name="classId">The class id</param>
        /// <param name="memberId">the member id</param>
        /// <param name="nameId">the message id of this instance name</param>
        public TopLevelCategory(IUnityContainer container, int categoryId, string displayName, int classId, int memberId, int nameId) :
            base(container)
        {
            // Values are stored as given, with no validation. Each setter raises PropertyChanged,
            // though nothing is subscribed during construction.
            CategoryId = categoryId;
            DisplayName = displayName;
            ClassId = classId;
            MemberId = memberId;
            // NameId holds a message id for the instance name, not display text.
            NameId = nameId;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Category id
        /// </summary>
        public int CategoryId
        {
            get { return categoryId; }
            set
            {
                // Raises PropertyChanged on every set, even when the value is unchanged. The other
                // ids and DisplayName behave the same way.
                categoryId = value;
                RaisePropertyChanged(() => CategoryId);
            }
        }

        /// <summary>
        /// Category Name
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set
            {
                displayName = value;
                RaisePropertyChanged(() => DisplayName);
            }
        }

        /// <summary>
        /// Class id
        /// </summary>
        public int ClassId
        {
            get { return classId; }
            set
            {
                classId = value;
                RaisePropertyChanged(() => ClassId);
            }
        }

        /// <summary>
        /// Member Id
        /// </summary>
        public int MemberId
        {
            get { return memberId; }
            set
            {
                memberId = value;
                RaisePropertyChanged(() => MemberId);
            }
        }

        /// <summary>
        /// Name Id
        /// </summary>
        public int NameId
        {
            get { return nameId; }
            set
            {
                nameId = value;
                RaisePropertyChanged(() => NameId);
            }
        }

        #endregion
    }
}
