/*
 * Keeps the server-side list of subscribers, keyed by subscription id, each with its callback
 * channel, client identity and the callback names it wants. The client-info tuple has the shape
 * returned by WCFService.GetClientInformation. All access to the dictionary locks on it, and
 * FireCallback calls subscribers from a snapshot outside the lock, then removes every subscriber
 * whose call threw.
 */
namespace RenlaVan.Utilities.WCF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class WCFSubscriptions<TCallbackChannel, TSubscriptionId> where TSubscriptionId : IComparable
    {
        private Dictionary<TSubscriptionId, SubscriberDetails> Subscribers { get; } = new Dictionary<TSubscriptionId, SubscriberDetails>();

        /// <summary>
        /// A snapshot of the subscribers, taken under the lock.
        /// </summary>
        public IEnumerable<string> SubscribersDetails
        {
            get
            {
                lock (this.Subscribers)
                {
                    // ToArray runs the projection inside the lock; a lazy query would read the
                    // dictionary after the lock is released.
                    return this.Subscribers.Values.Select(item => item.ClientId + ";" + item.ClientIPAddress + ";" + item.ClientProcessName).ToArray();
                }
            }
        }

        public void AddSubscription(TSubscriptionId subscriptionId, (TCallbackChannel callbackChannel, string clientId, string clientIPAddress, string clientProcessName) clientInfo, string[] callbacksOfInterest)
        {
            lock (this.Subscribers)
            {
                // Dictionary.Add throws ArgumentException when the id is already registered.
                this.Subscribers.Add(subscriptionId, new SubscriberDetails
                {
                    CallbackChannel = clientInfo.callbackChannel,
                    ClientId = clientInfo.clientId,
                    ClientIPAddress = clientInfo.clientIPAddress,
                    ClientProcessName = clientInfo.clientProcessName,
                    CallbacksOfInterest = callbacksOfInterest
                });
            }
        }

        public void RemoveSubscription(TSubscriptionId subscriptionId)
        {
            lock (this.Subscribers)
            {
                // An unknown id is ignored.
                this.Subscribers.Remove(subscriptionId);
            }
        }

        public string[] GetCallbacksOfInterest(TSubscriptionId subscriptionId)
        {
            lock (this.Subscribers)
            {
                if (this.Subscribers.ContainsKey(subscriptionId))
                {
                    return this.Subscribers[subscriptionId].CallbacksOfInterest;
                }
            }

            // An unknown id gives an empty array rather than null.
            return Array.Empty<string>();
        }

        public void SetCallbacksOfInterest(TSubscriptionId subscriptionId, string[] callbacksOfInterest)
        {
            lock (this.Subscribers)
            {
                // Setting interests for an unknown id does nothing.
                if (this.Subscribers.ContainsKey(subscriptionId))
                {
                    this.Subscribers[subscriptionId].CallbacksOfInterest = callbacksOfInterest;
                }
            }
        }

        public void FireCallback(string nameOfCallback, Action<TCallbackChannel> callback)
        {
            KeyValuePair<TSubscriptionId, SubscriberDetails>[] items;
            lock (this.Subscribers)
            {
                // The snapshot lets callbacks run without holding the lock, so subscribers can be
                // added or removed meanwhile; calls are made one after another, so a slow
                // subscriber delays the rest.
                items = this.Subscribers.ToArray();
            }

            //Find out which subscriptions are not alive anymore
            var toRemove = new List<TSubscriptionId>();
            foreach (var item in items)
            {
                try
                {
                    if (item.Value.InterestedInCallback(nameOfCallback))
                    {
                        callback(item.Value.CallbackChannel);
                    }
                }
                catch
                {
                    // Any exception, even one thrown by the callback delegate itself rather than
                    // the channel, marks the subscriber as dead.
                    toRemove.Add(item.Key);
                }
            }

            //We remove those subscriptions that are not alive anymore
            if (!toRemove.Any())
            {
                return;
            }

            lock (this.Subscribers)
            {
                foreach (var item in toRemove)
                {
                    this.Subscribers.Remove(item);
                }
            }
        }

        private class SubscriberDetails
        {
            public TCallbackChannel CallbackChannel { get; set; }
            public string ClientId { get; set; }
            public string ClientIPAddress { get; set; }
            public string ClientProcessName { get; set; }
            public string[] CallbacksOfInterest { get; set; }

            public bool InterestedInCallback(string nameOfCallback)
            {
                // The all-callbacks sentinel matches only when the array equals
                // Constants.AllCallbacks element by element and in order. Otherwise the name must
                // appear in the array, so A and B match B but not C. A null array throws, and
                // FireCallback then removes that subscriber.
                return this.CallbacksOfInterest.SequenceEqual(Constants.AllCallbacks) || this.CallbacksOfInterest.Contains(nameOfCallback);
            }
        }
    }
}
