// Plain stand-in for the Prism 4 library (Microsoft.Practices.Prism.Events.IEventAggregator / EventAggregator), written from its callers.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>
    /// Hands out the single instance of each event type.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Gets the instance of the event type, making it on first request.
        /// </summary>
        /// <typeparam name="TEventType">The event type.</typeparam>
        /// <returns>The one instance of <typeparamref name="TEventType"/>.</returns>
        TEventType GetEvent<TEventType>() where TEventType : class, new();
    }

    /// <summary>
    /// Keeps one instance per event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> events = new Dictionary<Type, object>();

        /// <summary>
        /// Gets the instance of the event type, making it on first request.
        /// </summary>
        /// <typeparam name="TEventType">The event type.</typeparam>
        /// <returns>The one instance of <typeparamref name="TEventType"/>.</returns>
        public TEventType GetEvent<TEventType>() where TEventType : class, new()
        {
            lock (this.events)
            {
                object existing;
                if (!this.events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    this.events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }
}
