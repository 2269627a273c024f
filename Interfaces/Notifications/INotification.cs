/*
 * Subscribing side of a notification: Subscribe returns a Guid, which UnSubscribe takes back.
 */
using System;

namespace RenlaVan.Interfaces.Notifications
{
	public interface INotification<TArgument>
	{
		Guid Subscribe(Action<TArgument> handler);
		void UnSubscribe(Guid subscriptionId);
	}
}
