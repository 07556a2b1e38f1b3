// Stands in for Prism (Prism.Events), which no registry serves: only the members the project calls.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        /// <summary>
        /// Returns the single instance of the event type, created on first request.
        /// </summary>
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (this.events)
            {
                EventBase existing;
                if (!this.events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    this.events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>
    /// Identifies one subscription, so it can be removed again.
    /// </summary>
    public class SubscriptionToken
    {
    }

    /// <summary>
    /// Holds the subscriptions of an event. Subscribers are called on the publisher's thread, in
    /// the order they subscribed.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Action<object>>> subscriptions = new List<KeyValuePair<SubscriptionToken, Action<object>>>();

        protected SubscriptionToken InternalSubscribe(Action<object> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            SubscriptionToken token = new SubscriptionToken();
            lock (this.subscriptions)
            {
                this.subscriptions.Add(new KeyValuePair<SubscriptionToken, Action<object>>(token, action));
            }
            return token;
        }

        protected void InternalPublish(object payload)
        {
            List<Action<object>> actions;
            lock (this.subscriptions)
            {
                actions = this.subscriptions.ConvertAll(s => s.Value);
            }
            foreach (Action<object> action in actions)
            {
                action(payload);
            }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (this.subscriptions)
            {
                this.subscriptions.RemoveAll(s => s.Key == token);
            }
        }
    }

    /// <summary>
    /// An event without payload.
    /// </summary>
    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            return InternalSubscribe(_ => action());
        }

        public virtual void Publish()
        {
            InternalPublish(null);
        }
    }

    /// <summary>
    /// An event carrying a payload of type TPayload.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            return InternalSubscribe(payload => action((TPayload)payload));
        }

        public virtual void Publish(TPayload payload)
        {
            InternalPublish(payload);
        }
    }
}
