/*
 * A named notification that calls each subscriber's handler directly on the raising thread, using
 * NotificationBase's subscriber list. One object serves two interfaces: INotification for
 * subscribing and unsubscribing, and IRaiseNotification for raising and checking for subscribers.
 * A string converts implicitly into a new instance with that name.
 */
using System;
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Notifications;
using RenlaVan.Utilities.Lambdas;


namespace RenlaVan.Utilities.Notifications
{
    public sealed class Notification<TArgument> : NotificationBase<TArgument>, INotification<TArgument>, IRaiseNotification<TArgument>
    {
        public INotification<TArgument> NotificationItf => this;
        public IRaiseNotification<TArgument> RaiseNotificationItf => this;

        /// <summary>
        /// Lets a field be initialized from a plain string, e.g. Notification&lt;int&gt; changed =
        /// "Changed";.
        /// </summary>
        public static implicit operator Notification<TArgument>(string name)
        {
            return new Notification<TArgument>(name);
        }

        public Notification(string name)
        {
            Name = name;
        }


        // Method(s) for NotificationBase
        protected override void CallHandler(Action<TArgument> handler, Guid subscriptionId, TArgument argument)
        {
            // The subscription id goes unused here; exceptions from the handler are caught by
            // InternalRaise.
            handler(argument);
        }



        // Method(s) for IRaiseNotification
        bool IRaiseNotification<TArgument>.HasSubscribers => HasSubscribers;

        /// <summary>
        /// stopRaise is checked after each handler that returns normally; note the argument order
        /// is swapped when forwarding.
        /// </summary>
        void IRaiseNotification<TArgument>.Raise(TArgument argument, Func<bool> stopRaise)
        {
            InternalRaise(stopRaise, argument);
        }



        // Method(s) for INotification
        Guid INotification<TArgument>.Subscribe(Action<TArgument> handler)
        {
            return InternalSubscribe(handler);
        }

        void INotification<TArgument>.UnSubscribe(Guid subscriptionId)
        {
            InternalUnSubscribe(subscriptionId);
        }
    }
}
