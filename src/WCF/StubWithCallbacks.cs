/*
 * Stub that manages client callback subscriptions. Subscribe issues a new Guid cookie and records
 * the client's callback channel and info in a subscription table. The cookie is then used to read
 * or change the client's callbacks of interest and to unsubscribe. Every table access goes through
 * the stub's dispatcher. Server-side notification hooks are set up on Initialize and removed on
 * Terminate through a child dispose stack.
 */
using System;

using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.Logging;
using RenlaVan.Interfaces.WCF;
using RenlaVan.Utilities.Dispatchers;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Logging;

namespace RenlaVan.Utilities.WCF
{
	public abstract class StubWithCallbacks<TCallbackChannel>
		: Stub
		, ISubscription
	{
		#region construction

		protected StubWithCallbacks(IDisposeStack disposeStack, bool enableMultiPC, bool logRequests = false)
			: base(disposeStack, enableMultiPC, logRequests)
		{
			Log = new LogMessage(Constants.LogOriginator, GetType());
			// A child stack pushed onto the main stack, so subscriptions can be disposed alone
			// with UnSubscribeNotifications and are still disposed with the stub.
			DisposeStackForSubscriptions = DisposeStack.Push(new DisposeStack());
			Subscriptions = new WCFSubscriptions<TCallbackChannel, Guid>();
		}

		protected void UnSubscribeNotifications()
		{
			DisposeStackForSubscriptions.DisposeAll();
		}

		#endregion
		#region abstractions

		protected abstract void SubscribeNotifications();

		#endregion
		#region overrides

		protected override void InternalInitialize()
		{
			// Subscribing to notifications before the base setup means they are wired before
			// StartService accepts clients.
			SubscribeNotifications();
			base.InternalInitialize();
		}

		protected override void InternalTerminate()
		{
			UnSubscribeNotifications();
			base.InternalTerminate();
		}

		string[] ISubscription.GetCallbacksOfInterest(Guid cookie)
		{
			// These calls use Dispatcher.Invoke directly, not the fault-wrapping Invoke, so the
			// subscription table is only touched on the dispatcher thread.
			return Dispatcher.Invoke(() => Subscriptions.GetCallbacksOfInterest(cookie));
		}

		void ISubscription.SetCallbacksOfInterest(Guid cookie, string[] notifications)
		{
			Dispatcher.Invoke(() => Subscriptions.SetCallbacksOfInterest(cookie, notifications));
		}

		Guid ISubscription.Subscribe(string[] callbacksOfInterest)
		{
			// Each Subscribe call gets a fresh cookie, so one client that subscribes twice holds
			// two entries.
			var cookie = Guid.NewGuid();
			// Client info is read on the incoming call's thread before the work is handed to the
			// dispatcher.
			var clientInfo = WCFService.GetClientInformation<TCallbackChannel>();

			Log.Information($"Subscribe for Id({clientInfo.Item2}), IPAddress({clientInfo.Item3}), ProcessName({clientInfo.Item4}).");

			SetThreadName(clientInfo);

			Dispatcher.Invoke(() => Subscriptions.AddSubscription(cookie, clientInfo, callbacksOfInterest));

			return cookie;
		}

		void ISubscription.UnSubscribe(Guid cookie)
		{
			var clientInfo = WCFService.GetClientInformation<TCallbackChannel>();

			Log.Information($"UnSubscribe for Id({clientInfo.Item2}), IPAddress({clientInfo.Item3}), ProcessName({clientInfo.Item4}).");

			Dispatcher.Invoke(() => Subscriptions.RemoveSubscription(cookie));
		}

		#endregion
		#region dependencies

		private ILogMessage Log { get; }

		protected IDisposeStack DisposeStackForSubscriptions { get; }

		protected WCFSubscriptions<TCallbackChannel, Guid> Subscriptions { get; }

		#endregion
	}
}
