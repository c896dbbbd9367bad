// Stand-in for Prism.Core's event aggregator (Prism.Events); UIThread subscribers run on the context that created the aggregator.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread
    }

    public abstract class EventBase
    {
        internal SynchronizationContext UiContext { get; set; }

        protected void Dispatch(Action action, ThreadOption option)
        {
            if (option == ThreadOption.UIThread && UiContext != null && SynchronizationContext.Current != UiContext)
                UiContext.Post(_ => action(), null);
            else
                action();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<(Action<TPayload> Action, ThreadOption Option)> _subscribers = new List<(Action<TPayload>, ThreadOption)>();

        /// <summary>
        /// The keep-alive flag is ignored: every subscriber is held by a strong reference, and no
        /// subscription token is returned for unsubscribing.
        /// </summary>
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
        {
            lock (_subscribers) _subscribers.Add((action, threadOption));
        }

        public void Publish(TPayload payload)
        {
            lock (_subscribers)
                foreach (var (action, option) in _subscribers.ToArray())
                    Dispatch(() => action(payload), option);
        }
    }

    public class PubSubEvent : PubSubEvent<object>
    {
        public void Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false) =>
            Subscribe(_ => action(), threadOption, keepSubscriberReferenceAlive);

        public void Publish() => Publish(null);
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var ev))
                    _events[typeof(TEventType)] = ev = new TEventType {UiContext = _uiContext};
                return (TEventType) ev;
            }
        }
    }
}
