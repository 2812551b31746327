/*
 * Builds a view model for one feature instance whose member list fills in as the types of its
 * members become known. LoadMembers adds a MemberViewModel at once for each member whose type is
 * known and watches the others for a Type change, which later adds them through the Invoker.
 * AddMember keeps Members in the order of feature.MemberIds and raises MemberLoadProgress after
 * each insert. Selecting a member view model raises MemberSelected with its member, and Close
 * unhooks both kinds of handler.
 */
using Unity;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Talvevan.EZZone.Model;
using Talvevan.EZZone.UI.Infrastructure.Events;

namespace Talvevan.EZZone.UI.Infrastructure.ViewModels
{
    public class InstanceViewModel : ViewModelBase
    {
        #region Fields
        
        const string TYPE = "Type";
        string displayName;
        IFeature feature;
        ObservableCollection<MemberViewModel> members;

        // Fields
        #endregion Fields

        /// <summary>
        /// The event raised when a member has been selected.
        /// </summary>
        public event EventHandler<MemberSelectedEventArgs> MemberSelected;

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the feature is expanded
        /// </summary>
        public bool IsExpanded { get; set; }
        
        /// <summary>
        /// The feature.
        /// </summary>
        public IFeature Feature
        {
            get
            {
                return feature;
            }
            private set
            {
                feature = value;
            }
        }

        /// <summary>
        /// The members.
        /// </summary>
        public ObservableCollection<MemberViewModel> Members
        {
            get
            {
                return members;
            }
            private set
            {
                members = value;
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(displayName))
                {
                    // Built once and cached, then rebuilt only while the cached text is null or
                    // empty: the resource text for the feature's NameId, a space, then the
                    // instance id, e.g. "<name> 3".
                    displayName = string.Format("{0} {1}", ResourceManager.GetValue(feature.NameId), feature.InstanceId);
                }

                return displayName;
            }
        }

        /// <summary>
        /// The member load progress.
        /// </summary>
        public int MemberLoadProgress
        {
            get
            {
                int membersCount = Members.Count;
                // With no member view models yet, 0 is returned before any division is done.
                if (membersCount == 0)
                {
                    return 0;
                }

                int featureMembersCount = feature.Members.Count;

                // Decimal division keeps the fraction that integer division would drop. For
                // example, 3 of 8 members loaded gives 0.375 * 100 = 37.5, which Convert.ToInt32
                // rounds to the even value 38.
                int value = Convert.ToInt32(((decimal)membersCount / (decimal)featureMembersCount) * 100);

                return value;
            }
        }

        // Properties
        #endregion Properties

        #region Constructors
        public InstanceViewModel(IUnityContainer container, IFeature feature)
            : base(container)
        {
            Feature = feature;
            // Members is created here, so MemberLoadProgress, AddMember and Close can use it
            // without a null check.
            Members = new ObservableCollection<MemberViewModel>();
        }

        // Constructors
        #endregion Constructors

        #region ViewModelBase

        /// <summary>
        /// The close.
        /// </summary>
        public override void Close()
        {
            foreach (MemberViewModel viewModel in members)
            {
                // The handler is removed before the member view model is closed, so it can no
                // longer raise MemberSelected through this view model.
                viewModel.PropertyChanged -= new PropertyChangedEventHandler(memberViewModel_PropertyChanged);
                viewModel.Close();
            }

            // Members whose type is still unknown are no longer watched, so no member view model
            // is added after closing.
            foreach (IMember member in feature.Members)
            {
                member.PropertyChanged -= new PropertyChangedEventHandler(member_PropertyChanged);
            }

            base.Close();
        }

        // ViewModelBase
        #endregion ViewModelBase

        #region Public Methods

        /// <summary>
        /// Load the MemberViewModel's
        /// </summary>
        public void LoadMembers()
        {
            foreach (IMember member in feature.Members)
            {
                // Members of unknown type get no view model yet; they are added when their Type
                // property changes.
                if (member.Type != MemberType.Unknown)
                {
                    AddMember(member);
                }
                else
                {
                    member.PropertyChanged += new PropertyChangedEventHandler(member_PropertyChanged);
                }

                // InUse is called for every member, whatever its type.
                member.InUse();
            }
        }

        // Public Methods
        #endregion Public Methods

        #region Private Methods

        private void AddMember(IMember member)
        {
            MemberViewModel viewModel = new MemberViewModel(Container, member);
            viewModel.PropertyChanged += new PropertyChangedEventHandler(memberViewModel_PropertyChanged);

            // The member's position in feature.MemberIds sets its place in Members; an id not
            // found there gets -1.
            int index = feature.MemberIds.IndexOf(member.MemberId);
            int i = 0;
            // Stops at the first existing entry that comes later in feature.MemberIds; if none
            // does, i ends at Members.Count and the view model is appended. For example, with
            // MemberIds [10, 20, 30] and Members holding 10 and 30, adding 20 gives index 1, which
            // is less than the index 2 of 30, so the insert is at 1.
            for (i = 0; i < Members.Count; i++)
            {
                int candidateMemberId = Members[i].Member.MemberId;
                if (index < feature.MemberIds.IndexOf(candidateMemberId))
                {
                    break;
                }
            }

            Members.Insert(i, viewModel);

            // Raised after every insert so a bound progress display follows each member as it
            // loads.
            RaisePropertyChanged(() => MemberLoadProgress);
        }

        // Private Methods
        #endregion Private Methods

        #region Event Handlers

        private void memberViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                MemberViewModel member = sender as MemberViewModel;
                // Only a change to selected raises MemberSelected; deselecting a member raises
                // nothing.
                if (member.IsSelected && MemberSelected != null)
                {
                    MemberSelected(this, new MemberSelectedEventArgs(member.Member));
                }
            }
        }

        private void member_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TYPE)
            {
                IMember member = (IMember)sender;
                // The handler is detached first, so a later Type change cannot add the same member
                // a second time.
                member.PropertyChanged -= new PropertyChangedEventHandler(member_PropertyChanged);
                // The insertion into Members is handed to Invoker instead of being done directly
                // in the handler.
                Invoker.Invoke(() =>
                {
                    this.AddMember(member);
                });
            }
        }

        // Event Handlers
        #endregion Event Handlers
    }
}
