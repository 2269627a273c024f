/*
 * Extends a WCF connection whose channel supports subscriptions, so that the client stays
 * subscribed to a chosen set of callbacks while connected. Connecting, reconnecting and a
 * successful ping each subscribe when not yet subscribed, reusing the stored CallbacksOfInterest,
 * and disconnecting unsubscribes first. A failed Subscribe call comes back as Guid.Empty, because
 * DoRemoteCall without rethrow returns the default value, and that leaves Subscribed false.
 */
namespace RenlaVan.Utilities.WCF
{
    using System;
    using RenlaVan.Interfaces.WCF;
    using RenlaVan.Interfaces.Dispose;

    public sealed class WCFConnectionWithSubscription<TChannel> : WCFConnection<TChannel> where TChannel : ISubscription
    {
        public string[] CallbacksOfInterest { get; private set; }

        public bool Subscribed { get; private set; }

        public Guid SubscriptionId { get; private set; }


        public WCFConnectionWithSubscription(IDisposeStack disposeStack)
            : base(disposeStack)
        {
        }

        public override bool ConnectToService(string serviceURI, object callback = null, bool streamingMode = false)
        {
            // Blocked so that every connect supplies callbacks of interest; the other overload
            // reaches the base method directly through base.
            throw new InvalidOperationException("For a WCF connection with subscription, you can not use this overload, use the other ConnectToService() method");
        }

        public bool ConnectToService(string serviceUri, object callback, string[] callbacksOfInterest, bool streamingMode = false)
        {
            // A second connect while subscribed keeps the existing subscription, as the base keeps
            // the existing channel.
            var success = base.ConnectToService(serviceUri, callback, streamingMode);
            if (!success || this.Subscribed)
            {
                return success;
            }

            this.CallbacksOfInterest = callbacksOfInterest;
            var subscriptionId = this.DoRemoteCall(channel => channel.Subscribe(callbacksOfInterest), false, false);
            if (subscriptionId != Guid.Empty)
            {
                this.Subscribed = true;
                this.SubscriptionId = subscriptionId;
            }

            // True whenever the connection succeeded, even if Subscribe failed; Subscribed then
            // stays false, and a later PingWithRetry subscribes.
            return true;
        }

        public override void DisconnectFromService()
        {
            // Unsubscribing has to happen before the base disconnect, because DoRemoteCall throws
            // once Connected is false.
            if (this.Subscribed)
            {
                //Ignore whatever happens
                this.DoRemoteCall(x => { x.UnSubscribe(this.SubscriptionId); }, false, false);
            }

            this.Subscribed = false;
            this.SubscriptionId = Guid.Empty;

            base.DisconnectFromService();
        }

        public override bool Reconnect()
        {
            // Cleared first so a failed reconnect leaves no stale subscription. The base retry
            // paths in DoRemoteCall and PingWithRetry call this override too, so those recoveries
            // resubscribe; the nested Subscribe call uses no recovery, which keeps it from
            // reconnecting again.
            this.Subscribed = false;

            var success = base.Reconnect();
            if (!success)
            {
                return false;
            }

            var subscriptionId = this.DoRemoteCall(channel => channel.Subscribe(this.CallbacksOfInterest), false, false);
            if (subscriptionId == Guid.Empty)
            {
                return false;
            }

            this.Subscribed = true;
            this.SubscriptionId = subscriptionId;
            return true;
        }

        public override bool PingWithRetry(Func<TChannel, bool> pingMethod, Func<bool> shouldIStop, int timeout = MaxPingTimeInSeconds)
        {
            var result = base.PingWithRetry(pingMethod, shouldIStop, timeout);
            if (!result || this.Subscribed)
            {
                return result;
            }

            //We where able to ping but not subscribed, let's subscribe
            var subscriptionId = this.DoRemoteCall(channel => channel.Subscribe(this.CallbacksOfInterest), false, false);
            // A ping that succeeds but cannot subscribe is reported as false.
            if (subscriptionId == Guid.Empty)
            {
                return false;
            }

            this.Subscribed = true;
            this.SubscriptionId = subscriptionId;

            return true;
        }

        public bool SetCallbacksOfInterest(string[] callbacksOfInterest)
        {
            if (!this.Subscribed)
            {
                return false;
            }

            // Kept for resubscribing after a reconnect. Returns true even when the remote call
            // fails, because the result of DoRemoteCall is ignored.
            this.CallbacksOfInterest = callbacksOfInterest;
            this.DoRemoteCall(channel => channel.SetCallbacksOfInterest(this.SubscriptionId, callbacksOfInterest), false, false);
            return true;
        }
    }
}
