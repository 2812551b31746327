using Microsoft.Practices.Prism.Events;

namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    /// <summary>
    /// ProgressBarEvent: shows or takes down the progress bar.
    /// </summary>
    public class ProgressBarEvent : CompositePresentationEvent<ProgressBarPayload>
    {
    }

    /// <summary>
    /// Whether the progress bar is shown or taken down.
    /// </summary>
    public enum ProgressBarState
    {
        Load,
        Unload
    }

    /// <summary>
    /// ProgressBarPayload
    /// </summary>
    public class ProgressBarPayload
    {
        public ProgressBarState State { get; private set; }
        public string Title { get; private set; }

        public ProgressBarPayload(ProgressBarState state, string title)
        {
            State = state;
            Title = title;
        }
    }
}
