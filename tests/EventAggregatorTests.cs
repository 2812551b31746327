using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Practices.Prism.Events;
using Talvevan.EZZone.UI.Infrastructure.Events;
using Xunit;

namespace TalvevanEZZone.Tests
{
    /// <summary>
    /// The event aggregator's rules, through the part 002 events as its services use them.
    /// </summary>
    public class EventAggregatorTests
    {
        private readonly List<MessageCompletionPayload> completions = new List<MessageCompletionPayload>();

        private void OnMessageCompleted(MessageCompletionPayload payload)
        {
            completions.Add(payload);
        }

        [Fact]
        public void PublishedMessageReachesSubscriberOfSameEvent()
        {
            IEventAggregator aggregator = new EventAggregator();
            MessagePayload received = null;
            aggregator.GetEvent<MessageEvent>().Subscribe(p => received = p);

            MessagePayload payload = new MessagePayload(MessageState.Load, MessageType.Error, "Error", "text");
            aggregator.GetEvent<MessageEvent>().Publish(payload);

            Assert.Same(payload, received);
        }

        [Fact]
        public void FilterLetsOnlyReceivingSelectionThrough()
        {
            SelectImportZoneDataEvent selectEvent = new EventAggregator().GetEvent<SelectImportZoneDataEvent>();
            List<SelectImportZoneDataPayload> received = new List<SelectImportZoneDataPayload>();
            // As ModelService and SystemImageService subscribe: UIThread, weak, filter on Receiving.
            selectEvent.Subscribe(received.Add, ThreadOption.UIThread, false, payload => payload.State == SelectImportZoneDataState.Receiving);

            selectEvent.Publish(new SelectImportZoneDataPayload(SelectImportZoneDataState.Sending, SelectImportZoneDataPayloadType.System_Import, null));
            SelectImportZoneDataPayload answer = new SelectImportZoneDataPayload(SelectImportZoneDataState.Receiving, SelectImportZoneDataPayloadType.System_Import, null);
            selectEvent.Publish(answer);

            Assert.Equal(new[] { answer }, received);
        }

        [Fact]
        public void WeakSubscriberIsDroppedOnceCollected()
        {
            MessageCompletionEvent completionEvent = new EventAggregator().GetEvent<MessageCompletionEvent>();
            List<MessageCompletionPayload> received = new List<MessageCompletionPayload>();
            WeakReference listener = null;
            // Made on a thread that ends, so no stack still points at the listener.
            Thread thread = new Thread(() =>
            {
                Listener l = new Listener(received);
                completionEvent.Subscribe(l.OnCompleted);
                listener = new WeakReference(l);
            });
            thread.Start();
            thread.Join();

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            completionEvent.Publish(new MessageCompletionPayload(true, null));

            Assert.False(listener.IsAlive);
            Assert.Empty(received);
        }

        [Fact]
        public void ClosureSubscriberIsKeptThoughHeldWeakly()
        {
            SelectImportZoneDataEvent selectEvent = new EventAggregator().GetEvent<SelectImportZoneDataEvent>();
            List<SelectImportZoneDataPayload> received = new List<SelectImportZoneDataPayload>();
            selectEvent.Subscribe(p => received.Add(p), ThreadOption.PublisherThread, false, p => p.Type == SelectImportZoneDataPayloadType.OfflineSystem);

            GC.Collect();
            GC.WaitForPendingFinalizers();
            selectEvent.Publish(new SelectImportZoneDataPayload(SelectImportZoneDataState.Receiving, SelectImportZoneDataPayloadType.OfflineSystem, null));

            Assert.Single(received);
        }

        [Fact]
        public void UIThreadSubscriberIsCalledThroughContextOfEventsMaking()
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            QueueContext uiContext = new QueueContext();
            SelectImportZoneDataEvent selectEvent;
            try
            {
                SynchronizationContext.SetSynchronizationContext(uiContext);
                selectEvent = new EventAggregator().GetEvent<SelectImportZoneDataEvent>();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            List<SelectImportZoneDataPayload> received = new List<SelectImportZoneDataPayload>();
            selectEvent.Subscribe(received.Add, ThreadOption.UIThread, false, null);

            selectEvent.Publish(new SelectImportZoneDataPayload());
            Assert.Empty(received);
            uiContext.RunPosted();

            Assert.Single(received);
        }

        [Fact]
        public void UIThreadSubscriberIsCalledDirectlyWithoutContext()
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SelectImportZoneDataEvent selectEvent;
            try
            {
                SynchronizationContext.SetSynchronizationContext(null);
                selectEvent = new EventAggregator().GetEvent<SelectImportZoneDataEvent>();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            List<SelectImportZoneDataPayload> received = new List<SelectImportZoneDataPayload>();
            selectEvent.Subscribe(received.Add, ThreadOption.UIThread, false, null);

            selectEvent.Publish(new SelectImportZoneDataPayload());

            Assert.Single(received);
        }

        [Fact]
        public void UnsubscribedHandlerIsNoLongerContainedOrCalled()
        {
            MessageCompletionEvent completionEvent = new EventAggregator().GetEvent<MessageCompletionEvent>();
            // As SystemImageService subscribes its ContinueImport only once.
            Assert.False(completionEvent.Contains(OnMessageCompleted));
            completionEvent.Subscribe(OnMessageCompleted);
            Assert.True(completionEvent.Contains(OnMessageCompleted));

            completionEvent.Unsubscribe(OnMessageCompleted);
            completionEvent.Publish(new MessageCompletionPayload(true, null));

            Assert.False(completionEvent.Contains(OnMessageCompleted));
            Assert.Empty(completions);
        }

        private sealed class Listener
        {
            private readonly List<MessageCompletionPayload> received;

            public Listener(List<MessageCompletionPayload> received)
            {
                this.received = received;
            }

            public void OnCompleted(MessageCompletionPayload payload)
            {
                received.Add(payload);
            }
        }

        /// <summary>
        /// A synchronization context that keeps what is posted until RunPosted, as a UI thread's
        /// message queue does.
        /// </summary>
        private sealed class QueueContext : SynchronizationContext
        {
            private readonly Queue<Action> posted = new Queue<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Enqueue(() => d(state));
            }

            public void RunPosted()
            {
                while (posted.Count > 0)
                {
                    posted.Dequeue()();
                }
            }
        }
    }
}
