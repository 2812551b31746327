namespace Talvevan.EZZone.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// One instance of a class of a device.
    /// </summary>
    public interface IFeature
    {
        /// <summary>
        /// Gets the class the feature is an instance of.
        /// </summary>
        DeviceClass DeviceClass { get; }

        /// <summary>
        /// Gets the instance id.
        /// </summary>
        int InstanceId { get; }

        /// <summary>
        /// Gets the ids of the members.
        /// </summary>
        IList<int> MemberIds { get; }

        /// <summary>
        /// Gets the members; a member not read yet has the type <see cref="MemberType.Unknown"/>.
        /// </summary>
        IList<IMember> Members { get; }

        /// <summary>
        /// Gets the text id of the class's name.
        /// </summary>
        int NameId { get; }

        /// <summary>
        /// Reads the members' attributes from the device.
        /// </summary>
        /// <param name="reload">True to read every member again, false to read only the members not read yet.</param>
        void Load(bool reload);

        /// <summary>
        /// Gets a member, reading it first when it has not been read.
        /// </summary>
        /// <param name="memberId">The member id.</param>
        /// <returns>The member.</returns>
        IMember Member(int memberId);
    }

    /// <summary>
    /// A class of a device.
    /// </summary>
    public class DeviceClass
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceClass"/> class.
        /// </summary>
        /// <param name="nameId">The text id of the class's name.</param>
        internal DeviceClass(int nameId)
        {
            this.NameId = nameId;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the text id of the class's name.
        /// </summary>
        public int NameId { get; private set; }

        #endregion Properties
    }
}
