/*
 * Wraps a dispatcher in the logging decorator, or returns the same instance unchanged when enable
 * is false.
 */
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Utilities.Dispatchers;

namespace RenlaVan.Utilities.Extensions
{
	public static class DispatcherExtensions
	{
		public static IDispatcher WithLogging(this IDispatcher dispatcher, bool enable = true)
		{
			if (enable)
			{
				return new DispatcherWithLogging(dispatcher);
			}
			else
			{
				return dispatcher;
			}
		}
	}
}
