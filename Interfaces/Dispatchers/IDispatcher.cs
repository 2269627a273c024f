/*
 * Contract for a dispatcher that runs work on its own thread by priority, with Normal as the
 * default. Invoke waits and returns the result, Post only queues, Suspend and Resume hold and
 * release the queue, and the thread checks compare the caller's thread with the dispatcher's
 * thread.
 */
using System;

namespace RenlaVan.Interfaces.Dispatchers
{
	public interface IDispatcher
	{
		string Id { get; }
		string Name { get; }
		int ThreadId { get; }
		bool IsRunning { get; }

		int GetNumberOfQueuedDispatcherItems(DispatcherPriority priority);
		TResult Invoke<TResult>(Func<TResult> function, DispatcherPriority priority = DispatcherPriority.Normal);
		void Invoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal);
		void Post(Action action, DispatcherPriority priority = DispatcherPriority.Normal);
		void WaitForIdle();
		bool AmIOnYourThread();
		void ThrowWhenIAmNotOnYourThread();
		void ThrowWhenIAmOnYourThread();
		void Suspend();
		void Resume();
	}
}
