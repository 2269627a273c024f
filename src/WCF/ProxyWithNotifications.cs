/*
 * Proxy that also receives server callbacks. It connects through a subscription-capable connection
 * and passes CallbacksSink as the callback target along with the current CallbacksOfInterest. The
 * sink doubles as the notification source that callers read through Notifications. The connection
 * object is created once and reused on reconnects.
 */
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.MultiPC;
using RenlaVan.Interfaces.WCF;

namespace RenlaVan.Utilities.WCF
{
	public abstract class ProxyWithNotifications<TChannel, TCallbacks, TNotifications, TCallbacksSink>
		: Proxy<TChannel>
		where TChannel : IPing, ISubscription where TCallbacksSink : TCallbacks, TNotifications
	{
		/// <summary>
		/// CallbacksSink must implement both the callback contract and TNotifications, so the same
		/// object can receive server calls and serve as the notifications interface.
		/// </summary>
		public TNotifications Notifications => CallbacksSink;

		public string[] CallbacksOfInterest { get; private set; } = Constants.AllCallbacks;

		public void SetCallbacksOfInterest(string[] callbacksOfInterest)
		{
			// The new list is stored when there is no live connection, since it will be sent at
			// the next connect. It is also stored when the remote update succeeds. If a connected
			// update fails, the previous value is kept.
			if (ConnectionWithSubscription == null || !ConnectionWithSubscription.Connected || ConnectionWithSubscription.SetCallbacksOfInterest(callbacksOfInterest))
			{
				CallbacksOfInterest = callbacksOfInterest;
			}
		}

		protected override WCFConnection<TChannel> InternalConnectToStub()
		{
			// Reused across reconnects, so subscription state stays with a single connection
			// object.
			ConnectionWithSubscription = ConnectionWithSubscription ?? new WCFConnectionWithSubscription<TChannel>(DisposeStack);
			ConnectionWithSubscription.ConnectToService(URI, CallbacksSink, CallbacksOfInterest, StreamingMode);
			return ConnectionWithSubscription;
		}

		#region construction

		protected ProxyWithNotifications(IDisposeStack disposeStack, IDispatcher dispatcherForNotifications, IServerModel serverModel, bool recoverRemoteCall, bool rethrowExceptionOnRemoteCall, TCallbacksSink callbacksSink)
			: base(disposeStack, serverModel, recoverRemoteCall, rethrowExceptionOnRemoteCall)
		{
			DispatcherForNotifications = dispatcherForNotifications;
			CallbacksSink = callbacksSink;
		}

		#endregion
		#region dependencies

		// ReSharper disable once SuggestBaseTypeForParameter
		protected IDispatcher DispatcherForNotifications { get; }

		#endregion
		#region internals

		private WCFConnectionWithSubscription<TChannel> ConnectionWithSubscription { get; set; }

		protected TCallbacksSink CallbacksSink { get; }

		#endregion
	}
}
