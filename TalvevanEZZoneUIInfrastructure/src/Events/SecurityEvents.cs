using Microsoft.Practices.Prism.Events;
using Talvevan.EZZone.Model;

namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    /// <summary>
    /// SecurityEditorEvent
    /// </summary>
    public class SecurityEditorEvent : CompositePresentationEvent<SecurityEventPayload>
    {
    }

    /// <summary>
    /// Whether the security editor is shown or taken down.
    /// </summary>
    public enum SecurityEventState
    {
        Load,
        Unload
    }

    /// <summary>
    /// SecurityEventPayload
    /// </summary>
    public class SecurityEventPayload
    {
        public SecurityEventState State { get; private set; }
        public IEZSystem EZSystem { get; private set; }

        public SecurityEventPayload(SecurityEventState state, IEZSystem system)
        {
            State = state;
            EZSystem = system;
        }
    }
}
