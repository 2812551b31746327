namespace Talvevan.EZZone.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// One instance of a class of a device, with its members.
    /// </summary>
    internal class Feature : IFeature
    {
        #region Fields

        private List<int> memberIds;
        private List<IMember> members;

        #endregion Fields

        #region Constructors

        internal Feature(Device device, int classId, int instanceId)
        {
            this.Device = device;
            this.ClassId = classId;
            this.InstanceId = instanceId;
            this.DeviceClass = new DeviceClass(device.ClassNameId(classId));
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the class the feature is an instance of.
        /// </summary>
        public DeviceClass DeviceClass { get; private set; }

        /// <summary>
        /// Gets the instance id.
        /// </summary>
        public int InstanceId { get; private set; }

        /// <summary>
        /// Gets the ids of the members, read from the device on first use.
        /// </summary>
        public IList<int> MemberIds
        {
            get { return this.memberIds ?? (this.memberIds = this.Device.MemberIds(this.ClassId, this.InstanceId)); }
        }

        /// <summary>
        /// Gets the members in the order of <see cref="MemberIds"/>.
        /// </summary>
        public IList<IMember> Members
        {
            get { return this.members ?? (this.members = this.MemberIds.Select(id => (IMember)new Member(this, id)).ToList()); }
        }

        /// <summary>
        /// Gets the text id of the class's name.
        /// </summary>
        public int NameId
        {
            get { return this.DeviceClass.NameId; }
        }

        internal Device Device { get; private set; }

        /// <summary>
        /// Gets the members made so far, without reading the member ids from the device.
        /// </summary>
        internal IEnumerable<IMember> CreatedMembers
        {
            get { return this.members ?? new List<IMember>(); }
        }

        internal int ClassId { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Reads the members' attributes; a member that cannot be read is logged and keeps null attributes.
        /// </summary>
        /// <param name="reload">True to read every member again, false to read only the members not read yet.</param>
        public void Load(bool reload)
        {
            foreach (Member member in this.Members)
            {
                if (reload || member.Attributes == null)
                {
                    try
                    {
                        member.Load();
                    }
                    catch (Exception ex)
                    {
                        Model.ConsoleMessage(string.Format("Zone {0} class {1} instance {2} member {3} not read: {4}", this.Device.Zone, this.ClassId, this.InstanceId, member.MemberId, ex.Message), LoggerCategory.Exception);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a member, reading it first when it has not been read.
        /// </summary>
        /// <param name="memberId">The member id.</param>
        /// <returns>The member.</returns>
        public IMember Member(int memberId)
        {
            Member member = (Member)this.Members.First(m => m.MemberId == memberId);
            if (member.Attributes == null)
            {
                member.Load();
            }

            return member;
        }

        #endregion Methods
    }
}
