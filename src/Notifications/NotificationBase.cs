/*
 * Keeps subscribers in a Guid-keyed dictionary, locking on the dictionary itself, and raises to a
 * snapshot of them. Derived classes decide how each handler is invoked through CallHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenlaVan.Utilities.Lambdas;


namespace RenlaVan.Utilities.Notifications
{
    public abstract class NotificationBase<TArgument>
    {
        private Dictionary<Guid, Action<TArgument>> Subscribers { get; } = new Dictionary<Guid, Action<TArgument>>();
        public string Name { get; protected set; }
        protected bool HasSubscribers
        {
            get
            {
                lock (Subscribers)
                {
                    return Subscribers.Any();
                }
            }
        }

        protected void InternalRaise(Func<bool> stopRaise, TArgument argument)
        {
            KeyValuePair<Guid, Action<TArgument>>[] pairs;
            lock (Subscribers)
            {
                // Copying under the lock lets handlers subscribe or unsubscribe during a raise
                // without disturbing this loop; a handler removed mid-raise can still be called
                // once.
                pairs = Subscribers.ToArray();
            }

            foreach (var handler in pairs)
            {
                try
                {
                    CallHandler(handler.Value, handler.Key, argument);
                    // Polled only after a handler returns normally, so a throwing handler never
                    // ends the raise; with three subscribers and stopRaise returning true, only
                    // the first is called.
                    if (stopRaise())
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    // A bad subscriber.  We don't want this to interfere with other subscribers.  Skip it and move on.
                }
            }
        }

        protected Guid InternalSubscribe(Action<TArgument> handler)
        {
            // A fresh Guid per call, so subscribing the same handler twice gives two entries, and
            // both are called on each raise.
            Guid subscriptionId = Guid.NewGuid();
            lock (Subscribers)
            {
                Subscribers.Add(subscriptionId, handler);
            }
            return subscriptionId;
        }

        protected void InternalUnSubscribe(Guid subscriptionId)
        {
            lock (Subscribers)
            {
                // An unknown id is ignored, since Dictionary.Remove just returns false.
                Subscribers.Remove(subscriptionId);
            }
        }

        protected abstract void CallHandler(Action<TArgument> handler, Guid subscriptionId, TArgument argument);
    }
}
