/*
 * Defines a Prism event whose payload carries an enabled flag and an untyped extra object, both
 * fixed at construction and not checked for null.
 */
using Microsoft.Practices.Prism.Events;

namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    public class MessageCompletionEvent : CompositePresentationEvent<MessageCompletionPayload>
    {
    }

    public class MessageCompletionPayload
    {
        public bool IsEnabled { get; private set; }
        public object Extra { get; private set; }
        public MessageCompletionPayload(bool isEnabled, object extra)
        {
            IsEnabled = isEnabled;
            Extra = extra;
        }
    }
}
