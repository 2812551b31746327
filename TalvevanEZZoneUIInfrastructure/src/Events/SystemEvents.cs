using Microsoft.Practices.Prism.Events;
using Talvevan.EZZone.Model;

namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    /// <summary>
    /// SystemStatusChangedEvent: a system image run has ended.
    /// </summary>
    public class SystemStatusChangedEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// AllSystemsCloseEvent: every system has been closed.
    /// </summary>
    public class AllSystemsCloseEvent : CompositePresentationEvent<object>
    {
    }

    /// <summary>
    /// SystemCloseEvent: the system has been closed.
    /// </summary>
    public class SystemCloseEvent : CompositePresentationEvent<IEZSystem>
    {
    }

    /// <summary>
    /// SelectSystemOverviewEvent: shows the system's overview.
    /// </summary>
    public class SelectSystemOverviewEvent : CompositePresentationEvent<IEZSystem>
    {
    }

    /// <summary>
    /// TrendingEditorAddEvent: adds a pen to the trending editor.
    /// </summary>
    public class TrendingEditorAddEvent : CompositePresentationEvent<object>
    {
    }
}
