/*
 * Exercises Dispatcher through its IDispatcher interface. The tests check that Invoke returns
 * results computed on the dispatcher's thread, and that suspended work waits and then runs by
 * priority. They also check that Invoke exceptions reach the caller while Post exceptions reach
 * UnhandledException, that the thread checks hold on both sides, that nested Invoke runs inline,
 * and that disposal stops the dispatcher. A last test checks what the WithLogging wrapper writes
 * to the log. Each test disposes its dispatcher with its DisposeStack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Utilities.Dispatchers;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Extensions;
using RenlaVan.Utilities.Logging;
using RenlaVan.Utilities.Notifications;
using Xunit;

namespace RenlaVan.Utilities.Tests
{
	public class DispatcherTests
	{
		[Fact]
		public void InvokeRunsOnItsThreadAndReturnsTheResult()
		{
			using (var stack = new DisposeStack())
			{
				IDispatcher dispatcher = new Dispatcher(stack, "Id", "Name").DispatcherItf;

				// The returned thread id equals ThreadId only if the function ran on the
				// dispatcher's thread.
				Assert.Equal(dispatcher.ThreadId, dispatcher.Invoke(() => Thread.CurrentThread.ManagedThreadId));
			}
		}

		[Fact]
		public void SuspendedWorkWaitsAndThenRunsHigherPriorityFirst()
		{
			using (var stack = new DisposeStack())
			{
				IDispatcher dispatcher = new Dispatcher(stack, "Id", "Name").DispatcherItf;
				var order = new List<DispatcherPriority>();

				dispatcher.Suspend();
				Assert.False(dispatcher.IsRunning);
				// Items are posted from lowest to highest priority, so the final order can come
				// only from priority, not from arrival.
				foreach (var priority in new[] { DispatcherPriority.Idle, DispatcherPriority.Low, DispatcherPriority.BelowNormal, DispatcherPriority.Normal, DispatcherPriority.AboveNormal })
				{
					dispatcher.Post(() => order.Add(priority), priority);
				}
				// The sleep gives a wrongly running dispatcher time to run something; an empty
				// list then proves the suspension held.
				Thread.Sleep(300);
				Assert.Empty(order);
				// One item was posted per priority, so each queue holds exactly one.
				Assert.Equal(1, dispatcher.GetNumberOfQueuedDispatcherItems(DispatcherPriority.Low));

				dispatcher.Resume();
				// WaitForIdle returns once the queues are drained, so the list is complete when it
				// is read.
				dispatcher.WaitForIdle();

				Assert.True(dispatcher.IsRunning);
				// Items run in enum order, from AboveNormal (0) to Idle (4), matching the rule
				// that the lowest value is served first.
				Assert.Equal(new[] { DispatcherPriority.AboveNormal, DispatcherPriority.Normal, DispatcherPriority.BelowNormal, DispatcherPriority.Low, DispatcherPriority.Idle }, order.ToArray());
			}
		}

		[Fact]
		public void InvokeExceptionReachesTheCallerAndPostExceptionReachesUnhandledException()
		{
			var reported = new List<DispatcherException>();
			using (var stack = new DisposeStack())
			using (Dispatcher.UnhandledException.Associate(x => { x.Item2.Handled = x.Item2.DuringPost; reported.Add(x.Item2); }))
			{
				IDispatcher dispatcher = new Dispatcher(stack, "Id", "Name").DispatcherItf;

				Assert.Equal("invoke", Assert.Throws<InvalidOperationException>(() => dispatcher.Invoke(() => throw new InvalidOperationException("invoke"))).Message);
				Assert.Equal("function", Assert.Throws<InvalidOperationException>(() => dispatcher.Invoke<int>(() => throw new InvalidOperationException("function"))).Message);
				dispatcher.Post(() => throw new ArgumentException("post"));
				dispatcher.WaitForIdle();

				// Three reports arrive in call order: two from Invoke, then one from Post.
				Assert.Equal(new[] { false, false, true }, reported.Select(x => x.DuringPost));
				Assert.Equal("post", reported.Last().Exception.Message);
			}
		}

		[Fact]
		public void ThreadChecksAndNestedInvokeRunInline()
		{
			using (var stack = new DisposeStack())
			{
				var concrete = new Dispatcher(stack, "Id", "Name");
				IDispatcher dispatcher = concrete.DispatcherItf;

				Assert.False(dispatcher.AmIOnYourThread());
				// The test thread is not the dispatcher's thread, so this check passes.
				dispatcher.ThrowWhenIAmOnYourThread();
				Assert.Throws<InvalidOperationException>(() => dispatcher.ThrowWhenIAmNotOnYourThread());
				dispatcher.Invoke(() =>
				{
					dispatcher.ThrowWhenIAmNotOnYourThread();
					Assert.Throws<InvalidOperationException>(() => dispatcher.ThrowWhenIAmOnYourThread());
					// A nested Invoke from the dispatcher's own thread must run inline. Queuing it
					// and waiting would deadlock, because that thread is busy with the outer item.
					Assert.True(dispatcher.Invoke(() => dispatcher.AmIOnYourThread()));
				});

				// After disposal, Invoke returns default(int), which is 0, rather than the
				// function's 1, and the dispatcher reports that it is not running.
				concrete.Dispose();
				Assert.Equal(0, dispatcher.Invoke(() => 1));
				Assert.False(dispatcher.IsRunning);
			}
		}

		[Fact]
		public void WithLoggingLogsAndForwards()
		{
			TestLog.Initialize();
			using (var stack = new DisposeStack())
			{
				IDispatcher inner = new Dispatcher(stack, "Id", "Name").DispatcherItf;
				IDispatcher dispatcher = inner.WithLogging();
				var posted = new ManualResetEventSlim();

				// WithLogging(false) gives back the very same instance, unwrapped.
				Assert.Same(inner, inner.WithLogging(false));
				Assert.Equal(42, dispatcher.Invoke(TheAnswer));
				dispatcher.Post(posted.Set);
				Assert.True(posted.Wait(5000));
				LogMessage.Terminate();

				string log = string.Join("\n", Directory.GetFiles(TestLog.Folder).Select(File.ReadAllText));
				Assert.Contains("Dispatcher, Info", log);
				// The log records the invoked method's signature with its result, and for a posted
				// delegate only its signature, such as "Void Set()".
				Assert.Contains("TheAnswer() => 42", log);
				Assert.Contains("Void Set()", log);
			}
		}

		/// <summary>
		/// A named method gives the log entry a known text to search for.
		/// </summary>
		private static int TheAnswer()
		{
			return 42;
		}
	}
}
