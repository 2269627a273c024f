/*
 * Decorator around another IDispatcher that forwards every member and adds information log entries
 * for Invoke and Post; results, blocking and exceptions all come from the wrapped dispatcher.
 */
using System;
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Logging;
using RenlaVan.Utilities.Logging;

namespace RenlaVan.Utilities.Dispatchers
{
	public sealed class DispatcherWithLogging : IDispatcher
	{
		private static ILogMessage Log { get; } = new LogMessage(Constants.LogOriginator, typeof(RenlaVan.Utilities.Dispatchers.Dispatcher));

		private IDispatcher Dispatcher { get; }

		public DispatcherWithLogging(IDispatcher dispatcher)
		{
			this.Dispatcher = dispatcher;
		}

		string IDispatcher.Id
		{
			get
			{
				return Dispatcher.Id;
			}
		}

		string IDispatcher.Name
		{
			get
			{
				return Dispatcher.Name;
			}
		}

		int IDispatcher.ThreadId
		{
			get
			{
				return Dispatcher.ThreadId;
			}
		}

		bool IDispatcher.IsRunning
		{
			get
			{
				return Dispatcher.IsRunning;
			}
		}

		int IDispatcher.GetNumberOfQueuedDispatcherItems(DispatcherPriority priority)
		{
			return Dispatcher.GetNumberOfQueuedDispatcherItems(priority);
		}

		TResult IDispatcher.Invoke<TResult>(Func<TResult> function, DispatcherPriority priority)
		{
			// The result is logged only after the call returns, so nothing is logged if Invoke
			// throws; e.g. a function returning 42 logs its method followed by "=> 42".
			TResult result = Dispatcher.Invoke(function, priority);
			Log.Information($"{function.Method} => {result}");

			return result;
		}

		void IDispatcher.Invoke(Action action, DispatcherPriority priority)
		{
			// Logged before dispatching, so the entry exists even if the action then fails.
			Log.Information(action.Method.ToString());
			Dispatcher.Invoke(action, priority);
		}

		void IDispatcher.Post(Action action, DispatcherPriority priority)
		{
			// Logged on the posting thread when the item is queued, not when it later runs.
			Log.Information(action.Method.ToString());
			Dispatcher.Post(action, priority);
		}

		void IDispatcher.WaitForIdle()
		{
			// The inner dispatcher runs its own Invoke for the idle item, so this wait produces no
			// log entry.
			Dispatcher.WaitForIdle();
		}

		bool IDispatcher.AmIOnYourThread()
		{
			return Dispatcher.AmIOnYourThread();
		}

		void IDispatcher.Suspend()
		{
			Dispatcher.Suspend();
		}

		void IDispatcher.Resume()
		{
			Dispatcher.Resume();
		}

		void IDispatcher.ThrowWhenIAmNotOnYourThread()
		{
			Dispatcher.ThrowWhenIAmNotOnYourThread();
		}

		void IDispatcher.ThrowWhenIAmOnYourThread()
		{
			Dispatcher.ThrowWhenIAmOnYourThread();
		}
	}
}
