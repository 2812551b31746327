using Microsoft.Practices.Prism.Events;

namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    /// <summary>
    /// MessageEvent: shows a message to the user.
    /// </summary>
    public class MessageEvent : CompositePresentationEvent<MessagePayload>
    {
    }

    /// <summary>
    /// Whether the message is shown or taken down.
    /// </summary>
    public enum MessageState
    {
        Load,
        Unload
    }

    /// <summary>
    /// The kind of message, which sets the buttons shown with it.
    /// </summary>
    public enum MessageType
    {
        Information,
        Error,
        /// <summary>
        /// Asks the user whether to continue; the answer comes back through MessageCompletionEvent.
        /// </summary>
        Continue
    }

    /// <summary>
    /// MessagePayload
    /// </summary>
    public class MessagePayload
    {
        public MessageState State { get; private set; }
        public MessageType Type { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        /// <summary>
        /// True when the publisher waits for a MessageCompletionEvent once the message is closed.
        /// </summary>
        public bool NotifyCompletion { get; private set; }
        /// <summary>
        /// Handed back unchanged as MessageCompletionPayload.Extra; null when not given.
        /// </summary>
        public object Extra { get; private set; }

        public MessagePayload(MessageState state, MessageType type, string title, string message)
        {
            State = state;
            Type = type;
            Title = title;
            Message = message;
        }

        public MessagePayload(MessageState state, MessageType type, string title, string message, bool notifyCompletion)
            : this(state, type, title, message)
        {
            NotifyCompletion = notifyCompletion;
        }

        /// <summary>
        /// The publisher waits for the completion, which carries <paramref name="extra"/> back.
        /// </summary>
        public MessagePayload(MessageState state, MessageType type, string title, string message, object extra)
            : this(state, type, title, message, true)
        {
            Extra = extra;
        }
    }
}
