// Plain stand-in for the Prism 4 library (Microsoft.Practices.Prism.Events.CompositePresentationEvent<TPayload>), written from its callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>
    /// An event that keeps its subscribers and calls them with the payload it is published with.
    /// </summary>
    /// <typeparam name="TPayload">The payload type.</typeparam>
    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();
        private readonly SynchronizationContext context;

        /// <summary>
        /// Makes the event, keeping the synchronization context of the making thread for
        /// <see cref="ThreadOption.UIThread"/> subscribers.
        /// </summary>
        public CompositePresentationEvent()
        {
            this.context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Subscribes an action called on the publisher's thread, held weakly.
        /// </summary>
        /// <param name="action">The subscriber.</param>
        public void Subscribe(Action<TPayload> action)
        {
            this.Subscribe(action, ThreadOption.PublisherThread, false, null);
        }

        /// <summary>
        /// Subscribes an action.
        /// </summary>
        /// <param name="action">The subscriber.</param>
        /// <param name="threadOption">The thread the subscriber is called on.</param>
        /// <param name="keepSubscriberReferenceAlive">true to hold the subscriber strongly; false to let it be collected.</param>
        /// <param name="filter">Called first with the payload; the subscriber is called only when it returns true. May be null.</param>
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            Subscription subscription = new Subscription(
                new DelegateReference(action, keepSubscriberReferenceAlive),
                filter == null ? null : new DelegateReference(filter, keepSubscriberReferenceAlive),
                threadOption);
            lock (this.subscriptions)
            {
                this.subscriptions.Add(subscription);
            }
        }

        /// <summary>
        /// Removes the first subscription of the action.
        /// </summary>
        /// <param name="subscriber">The subscriber.</param>
        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (this.subscriptions)
            {
                int index = this.subscriptions.FindIndex(s => s.Action.Matches(subscriber));
                if (index >= 0)
                {
                    this.subscriptions.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Tells whether the action is subscribed.
        /// </summary>
        /// <param name="subscriber">The subscriber.</param>
        /// <returns>true when a live subscription of the action exists.</returns>
        public bool Contains(Action<TPayload> subscriber)
        {
            lock (this.subscriptions)
            {
                this.subscriptions.RemoveAll(s => !s.IsAlive);
                return this.subscriptions.Exists(s => s.Action.Matches(subscriber));
            }
        }

        /// <summary>
        /// Calls every live subscriber whose filter accepts the payload, on the thread it asked for.
        /// Subscribers that were collected are dropped.
        /// </summary>
        /// <param name="payload">The payload.</param>
        public void Publish(TPayload payload)
        {
            List<Subscription> current;
            lock (this.subscriptions)
            {
                this.subscriptions.RemoveAll(s => !s.IsAlive);
                current = new List<Subscription>(this.subscriptions);
            }

            foreach (Subscription subscription in current)
            {
                Action<TPayload> action = (Action<TPayload>)subscription.Action.Target;
                Predicate<TPayload> filter = subscription.Filter == null ? null : (Predicate<TPayload>)subscription.Filter.Target;
                if (action == null || (subscription.Filter != null && filter == null))
                {
                    continue;
                }
                if (filter != null && !filter(payload))
                {
                    continue;
                }

                switch (subscription.ThreadOption)
                {
                    case ThreadOption.UIThread:
                        if (this.context != null)
                        {
                            this.context.Post(state => action((TPayload)state), payload);
                        }
                        else
                        {
                            action(payload);
                        }
                        break;
                    default:
                        action(payload);
                        break;
                }
            }
        }

        /// <summary>
        /// One subscriber with its filter and thread.
        /// </summary>
        private sealed class Subscription
        {
            public Subscription(DelegateReference action, DelegateReference filter, ThreadOption threadOption)
            {
                this.Action = action;
                this.Filter = filter;
                this.ThreadOption = threadOption;
            }

            public DelegateReference Action { get; private set; }

            public DelegateReference Filter { get; private set; }

            public ThreadOption ThreadOption { get; private set; }

            public bool IsAlive
            {
                get { return this.Action.IsAlive && (this.Filter == null || this.Filter.IsAlive); }
            }
        }

        /// <summary>
        /// Holds a delegate strongly, or weakly by its target object and method so that the
        /// subscriber can be collected. A static method has no target to lose, and a compiler-made
        /// closure is referenced by nothing but the delegate, so both are held strongly.
        /// </summary>
        private sealed class DelegateReference
        {
            private readonly Delegate strong;
            private readonly WeakReference weakTarget;
            private readonly MethodInfo method;
            private readonly Type delegateType;

            public DelegateReference(Delegate target, bool keepAlive)
            {
                this.method = target.Method;
                this.delegateType = target.GetType();
                if (keepAlive || target.Target == null || target.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
                {
                    this.strong = target;
                }
                else
                {
                    this.weakTarget = new WeakReference(target.Target);
                }
            }

            public bool IsAlive
            {
                get { return this.strong != null || this.weakTarget.IsAlive; }
            }

            /// <summary>
            /// The delegate, or null when its target was collected.
            /// </summary>
            public Delegate Target
            {
                get
                {
                    if (this.strong != null)
                    {
                        return this.strong;
                    }
                    object target = this.weakTarget.Target;
                    return target == null ? null : Delegate.CreateDelegate(this.delegateType, target, this.method);
                }
            }

            public bool Matches(Delegate other)
            {
                if (other == null)
                {
                    return false;
                }
                if (this.strong != null)
                {
                    return this.strong.Equals(other);
                }
                return this.method.Equals(other.Method) && ReferenceEquals(this.weakTarget.Target, other.Target);
            }
        }
    }
}
