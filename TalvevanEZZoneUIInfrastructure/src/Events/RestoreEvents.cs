/*
 * Declares Prism events for link status, opening a zone submenu, refreshing a device, and
 * selecting calibration, import, personalization, device details and engineering editors, together
 * with the payload classes some of them carry. The payloads differ in mutability.
 * ZoneSubMenuPayload and SecurityPayload are fixed at construction. SelectImportZoneDataPayload
 * has public setters and a parameterless constructor, so it can be filled in step by step.
 * SecurityPayload throws on a null device, and SelectSecurityConfigurationEventArgs throws on a
 * null system or device, so any instance of either always holds them. That last class derives from
 * EventArgs, which suits a standard .NET event rather than the Prism aggregator.
 */
using Microsoft.Practices.Prism.Events;
using Talvevan.EZZone.UI.Infrastructure.Security;

namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    /// <summary>
    /// LinkStatusChangedEvent
    /// </summary>
    public class LinkStatusChangedEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// OpenZoneSubMenuOnDeviceClickEvent
    /// </summary>
    public class OpenZoneSubMenuOnDeviceClickEvent : CompositePresentationEvent<ZoneSubMenuPayload>
    {
    }

    public class ZoneSubMenuPayload
    {
        public int Index { get; private set; }
        public bool IsInRangeForHighlight { get; private set; }

        /// <summary>
        /// The index is stored as given with no range check, and inRange becomes
        /// IsInRangeForHighlight.
        /// </summary>
        public ZoneSubMenuPayload(int index, bool inRange)
        {
            Index = index;
            IsInRangeForHighlight = inRange;
        }
    }

    /// <summary>
    /// RefreshDeviceEvent
    /// </summary>
    public class RefreshDeviceEvent : CompositePresentationEvent<DeviceConfigurationPayload>
    {
    }

    public class SecurityPayload
    {
        public Model.IDevice Device { get; private set; }
        public SecurityChangeType SecurityChange { get; private set; }
        public SecurityPayload(Model.IDevice device, SecurityChangeType securityChange)
        {
            if (device == null)
            {
                // Unlike the other null guards in these payloads, this one passes the real
                // parameter name.
                throw new System.ArgumentNullException("device");
            }
            Device = device;
            SecurityChange = securityChange;
        }
    }

    /// <summary>
    /// SelectCalibrationEvent
    /// </summary>
    public class SelectCalibrationEvent : CompositePresentationEvent<DeviceConfigurationPayload>
    {
    }

    /// <summary>
    /// SelectImportZoneDataEvent
    /// </summary>
    public class SelectImportZoneDataEvent : CompositePresentationEvent<SelectImportZoneDataPayload>
    {
    }

    public class SelectImportZoneDataPayload
    {
        public SelectImportZoneDataState State { get; set; }

        public System.Xml.Linq.XDocument XDoc { get; set; }

        public Talvevan.EZZone.Model.IDevice Device { get; set; }

        public Talvevan.EZZone.Model.IEZSystem System { get; set; }

        public SelectImportZoneDataPayloadType Type { get; set; }

        /// <summary>
        /// All properties keep their defaults: the references are null and the enums hold their
        /// zero value, until callers set them.
        /// </summary>
        public SelectImportZoneDataPayload()
        { }

        /// <summary>
        /// System and Device are left null by this overload.
        /// </summary>
        public SelectImportZoneDataPayload(SelectImportZoneDataState state, SelectImportZoneDataPayloadType type, System.Xml.Linq.XDocument xDocument)
        {
            State = state;
            Type = type;
            XDoc = xDocument;
        }

        public SelectImportZoneDataPayload(SelectImportZoneDataState state, SelectImportZoneDataPayloadType type, System.Xml.Linq.XDocument xDocument, Talvevan.EZZone.Model.IEZSystem system)
        {
            State = state;
            Type = type;
            XDoc = xDocument;
            System = system;
        }

        public SelectImportZoneDataPayload(SelectImportZoneDataState state, SelectImportZoneDataPayloadType type, System.Xml.Linq.XDocument xDocument, Talvevan.EZZone.Model.IEZSystem system, Talvevan.EZZone.Model.IDevice device)
        {
            State = state;
            Type = type;
            XDoc = xDocument;
            System = system;
            Device = device;
        }

        /// <summary>
        /// This overload takes no type, so Type keeps its enum zero value unless it is set
        /// afterwards.
        /// </summary>
        public SelectImportZoneDataPayload(SelectImportZoneDataState state, System.Xml.Linq.XDocument xDocument, Talvevan.EZZone.Model.IEZSystem system, Talvevan.EZZone.Model.IDevice device)
        {
            State = state;
            XDoc = xDocument;
            System = system;
            Device = device;
        }
    }

    /// <summary>
    /// SelectImportZoneEvent
    /// </summary>
    public class SelectImportZoneEvent : CompositePresentationEvent<SelectImportZoneState>
    {
    }

    /// <summary>
    /// SelectPersonalizationEvent
    /// </summary>
    public class SelectPersonalizationEvent : CompositePresentationEvent<DeviceConfigurationPayload>
    {
    }

    /// <summary>
    /// SelectSecurityConfigurationEventArgs
    /// </summary>
    public class SelectSecurityConfigurationEventArgs : System.EventArgs
    {
        public Model.IEZSystem EZSystem { get; private set; }
        public Model.IDevice Device { get; private set; }
        public SelectSecurityConfigurationEventArgs(Model.IEZSystem system, Model.IDevice device)
        {
            if (system == null)
            {
                // As in the refresh-reset payload, the message text is passed where
                // ArgumentNullException expects a parameter name.
                throw new System.ArgumentNullException("Invalid System");
            }
            if (device == null)
            {
                throw new System.ArgumentNullException("Invalid Device");
            }
            EZSystem = system;
            Device = device;
        }
    }

    /// <summary>
    /// SelectDeviceDetailsEditorEvent
    /// </summary>
    public class SelectDeviceDetailsEditorEvent : CompositePresentationEvent<DeviceConfigurationPayload>
    {
    }

    /// <summary>
    /// SelectedMemberEvent
    /// </summary>
    public class SelectedMemberEvent : CompositePresentationEvent<MemberSelectedEventArgs>
    {
    }

    /// <summary>
    /// SelectEngineeringEditorEvent
    /// </summary>
    public class SelectEngineeringEditorEvent : CompositePresentationEvent<DeviceConfigurationPayload>
    {
    }
}
