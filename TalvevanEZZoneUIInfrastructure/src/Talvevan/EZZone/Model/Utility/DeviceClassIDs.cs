namespace Talvevan.EZZone.Model.Utility
{
    using System.Collections.Generic;

    /// <summary>
    /// The class and member ids the model itself relies on, and the classes a full read of a
    /// device leaves out.
    /// </summary>
    public static class DeviceClassIDs
    {
        #region Fields

        /// <summary>
        /// Classes left out when every member of a device is read or saved: the security class
        /// (passwords and logins) and the diagnostics class (live status).
        /// </summary>
        public static readonly List<int> CLASSES_TO_IGNORE = new List<int> { DeviceClassIDs.SECURITY, DeviceClassIDs.DIAGNOSTICS };

        /// <summary>The device manager: one instance per device, plus one per plug-in module.</summary>
        internal const int DEVICE_MANAGER = 1;

        /// <summary>The device manager's reset action member (31 restores factory settings).</summary>
        internal const int DEVICE_MANAGER_RESET_ACTION = 13;

        /// <summary>The class holding the temperature units.</summary>
        internal const int TEMPERATURE = 3;

        /// <summary>The temperature units member.</summary>
        internal const int TEMPERATURE_UNITS = 5;

        /// <summary>The network settings of a modular I/O product.</summary>
        internal const int NETWORK = 70;

        /// <summary>The security class.</summary>
        internal const int SECURITY = 103;

        /// <summary>The diagnostics class.</summary>
        internal const int DIAGNOSTICS = 104;

        /// <summary>Security member: non-zero when security is on.</summary>
        internal const int SECURITY_ENABLED = 1;

        /// <summary>Security member: who is logged in (0 nobody, or one of the LOGIN values).</summary>
        internal const int SECURITY_LOGIN = 2;

        /// <summary>Security member: the maintenance user's <see cref="SecurityAccess"/>.</summary>
        internal const int SECURITY_MAINTENANCE_ACCESS = 3;

        /// <summary>Security member: the password user's <see cref="SecurityAccess"/>.</summary>
        internal const int SECURITY_PASSWORD_ACCESS = 4;

        /// <summary>Security member: the <see cref="SecurityAccess"/> without password.</summary>
        internal const int SECURITY_NO_PASSWORD_ACCESS = 5;

        /// <summary>Login value of the user with password.</summary>
        internal const int LOGIN_USER = 1;

        /// <summary>Login value of the maintenance user.</summary>
        internal const int LOGIN_MAINTENANCE = 2;

        /// <summary>Login value of the administrator.</summary>
        internal const int LOGIN_ADMIN = 3;

        /// <summary>Profile member: the profile's id, 0 for an unused profile.</summary>
        internal const int PROFILE_ID = 2;

        /// <summary>Profile member: the profile's name.</summary>
        internal const int PROFILE_NAME = 4;

        /// <summary>Profile members from this id on describe the steps.</summary>
        internal const int PROFILE_FIRST_STEP_MEMBER = 19;

        /// <summary>Profile member: the index of the step being written.</summary>
        internal const int PROFILE_STEP_INDEX = 20;

        #endregion Fields
    }
}
