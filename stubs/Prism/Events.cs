// Stand-in for Prism's event aggregator (Prism.Events): delivers published payloads to subscribers
// on the publisher's thread.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                EventBase existing;
                if (!events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> subscriptions = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (subscriptions)
            {
                subscriptions.Add(action);
            }
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (subscriptions)
            {
                subscriptions.Remove(subscriber);
            }
        }

        public void Publish(TPayload payload)
        {
            // A snapshot lets subscribers unsubscribe themselves while the payload is delivered.
            Action<TPayload>[] actions;
            lock (subscriptions)
            {
                actions = subscriptions.ToArray();
            }
            foreach (var action in actions)
            {
                action(payload);
            }
        }
    }
}
