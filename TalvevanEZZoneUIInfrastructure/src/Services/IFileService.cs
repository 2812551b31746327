/*
 * Declares the file operations the UI relies on. These include picking export and import locations
 * and building file dialog filters from a display name. They also cover reading and writing XML
 * configuration and writing CSV text and import reports. Log files can be encrypted, decrypted and
 * viewed.
 */
namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    using System.Xml.Linq;
    using Talvevan.EZZone.Model;
    using Talvevan.EZZone.Model.Profiles;

    public interface IFileService
    {
        string ImportFilePath { get; set; }

        string ExportSystemFileLocation();

        /// <summary>
        /// This overload takes a system and a flag and returns a bool rather than a path; the
        /// contract leaves what the bool means to implementations.
        /// </summary>
        bool ExportSystemFileLocation(IEZSystem system, bool useExistingFile);

        string ExportProfileFileLocation(IProfile profile);

        string GetSystemFileFilter(string userFriendlyName);

        string GetProfileFileFilter(string userFriendlyName);

        string GetImageFileFilter(string userFriendlyName);

        string GetFileLocation(string filter);

        void WriteCSVFile(string contents);

        void ExportConfigToFile(XDocument xdoc, string fullPathName);

        XDocument GetConfigFromFile(string fullPathName);

        void WriteImportReport(IEZSystem ezSystem, System.Collections.Generic.List<Talvevan.EZZone.UI.Infrastructure.ImportValues> updatedMemberValues);

        void DecryptLogFiles();

        void EncryptLogFile();

        void ViewLogFiles();
    }
}
