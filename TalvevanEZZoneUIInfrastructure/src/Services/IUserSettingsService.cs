namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    /// <summary>                                                                   
    /// IUserSettingsService                                                    
    /// </summary>                                                                  
    public interface IUserSettingsService
    {
        /// <summary>
        /// Gets the settings file containing the UserSettings.
        /// </summary>
        UserSettings Settings { get; }
    }
}
