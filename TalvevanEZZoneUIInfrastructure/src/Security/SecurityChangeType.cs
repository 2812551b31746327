namespace Talvevan.EZZone.UI.Infrastructure.Security
{
    /// <summary>
    /// What changed in a device's security.
    /// </summary>
    public enum SecurityChangeType
    {
        /// <summary>Security was switched on or off.</summary>
        SecurityEnabled,
        /// <summary>The access of a user profile changed.</summary>
        ProfileAccess
    }
}
