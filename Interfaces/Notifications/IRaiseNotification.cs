/*
 * Raising side of a notification, which pairs with the subscribing side in INotification.
 */
using System;

namespace RenlaVan.Interfaces.Notifications
{
	public interface IRaiseNotification<TArgument>
	{
		bool HasSubscribers { get; }
		void Raise(TArgument argument, Func<bool> stopRaise);
	}
}
