namespace Talvevan.EZZone.Model
{
    using System;
    using System.Collections.Generic;

    using Talvevan.EZZone.Model.FunctionBlocks;
    using Talvevan.EZZone.Model.Profiles;
    using Talvevan.EZZone.Watbus;

    /// <summary>
    /// A device of a system: its classes, their instances (features) and members.
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// Raised when the device has left the bus or its system has closed.
        /// </summary>
        event EventHandler DeviceClosed;

        /// <summary>
        /// Gets the ids of the device's classes.
        /// </summary>
        IList<int> Classes { get; }

        /// <summary>
        /// Gets the device's name.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the zone, name and part number in one text.
        /// </summary>
        string FullDescription { get; }

        /// <summary>
        /// Gets the device's function blocks.
        /// </summary>
        IEnumerable<IFunctionBlock> FunctionBlocks { get; }

        /// <summary>
        /// Gets a value indicating whether the device is not being reset.
        /// </summary>
        bool IsDeviceReady { get; }

        /// <summary>
        /// Gets a value indicating whether the administrator is logged in.
        /// </summary>
        bool LoggedInAsAdmin { get; }

        /// <summary>
        /// Gets a value indicating whether the maintenance user is logged in.
        /// </summary>
        bool LoggedInAsMaintenanceUser { get; }

        /// <summary>
        /// Gets a value indicating whether the user with password is logged in.
        /// </summary>
        bool LoggedInAsUser { get; }

        /// <summary>
        /// Gets the maintenance user's access.
        /// </summary>
        SecurityAccess MaintenanceUserProfileAccess { get; }

        /// <summary>
        /// Gets the part number.
        /// </summary>
        string PartNumber { get; }

        /// <summary>
        /// Gets the part number with an X where another part number may differ and still fit.
        /// </summary>
        string PartNumberMask { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the reading of members in use is paused.
        /// </summary>
        bool PauseSubscriptionThread { get; set; }

        /// <summary>
        /// Gets the device type the device answers as on the bus.
        /// </summary>
        DeviceType ProductType { get; }

        /// <summary>
        /// Gets the device's profile class, 0 when it has none.
        /// </summary>
        int ProfileClass { get; }

        /// <summary>
        /// Gets the device's profiles, null when it has none.
        /// </summary>
        ProfileContainerBase ProfileCoordinator { get; }

        /// <summary>
        /// Gets the device's profiles.
        /// </summary>
        IList<IProfile> Profiles { get; }

        /// <summary>
        /// Gets a value indicating whether security is switched on.
        /// </summary>
        bool SecurityEnabled { get; }

        /// <summary>
        /// Gets the firmware revision.
        /// </summary>
        string SoftwareRevision { get; }

        /// <summary>
        /// Gets a value indicating whether the device can be restored to factory settings before an import.
        /// </summary>
        bool SupportsDefaultingBeforeImport { get; }

        /// <summary>
        /// Gets a value indicating whether the device is a modular I/O product with its own network settings.
        /// </summary>
        bool SupportsModularIOProduct { get; }

        /// <summary>
        /// Gets a value indicating whether the device takes plug-in modules.
        /// </summary>
        bool SupportsPluggableModules { get; }

        /// <summary>
        /// Gets a value indicating whether the device has profiles.
        /// </summary>
        bool SupportsProfiles { get; }

        /// <summary>
        /// Gets a value indicating whether the device has a security class.
        /// </summary>
        bool SupportsSecurity { get; }

        /// <summary>
        /// Gets the access of the user without password.
        /// </summary>
        SecurityAccess UserWithOutPasswordProfileAccess { get; }

        /// <summary>
        /// Gets the access of the user with password.
        /// </summary>
        SecurityAccess UserWithPasswordProfileAccess { get; }

        /// <summary>
        /// Gets the zone.
        /// </summary>
        int Zone { get; }

        /// <summary>
        /// Gets the text id of a class's name.
        /// </summary>
        /// <param name="classId">The class id.</param>
        /// <returns>The text id.</returns>
        int ClassNameId(int classId);

        /// <summary>
        /// Removes every handler of <see cref="DeviceClosed"/>.
        /// </summary>
        void ClearDeviceClosedEventHandlers();

        /// <summary>
        /// Deletes every profile of the device.
        /// </summary>
        void DeleteAllProfiles();

        /// <summary>
        /// Gets one instance of a class.
        /// </summary>
        /// <param name="classId">The class id.</param>
        /// <param name="instance">The instance.</param>
        /// <returns>The feature.</returns>
        IFeature Feature(int classId, int instance);

        /// <summary>
        /// Gets the instances of a class.
        /// </summary>
        /// <param name="classId">The class id.</param>
        /// <returns>The instance ids.</returns>
        List<int> Instances(int classId);

        /// <summary>
        /// Keeps a producer's value read while it is selected.
        /// </summary>
        /// <param name="producer">The producer.</param>
        void RegisterProducer(IProducer producer);
    }
}
