namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    using System;
    using System.IO;

    using Talvevan.EZZone.UI.Infrastructure.Utility;

    /// <summary>
    /// Keeps the <see cref="UserSettings"/> in an XML file beside the program: read when the
    /// service is made, written again whenever a setting changes.
    /// </summary>
    public class UserSettingsService : IUserSettingsService
    {
        #region Fields

        /// <summary>
        /// The settings file.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserSettings.xml");

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UserSettingsService"/> class with the
        /// settings from the file, or the defaults when there is none.
        /// </summary>
        public UserSettingsService()
        {
            this.Settings = File.Exists(SettingsFile) ? Serialization.XmlDeserialize<UserSettings>(SettingsFile) : new UserSettings();
            this.Settings.PropertyChanged += (sender, e) => Serialization.XMLSerialize(this.Settings, SettingsFile);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the settings.
        /// </summary>
        public UserSettings Settings { get; private set; }

        #endregion Properties
    }
}
