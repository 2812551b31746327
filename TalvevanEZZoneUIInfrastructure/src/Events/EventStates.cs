namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    /// <summary>
    /// What a SelectImportZoneDataPayload is about.
    /// </summary>
    public enum SelectImportZoneDataPayloadType
    {
        OfflineSystem,
        System_Import,
        Profile_Import
    }

    /// <summary>
    /// Sending: the service asks for the zones; Receiving: the selection comes back.
    /// </summary>
    public enum SelectImportZoneDataState
    {
        Sending,
        Receiving
    }

    /// <summary>
    /// Whether the import zone selection is shown or taken down.
    /// </summary>
    public enum SelectImportZoneState
    {
        Load,
        Unload
    }

    /// <summary>
    /// Whether the refresh/reset view is shown or taken down.
    /// </summary>
    public enum RefreshResetEventState
    {
        Load,
        Unload
    }

    /// <summary>
    /// What a refresh/reset payload reports.
    /// </summary>
    public enum RefreshResetActionType
    {
        Reset,
        FactoryDefault,
        TimedOut
    }

    /// <summary>
    /// Whether the network editor is shown or taken down.
    /// </summary>
    public enum NetworkEventState
    {
        Load,
        Unload
    }

    /// <summary>
    /// Whether the data logging editor is shown or taken down.
    /// </summary>
    public enum DataLoggingEventState
    {
        Load,
        Unload
    }

    /// <summary>
    /// What a data logging payload does to the logged list.
    /// </summary>
    public enum DataLoggingListActions
    {
        Add,
        Remove
    }

    /// <summary>
    /// Whether a view is shown or taken down.
    /// </summary>
    public enum ViewEventState
    {
        Load,
        Unload
    }

    /// <summary>
    /// Whether the personalization editor is shown or taken down.
    /// </summary>
    public enum PersonalizationEventState
    {
        Load,
        Unload
    }

    /// <summary>
    /// The data state of a view model.
    /// </summary>
    public enum DataState
    {
        None,
        Loading,
        Loaded
    }

    /// <summary>
    /// The error state of a view model.
    /// </summary>
    public enum ErrorState
    {
        None,
        Error
    }
}
