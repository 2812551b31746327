namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    /// <summary>         
    /// Updater Service
    /// </summary>
    public interface IUpdaterService
    {
        /// <summary>
        /// Gets a value indicating whether [updater exists].
        /// </summary>
        /// <value><c>true</c> if [updater exists]; otherwise, <c>false</c>.</value>
        bool UpdaterExists { get; }

        /// <summary>
        /// Starts the updater.
        /// </summary>
        void Start();

        /// <summary>
        /// Checks for updates.
        /// </summary>
        void CheckForUpdates();

        /// <summary>
        /// Configures the updater.
        /// </summary>
        void ConfigureUpdater();
    }
}
