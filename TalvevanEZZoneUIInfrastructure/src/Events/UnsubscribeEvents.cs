using Microsoft.Practices.Prism.Events;
using Talvevan.EZZone.Model;

namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    #region Stop Calibration Button Click
    /// <summary>
    /// DeSelectCalibrationEvent
    /// </summary>
    public class DeSelectCalibrationEvent : CompositePresentationEvent<IEZSystem>
    {
    }
    #endregion

    #region Explorer View
    /// <summary>
    /// The DeSelectNodesEvent event is an Explorer Event
    /// that deselects all the nodes.
    /// </summary>
    public class DeSelectNodesEvent : CompositePresentationEvent<bool>
    {
    }
    #endregion

    #region Stop DeviceDetails Editor Button Click
    /// <summary>
    /// DeSelectPersonalizationEvent
    /// </summary>
    public class DeSelectPersonalizationEvent : CompositePresentationEvent<IEZSystem>
    {
    }
    #endregion

    #region View Model Events
    /// <summary>
    /// Remove a device from the UI domain model
    /// </summary>
    public class DeviceRemovedEvent : CompositePresentationEvent<DeviceConfigurationPayload>
    {
    }
    #endregion

    #region Stop DeviceDetails  Button Click
    /// <summary>
    /// DeSelectDeviceDetailsEditorEvent
    /// </summary>
    public class DeSelectDeviceDetailsEditorEvent : CompositePresentationEvent<IEZSystem>
    {
    }
    #endregion

    #region Stop Engineering Editor Button Click
    /// <summary>
    /// DeSelectEngineeringEditorEvent
    /// </summary>
    public class DeSelectEngineeringEditorEvent : CompositePresentationEvent<IEZSystem>
    {
    }
    #endregion

    #region Stop Control Editor Button Click
    /// <summary>
    /// DeSelectGraphicalConfigurationEvent
    /// </summary>
    public class DeSelectGraphicalConfigurationEvent : CompositePresentationEvent<IEZSystem>
    {
    }
    #endregion

    #region Stop Pluggable Modules Editor Button Click
    /// <summary>
    /// DeSelectPluggableModulesEditorEvent
    /// </summary>
    public class DeSelectPluggableModulesEditorEvent : CompositePresentationEvent<IEZSystem>
    {
    }
    #endregion

    #region Stop System Overview Editor Button Click
    /// <summary>
    /// DeSelectSystemOverviewEditorEvent
    /// </summary>
    public class DeSelectSystemOverviewEditorEvent : CompositePresentationEvent<IEZSystem>
    {
    }
    #endregion
}
