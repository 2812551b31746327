// Plain stand-in for the Prism 4 library (Microsoft.Practices.Prism.Events.ThreadOption), written from its callers.
namespace Microsoft.Practices.Prism.Events
{
    /// <summary>
    /// The thread on which a subscriber of a <see cref="CompositePresentationEvent{TPayload}"/> is called.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>On the thread that publishes the event.</summary>
        PublisherThread,
        /// <summary>Through the synchronization context that was current when the event was made.</summary>
        UIThread
    }
}
