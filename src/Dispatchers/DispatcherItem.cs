/*
 * Base for dispatcher work items: Invoke runs the subclass's work, stores any exception instead of
 * letting it escape, and sets an optional event that synchronous callers wait on.
 */
using System;
using System.Threading;
using RenlaVan.Interfaces.Dispatchers;

namespace RenlaVan.Utilities.Dispatchers
{
	public abstract class DispatcherItem
	{
		private ManualResetEventSlim InvokedEvent { get; }
		public DispatcherPriority Priority { get; }
		public bool IsPost { get; }
		public bool HasError { get; private set; }
		public Exception Exception { get; private set; }

		protected DispatcherItem(DispatcherPriority priority, bool isPost, ManualResetEventSlim invokedEvent)
		{
			Priority = priority;
			IsPost = isPost;
			InvokedEvent = invokedEvent;
		}

		protected abstract void InvokeConcrete();

		public bool WaitForInvoked(int timeOutInMs = Timeout.Infinite)
		{
			// Posted items have no event, so this returns false at once.
			return InvokedEvent?.Wait(timeOutInMs) ?? false;
		}

		public void Invoke()
		{
			try
			{
				InvokeConcrete();
			}
			catch (Exception exception)
			{
				HasError = true;
				Exception = exception;
			}
			finally
			{
				// In finally, so waiters are released on success and on failure.
				InvokedEvent?.Set();
			}
		}
	}
}
