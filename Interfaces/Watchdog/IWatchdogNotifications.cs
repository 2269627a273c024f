/*
 * Watchdog events: Failed carries a text, and Recovered carries no argument.
 */
using RenlaVan.Interfaces.Notifications;

namespace RenlaVan.Interfaces.Watchdog
{
	public interface IWatchdogNotifications
	{
		INotification<string> Failed { get; }
		INotification<NoArgument> Recovered { get; }
	}
}
