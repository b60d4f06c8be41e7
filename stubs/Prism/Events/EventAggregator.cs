// Stands in for Prism 7.1's Prism.Events: one event object per type, subscribers held weakly and
// called in order on the publisher's thread.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        /// <summary>
        /// The same instance for a type every time.
        /// </summary>
        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                    _events.Add(typeof(TEventType), existing = new TEventType());
                return (TEventType)existing;
            }
        }
    }

    /// <summary>
    /// The subscriber list of one event. A subscriber's target is held by a weak reference: once
    /// nothing else holds it, it is dropped and no longer called.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Subscriber> _subscribers = new List<Subscriber>();

        protected void AddSubscriber(Delegate action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            lock (_subscribers)
                _subscribers.Add(new Subscriber(action));
        }

        /// <summary>
        /// Removes the first subscription of that method on that target.
        /// </summary>
        protected void RemoveSubscriber(Delegate action)
        {
            lock (_subscribers)
            {
                var index = _subscribers.FindIndex(s => Equals(s.GetAction(), action));
                if (index >= 0)
                    _subscribers.RemoveAt(index);
            }
        }

        /// <summary>
        /// The live subscribers in subscription order, taken before any is called so that a
        /// subscriber may subscribe or unsubscribe while the event is published.
        /// </summary>
        protected List<Delegate> GetLiveSubscribers()
        {
            var live = new List<Delegate>();
            lock (_subscribers)
            {
                for (var i = 0; i < _subscribers.Count; i++)
                {
                    var action = _subscribers[i].GetAction();
                    if (action != null)
                        live.Add(action);
                    else
                        _subscribers.RemoveAt(i--);
                }
            }
            return live;
        }

        private sealed class Subscriber
        {
            private readonly Delegate _static;
            private readonly WeakReference _target;
            private readonly MethodInfo _method;
            private readonly Type _delegateType;

            public Subscriber(Delegate action)
            {
                if (action.Target == null)
                {
                    _static = action;
                    return;
                }
                _target = new WeakReference(action.Target);
                _method = action.Method;
                _delegateType = action.GetType();
            }

            /// <summary>
            /// The delegate, or null once its target is collected.
            /// </summary>
            public Delegate GetAction()
            {
                if (_static != null)
                    return _static;
                var target = _target.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action) => AddSubscriber(action);

        public void Publish()
        {
            foreach (Action action in GetLiveSubscribers())
                action();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => AddSubscriber(action);

        public void Unsubscribe(Action<TPayload> subscriber) => RemoveSubscriber(subscriber);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in GetLiveSubscribers())
                action(payload);
        }
    }
}
