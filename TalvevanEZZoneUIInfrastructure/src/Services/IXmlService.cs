namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Linq;

    using Talvevan.EZZone.Model;
    using Talvevan.EZZone.Model.Profiles;
    using Talvevan.EZZone.Watbus;

    /// <summary>
    /// An interface for a service that serializes an <see cref="XDocument"/> to an <see cref="XElement"/>.
    /// </summary>
    public interface IXmlService
    {
        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Flag to indicate if an import or export is in progress.
        /// </summary>
        bool ExportOrImportInProgress { get; }

        /// <summary>
        /// Gets the progress label.
        /// </summary>
        string ProgressLabel { get; }

        /// <summary>
        /// Gets the completion message.
        /// </summary>
        string CompletionMessage { get; }

        /// <summary>
        /// Gets a value indicating whether the user has determined the ZoneId to use in case of ambiguous zoneId.
        /// </summary>
        bool NeedZoneFromUser { get; set; }
        
        /// <summary>
        /// Creates the serialized <see cref="XDocument"/> for the <see cref="IProfile"/>.
        /// </summary>
        /// <param name="profileToSerialize">The profile to serialize.</param>
        /// <param name="displayProgressMessage">A value indicating whether the the progress message should be displayed.</param>
        /// <returns>The <see cref="XDocument"/> for the <see cref="IProfile"/>.</returns>
        XDocument CreateSerializedProfile(IProfile profileToSerialize, bool displayProgressMessage);

        /// <summary>
        /// Creates the serialized <see cref="XDocument"/> for the <see cref="IEZSystem"/>.
        /// </summary>
        /// <param name="systemToSerialize">The system to serialize.</param>
        /// <returns>The <see cref="XDocument"/> for the <see cref="IEZSystem"/>.</returns>
        XDocument CreateSerializedSystem(IEZSystem systemToSerialize);

        /// <summary>
        /// Updates the <see cref="IProfile"/> name in the profile associated with the <see cref="XDocument"/> provided.
        /// </summary>
        /// <param name="sourceXDocument">The <see cref="XDocument"/> of the <see cref="IProfile"/> to update.</param>
        /// <param name="prefix">The prefix to add to the name.</param>
        /// <returns>An updated <see cref="XDocument"/> profile.</returns>
        XDocument UpdateProfileNameAndPassword(XDocument sourceXDocument, string prefix);

        /// <summary>
        /// Creates the x element.
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize.</param>
        /// <returns>An XML element</returns>
        XElement CreateXElement(object objectToSerialize);

        /// <summary>
        /// Parses the module attributes from an <see cref="XDocument"/>.
        /// </summary>
        /// <param name="system">The system device is from.</param>
        /// <param name="xDocument">The <see cref="XDocument"/>.</param>
        /// <param name="allAttributes">The selected attributes.</param>
        /// <returns>Dictionary of attributes keyed their type.</returns>
        Dictionary<string, object> ParseModuleAttributesFromXDocument(IEZSystem system, XDocument xDocument, List<AttributeId> allAttributes);

        /// <summary>
        /// Parses the configuration attributes from an <see cref="XDocument"/>.
        /// </summary>
        /// <param name="system">The system device is from.</param>
        /// <param name="xDocument">The <see cref="XDocument"/>.</param>
        /// <param name="allAttributes">The selected attributes.</param>
        /// <returns>Dictionary of attributes keyed their type.</returns>
        Dictionary<string, object> ParseConfigurationAttributesFromXDocument(IEZSystem system, XDocument xDocument, List<AttributeId> allAttributes);

        /// <summary>
        /// Parses the profile attributes from an <see cref="XDocument"/>.
        /// The <see cref="XDocument"/> (exported profile) is taken from a previous version and converted to the target version.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="xDocument">The <see cref="XDocument"/>.</param>
        /// <param name="allAttributes">The selected attributes.</param>
        /// <returns>
        /// Dictionary of attributes keyed their type.
        /// </returns>
        Dictionary<string, object> ParseProfileAttributesFromXDocument(IDevice device, XDocument xDocument, List<AttributeId> allAttributes);

        /// <summary>
        /// Converts a version one XML file into version two format.
        /// </summary>
        /// <param name="system">The system.</param>
        /// <param name="xdoc">The xdoc.</param>
        void ConvertVersion1XDocument(IEZSystem system, XDocument xdoc);

        /// <summary>
        /// Converts the configurator XML file into version two format.
        /// </summary>
        /// <param name="xdoc">The XML document.</param>
        /// <returns>
        /// A in memory XDocument
        /// </returns>
        XDocument ConvertConfiguratorXDocument(XDocument xdoc);
    }
}
