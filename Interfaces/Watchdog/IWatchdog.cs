/*
 * A named watchdog that starts in a given failure state and reports through its notifications.
 */
namespace RenlaVan.Interfaces.Watchdog
{
	public interface IWatchdog
	{
		IWatchdogNotifications Notifications { get; }
		string Name { get; }

		void Start(bool initialFailureState);
		void Stop();
	}
}
