/*
 * Base for client-side callback sinks. It forwards incoming notifications to a dispatcher, so
 * subscribers are called on that dispatcher rather than on the WCF callback thread, and it skips
 * the dispatch entirely when nobody subscribes.
 */
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.Notifications;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Notifications;

namespace RenlaVan.Utilities.WCF
{
	public class CallbacksSinkBase : DisposableObjectBase
	{
		protected CallbacksSinkBase(IDisposeStack disposeStack, IDispatcher dispatcherForNotifications)
			: base(disposeStack)
		{
			DispatcherForNotifications = dispatcherForNotifications;
		}

		protected void Raise(IRaiseNotification<NoArgument> notification)
		{
			// Returning early avoids queuing dispatcher work for a notification that no one
			// listens to.
			if (!notification.HasSubscribers)
			{
				return;
			}
			DispatcherForNotifications.Raise(notification);
		}

		protected void Raise<TArgument>(IRaiseNotification<TArgument> notification, TArgument argument)
		{
			if (!notification.HasSubscribers)
			{
				return;
			}
			DispatcherForNotifications.Raise(notification, argument);
		}

		#region dependencies

		// ReSharper disable once SuggestBaseTypeForParameter
		private IDispatcher DispatcherForNotifications { get; }

		#endregion
	}
}
