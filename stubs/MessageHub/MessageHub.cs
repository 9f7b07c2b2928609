// Replacement for Easy.MessageHub, which is not served here: an in-process publish/subscribe hub.
using System;
using System.Collections.Generic;

namespace Easy.MessageHub
{
    public sealed class MessageHub
    {
        private readonly object _sync = new object();
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public static MessageHub Instance { get; } = new MessageHub();

        public Guid Subscribe<T>(Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var subscription = new Subscription(Guid.NewGuid(), typeof(T), message => action((T)message));
            lock (_sync)
            {
                _subscriptions.Add(subscription);
            }

            return subscription.Token;
        }

        public void Unsubscribe(Guid token)
        {
            lock (_sync)
            {
                _subscriptions.RemoveAll(s => s.Token == token);
            }
        }

        public void Publish<T>(T message)
        {
            var messageType = message == null ? typeof(T) : message.GetType();
            Subscription[] snapshot;
            lock (_sync)
            {
                snapshot = _subscriptions.ToArray();
            }

            foreach (var subscription in snapshot)
            {
                if (subscription.MessageType.IsAssignableFrom(messageType))
                {
                    subscription.Handler(message);
                }
            }
        }

        private sealed class Subscription
        {
            public Subscription(Guid token, Type messageType, Action<object> handler)
            {
                Token = token;
                MessageType = messageType;
                Handler = handler;
            }

            public Guid Token { get; }

            public Type MessageType { get; }

            public Action<object> Handler { get; }
        }
    }
}
