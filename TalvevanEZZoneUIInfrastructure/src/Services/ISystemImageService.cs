namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    using System.ComponentModel;
    using System.Xml.Linq;
    using Talvevan.EZZone.Model;
    using Talvevan.EZZone.Model.Profiles;
    using Talvevan.EZZone.UI.Infrastructure.Events;

    /// <summary>
    /// An interface for a service for importing and exporting system images.
    /// </summary>
    public interface ISystemImageService : INotifyPropertyChanged
    {
        /// <summary>
        /// The XDocument that is currently being processed.
        /// </summary>
        XDocument WorkingXDocument { get; set; }

        /// <summary>
        /// A flag indicating if an import/export is in process.
        /// </summary>
        bool ExportOrImportInProgress { get; set; }

        /// <summary>
        /// Gets the progress title.
        /// </summary>
        string ProgressTitle { get; }

        /// <summary>
        /// Gets the progress label.
        /// </summary>
        string ProgressLabel { get; }

        /// <summary>
        /// Gets the progress level.
        /// </summary>
        int ProgressLevel { get; }

        /// <summary>
        /// Gets the completion message.
        /// </summary>
        string CompletionMessage { get; }

        /// <summary>
        /// Checks the format of the system image to ensure compatibility. If it is not compatible then it is
        /// compared to the required format to determine if a conversion is possible.
        /// </summary>
        /// <param name="type">The type of the system image to check.
        ///     Data - Only Zone Base Data.
        ///     WithPid - Zones with the Base Pid and the factory Tune profile.
        ///     WithPidAndResourceProfiles - All zones and profiles including factory ones.</param>
        /// <param name="xDocument">The system image <see cref="XDocument"/>.</param>
        /// <param name="device">The device.</param>
        void CheckSystemImageFormat(SelectImportZoneDataPayloadType type, XDocument xDocument, IDevice device);

        /// <summary>
        /// Exports the system image.
        /// </summary>
        /// <param name="systemToExport">The system to export.</param>
        /// <param name="useExistingFile">if set to <c>true</c> [use existing file].</param>
        void ExportSystemImage(IEZSystem systemToExport, bool useExistingFile);

        /// <summary>
        /// Imports the system image.
        /// </summary>
        /// <param name="system">The system to import the XDocument information to.</param>
        /// <param name="fileName">The filename to open.</param>
        void ImportSystemImage(IEZSystem system, string fileName = "");

        /// <summary>
        /// Factories the default devices.
        /// </summary>
        /// <param name="system">The system.</param>
        void FactoryDefaultDevices(IEZSystem system);

        /// <summary>
        /// Exports the profile.
        /// </summary>
        /// <param name="sourceProfile">The source profile to export.</param>
        void ExportProfile(IProfile sourceProfile);

        /// <summary>
        /// Imports the profile.
        /// </summary>
        /// <param name="system">The system.</param>
        /// <param name="device">The device.</param>
        void ImportProfile(IEZSystem system, IDevice device);

        /// <summary>
        /// Duplicates the profile.
        /// </summary>
        /// <param name="system">The system.</param>
        /// <param name="sourceProfile">The source profile.</param>
        void DuplicateProfile(IEZSystem system, IProfile sourceProfile);
    }
}
