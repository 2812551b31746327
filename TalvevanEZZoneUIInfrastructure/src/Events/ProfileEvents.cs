using Microsoft.Practices.Prism.Events;
using Talvevan.EZZone.Model;

namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    /// <summary>
    /// ProfileEditorEvent
    /// </summary>
    public class ProfileEditorEvent : CompositePresentationEvent<ProfileEventPayload>
    {
    }

    /// <summary>
    /// ProfileDetailEvent
    /// </summary>
    public class ProfileDetailEvent : CompositePresentationEvent<ProfileEventPayload>
    {
    }

    /// <summary>
    /// Whether the profile view is shown or taken down.
    /// </summary>
    public enum ProfileEventState
    {
        Load,
        Unload
    }

    /// <summary>
    /// ProfileEventPayload
    /// </summary>
    public class ProfileEventPayload
    {
        public ProfileEventState State { get; private set; }
        public IEZSystem EZSystem { get; private set; }
        /// <summary>
        /// Null in the form without a device.
        /// </summary>
        public IDevice Device { get; private set; }

        public ProfileEventPayload(ProfileEventState state, IEZSystem system)
        {
            State = state;
            EZSystem = system;
        }

        public ProfileEventPayload(ProfileEventState state, IEZSystem system, IDevice device)
            : this(state, system)
        {
            Device = device;
        }
    }
}
