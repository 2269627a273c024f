/*
 * Runs queued work items on one dedicated background thread, in priority order. Invoke blocks
 * until its item has run and then reports any error, while Post only queues; the worker loop
 * dequeues under a shared lock and waits on the monitor for up to 100 ms when idle. The
 * constructor starts the thread through a DisposableAction on the dispose stack, so disposal sets
 * the stop flag and joins the thread. Suspend and Resume pause dequeuing through a flag and an
 * event handshake between caller and worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.Notifications;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Notifications;
using RenlaVan.Utilities.Process;

namespace RenlaVan.Utilities.Dispatchers
{
	public sealed class Dispatcher : DisposableObjectBase, IDispatcher
	{
		private const int HundredMs = 100;
		/// <summary>
		/// Static, so one notification serves every dispatcher; subscribers set Handled on the
		/// exception to keep it from being rethrown.
		/// </summary>
		private static readonly Notification<(IDispatcher, DispatcherException)> Exception = "Exception";

		public static INotification<(IDispatcher, DispatcherException)> UnhandledException
		{
			get { return Exception;  }
		}

		private string Id { get; }
		private string Name { get; }
		private Thread DispatcherThread { get; }
		private ManualResetEventSlim ThreadStarted { get; }
		private ManualResetEventSlim Suspended { get; }
		private bool SuspendProcessing { get; set; }
		private bool StopProcessing { get; set; }
		private object Synchronization { get; } = new object();
		/// <summary>
		/// One FIFO queue per priority, each created in the constructor; reads and writes happen
		/// under Synchronization.
		/// </summary>
		private Dictionary<DispatcherPriority, Queue<DispatcherItem>> DispatcherItemsPerPriority { get; } = new Dictionary<DispatcherPriority, Queue<DispatcherItem>>();

		public IDispatcher DispatcherItf
		{
			get
			{
				return this;
			}
		}

		public Dispatcher(IDisposeStack disposeStack, string id, string name) : base (disposeStack)
		{
			Id = id;
			Name = name;
			DispatcherItemsPerPriority.Add(DispatcherPriority.AboveNormal, new Queue<DispatcherItem>());
			DispatcherItemsPerPriority.Add(DispatcherPriority.Normal, new Queue<DispatcherItem>());
			DispatcherItemsPerPriority.Add(DispatcherPriority.BelowNormal, new Queue<DispatcherItem>());
			DispatcherItemsPerPriority.Add(DispatcherPriority.Low, new Queue<DispatcherItem>());
			DispatcherItemsPerPriority.Add(DispatcherPriority.Idle, new Queue<DispatcherItem>());
			ThreadStarted = DisposeStack.Push(new ManualResetEventSlim());
			Suspended = DisposeStack.Push(new ManualResetEventSlim());
			// Background, so the thread does not keep the process alive. It is pushed after both
			// events, and reverse disposal therefore stops and joins the thread before those
			// events are disposed.
			DispatcherThread = new Thread(ProcessQueue) { IsBackground = true, Name = name };
			DisposeStack.Push(new DisposableAction(Start, Stop));
		}

		private void Start()
		{
			DispatcherThread.Start();
			ThreadStarted.Wait();
		}

		private void Stop()
		{
			// The loop checks this flag between items, and an idle wait lasts at most 100 ms, so
			// Join returns after the current item plus at most one wait.
			StopProcessing = true;
			DispatcherThread.Join();
		}

		private bool AreThereNoDispatcherItems()
		{
			return DispatcherItemsPerPriority.Values.Sum(x => x.Count) == 0;
		}

		private bool IsThereOnlyOneDispatcherItem()
		{
			return DispatcherItemsPerPriority.Values.Sum(x => x.Count) == 1;
		}

		private void Enqueue(DispatcherItem dispatcherItem)
		{
			lock (Synchronization)
			{
				// A synchronous call made on the dispatcher thread runs inline; queuing it would
				// block the thread on an item that only it can run.
				if (Thread.CurrentThread.ManagedThreadId == DispatcherThread.ManagedThreadId && !dispatcherItem.IsPost)
				{
					Execute(dispatcherItem);
				}
				else
				{
					DispatcherItemsPerPriority[dispatcherItem.Priority].Enqueue(dispatcherItem);

					// Pulses only on the move from empty to one item, since the worker waits only
					// when every queue is empty; with more items it is already busy.
					if(IsThereOnlyOneDispatcherItem())
					{
						Monitor.Pulse(Synchronization);
					}
				}
			}
		}

		private DispatcherItem DeQueue()
		{
			DispatcherItem dispatcherItem = null;

			lock(Synchronization)
			{
				if(SuspendProcessing && !Suspended.IsSet)
				{
					Suspended.Set();
				}

				if(AreThereNoDispatcherItems())
				{
					// The 100 ms timeout lets the loop recheck the stop and suspend flags even
					// when no work arrives.
					Monitor.Wait(Synchronization, HundredMs);
				}

				if (!AreThereNoDispatcherItems())
				{
					dispatcherItem = DeQueuePriorityBased();
				}
			}

			return dispatcherItem;
		}

		private void Suspend()
		{
			lock(Synchronization)
			{
				SuspendProcessing = true;
			}

			Suspended.Wait();
		}

		private void Resume()
		{
			lock(Synchronization)
			{
				SuspendProcessing = false;
				Suspended.Reset();
			}
		}

		private DispatcherItem DeQueuePriorityBased()
		{
			if(Suspended.IsSet)
			{
				return null;
			}

			// A suspend requested during the wait is acknowledged here, which releases the caller
			// blocked in Suspend.
			if(SuspendProcessing)
			{
				Suspended.Set();
				return null;
			}

			// Walks the queues in ascending key order and dequeues from the first nonempty one;
			// FirstOrDefault stops the lazy query there, so exactly one item is removed.
			return (from kvp
				in this.DispatcherItemsPerPriority.OrderBy(x => x.Key)
				where kvp.Value.Count > 0
				select kvp.Value.Dequeue()).FirstOrDefault();
		}

		private void Execute (DispatcherItem dispatcherItem)
		{
			dispatcherItem.Invoke();

			// Only posted items are reported here; for Invoke, the blocked caller handles the
			// error after its wait returns.
			if (dispatcherItem.HasError && dispatcherItem.IsPost)
			{
				HandleError(dispatcherItem);
			}
		}

		private void ProcessQueue()
		{
			ThreadStarted.Set();

			while (!StopProcessing)
			{
				DispatcherItem dispatcherItem = DeQueue();

				if (dispatcherItem != null)
				{
					Execute (dispatcherItem);
				}
			}
		}

		private int GetNumberOfQueuedDispatcherItems(DispatcherPriority priority)
		{
			lock (Synchronization)
			{
				return DispatcherItemsPerPriority[priority].Count;
			}
		}

		private void HandleError(DispatcherItem dispatcherItem)
		{
			DispatcherException dispatcherException = new DispatcherException()
			{
				DuringPost = dispatcherItem.IsPost,
				Exception = dispatcherItem.Exception
			};

			Exception.RaiseNotificationItf.Raise((this, dispatcherException), () => dispatcherException.Handled);

			if(!dispatcherException.Handled)
			{
				// Rethrown on the caller's thread for Invoke and on the dispatcher thread for
				// Post.
				throw dispatcherItem.Exception;
			}
		}

		private TResult Invoke<TResult>(Func<TResult> function, DispatcherPriority priority)
		{
			if(IsDisposed)
			{
				return default(TResult);
			}

			using (ManualResetEventSlim manualResetEvent = new ManualResetEventSlim())
			{
				FunctionDispatcherItem<TResult> functionDispatcherItem = new FunctionDispatcherItem<TResult>(function, priority, false, manualResetEvent);
				Enqueue(functionDispatcherItem);
				// The worker sets the event in DispatcherItem.Invoke's finally, and it is already
				// set when the item ran inline; the using disposes it only after this wait.
				functionDispatcherItem.WaitForInvoked();

				if (functionDispatcherItem.HasError)
				{
					HandleError(functionDispatcherItem);
				}

				return functionDispatcherItem.Result;
			}
		}

		private void Invoke(Action action, DispatcherPriority priority)
		{
			if(IsDisposed)
			{
				return;
			}

			using (ManualResetEventSlim manualResetEvent = new ManualResetEventSlim())
			{
				var dispatcherItem = new ActionDispatcherItem(action, priority, false, manualResetEvent);
				Enqueue(dispatcherItem);
				dispatcherItem.WaitForInvoked();

				if (dispatcherItem.HasError)
				{
					HandleError(dispatcherItem);
				}
			}
		}

		private void Post(Action action, DispatcherPriority priority)
		{
			if(IsDisposed)
			{
				return;
			}

			// Without an event Post returns at once; posted items are always queued, even from the
			// dispatcher thread.
			var dispatcherItem = new ActionDispatcherItem(action, priority, true, null);
			Enqueue(dispatcherItem);
		}

		string IDispatcher.Id
		{
			get
			{
				return Id;
			}
		}

		string IDispatcher.Name
		{
			get 
			{
				return this.Name; 
			}
		}
		int IDispatcher.ThreadId
		{
			get
			{
				return this.DispatcherThread.ManagedThreadId;
			}
		}

		bool IDispatcher.IsRunning
		{
			get
			{
				return !IsDisposed && !StopProcessing && !SuspendProcessing;
			}
		}

		int IDispatcher.GetNumberOfQueuedDispatcherItems(DispatcherPriority priority)
		{
			return GetNumberOfQueuedDispatcherItems(priority);
		}

		TResult IDispatcher.Invoke<TResult>(Func<TResult> function, DispatcherPriority priority)
		{
			return Invoke (function, priority);
		}

		void IDispatcher.Invoke(Action action, DispatcherPriority priority)
		{
			Invoke (action, priority);
		}

		void IDispatcher.Post(Action action, DispatcherPriority priority)
		{
			Post (action, priority);
		}

		void IDispatcher.WaitForIdle()
		{
			// Blocks until an empty Idle item has run, so items ahead of it in dequeue order have
			// run too; on the dispatcher thread it runs inline and returns immediately.
			Invoke (() => { }, DispatcherPriority.Idle);
		}

		bool IDispatcher.AmIOnYourThread()
		{
			return ThreadUtils.AmIOnYourThread(DispatcherThread);
		}

		void IDispatcher.ThrowWhenIAmNotOnYourThread()
		{
			ThreadUtils.ThrowWhenIAmNotOnYourThread(DispatcherThread);
		}

		void IDispatcher.ThrowWhenIAmOnYourThread()
		{
			ThreadUtils.ThrowWhenIAmOnYourThread(DispatcherThread);
		}

		void IDispatcher.Suspend()
		{
			Suspend();
		}

		void IDispatcher.Resume()
		{
			Resume();
		}
	}
}
