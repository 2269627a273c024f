/*
 * Contract for a named timer that repeats an action at an interval on a dispatcher, at a set
 * priority, and records the UTC time of its last tick.
 */
using System;
using RenlaVan.Interfaces.Dispatchers;

namespace RenlaVan.Interfaces.Tasks
{
	public interface ITimer
	{
		string Name { get; }
		IDispatcher Dispatcher { get; }
		DispatcherPriority Priority { get; }
		TimeSpan Interval { get; }
		bool IsStarted { get; }
		DateTime LastTickAtInUTC { get; }

		void Start(Action action, TimeSpan interval);
		void Stop();
	}
}
