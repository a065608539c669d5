// Stand-in for Prism's event aggregator (Prism.Events): delivers published payloads to subscribers
// on the publisher's thread.
using System;
using System.Collections.Generic;
using System.Linq;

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

    public class SubscriptionToken
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Action<TPayload>>> subscriptions = new List<KeyValuePair<SubscriptionToken, Action<TPayload>>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            var token = new SubscriptionToken();
            lock (subscriptions)
            {
                subscriptions.Add(new KeyValuePair<SubscriptionToken, Action<TPayload>>(token, action));
            }
            return token;
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (subscriptions)
            {
                int index = subscriptions.FindIndex(s => s.Value == subscriber);
                if (index >= 0)
                {
                    subscriptions.RemoveAt(index);
                }
            }
        }

        public void Publish(TPayload payload)
        {
            // A snapshot lets subscribers unsubscribe themselves while the payload is delivered.
            Action<TPayload>[] actions;
            lock (subscriptions)
            {
                actions = subscriptions.Select(s => s.Value).ToArray();
            }
            foreach (var action in actions)
            {
                action(payload);
            }
        }
    }
}
