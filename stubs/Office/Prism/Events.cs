// Stand-in for Prism's event aggregator (Prism.Events), which is not served here.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public class EventAggregator
    {
        Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            if (!events.TryGetValue(typeof(TEvent), out var e))
            {
                events[typeof(TEvent)] = e = new TEvent();
            }
            return (TEvent)e;
        }
    }

    public class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// This stub holds subscribers strongly, while Prism keeps weak references to them by
        /// default.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            subscribers.Add(action);
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            subscribers.Remove(action);
        }

        public void Publish(TPayload payload)
        {
            foreach (var action in subscribers.ToArray())
            {
                action(payload);
            }
        }
    }
}
