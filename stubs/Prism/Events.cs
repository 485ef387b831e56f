// Stands in for the event aggregator of Prism.Core (namespace Prism.Events), which is not served
// here: IEventAggregator, EventAggregator, EventBase, PubSubEvent<TPayload> and SubscriptionToken,
// with only the members the Server library calls plus Subscribe/Unsubscribe for its client.
// Subscribers are held by strong reference and run on the publishing thread.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    /// <summary>
    /// Hands out one shared event object per event type.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Creates each event type on first request and returns that same instance afterwards.
    /// Safe to call from several threads.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> Events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (Events)
            {
                EventBase existing_event;
                if (!Events.TryGetValue(typeof(TEventType), out existing_event))
                {
                    existing_event = new TEventType();
                    Events[typeof(TEventType)] = existing_event;
                }
                return (TEventType)existing_event;
            }
        }
    }

    /// <summary>
    /// Returned by Subscribe; passing it to Unsubscribe removes that subscription.
    /// </summary>
    public sealed class SubscriptionToken
    {
    }

    /// <summary>
    /// Base of all events: keeps the subscriptions under a lock.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Delegate>> Subscriptions = new List<KeyValuePair<SubscriptionToken, Delegate>>();

        protected SubscriptionToken Internal_subscribe(Delegate action)
        {
            SubscriptionToken token = new SubscriptionToken();
            lock (Subscriptions)
            {
                Subscriptions.Add(new KeyValuePair<SubscriptionToken, Delegate>(token, action));
            }
            return token;
        }

        /// <summary>
        /// Copy of the current subscribers, so they can be called outside the lock.
        /// </summary>
        protected List<Delegate> Get_subscribers()
        {
            lock (Subscriptions)
            {
                return Subscriptions.ConvertAll(subscription => subscription.Value);
            }
        }

        protected void Remove_action(Delegate action)
        {
            lock (Subscriptions)
            {
                int index = Subscriptions.FindIndex(subscription => subscription.Value.Equals(action));
                if (index >= 0)
                    Subscriptions.RemoveAt(index);
            }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (Subscriptions)
            {
                Subscriptions.RemoveAll(subscription => subscription.Key == token);
            }
        }
    }

    /// <summary>
    /// An event carrying one payload; Publish calls every subscriber in subscription order.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public virtual SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Internal_subscribe(action);
        }

        /// <summary>
        /// Removes the first subscription made with this action.
        /// </summary>
        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            Remove_action(subscriber);
        }

        public virtual void Publish(TPayload payload)
        {
            foreach (Delegate subscriber in Get_subscribers())
            {
                ((Action<TPayload>)subscriber)(payload);
            }
        }
    }
}
