/*
 * Tests the timing helpers: DefaultTimer running its callback on a dispatcher at a fixed interval,
 * its rules on minimum interval and second start, the result of RetryUntil, and a Watchdog that
 * raises Failed and Recovered only when the health check's result changes. Counters written by
 * dispatcher callbacks are read through dispatcher.Invoke, so they are read on the thread that
 * writes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Tasks;
using RenlaVan.Interfaces.Watchdog;
using RenlaVan.Utilities.Dispatchers;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Notifications;
using RenlaVan.Utilities.Tasks;
using RenlaVan.Utilities.Watchdog;
using Xunit;

namespace RenlaVan.Utilities.Tests
{
	public class TasksTests
	{
		private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(20);

		[Fact]
		public void TimerTicksOnTheDispatcherAtTheIntervalUntilStopped()
		{
			using (var stack = new DisposeStack())
			{
				IDispatcher dispatcher = new Dispatcher(stack, "Id", "Timer").DispatcherItf;
				ITimer timer = new DefaultTimer(stack, dispatcher, "Timer").TimerItf;
				var ticks = 0;
				var onDispatcher = true;

				var stopwatch = Stopwatch.StartNew();
				timer.Start(() => { ticks++; onDispatcher &= dispatcher.AmIOnYourThread(); }, Interval);
				Thread.Sleep(500);
				// After about 500 ms at 20 ms, at most 500 / 20 + 1 = 26 ticks fit. The upper
				// bound shows ticks never come faster than the interval, and the lower bound of 3
				// shows the timer really ran.
				Assert.InRange(dispatcher.Invoke(() => ticks), 3, stopwatch.ElapsedMilliseconds / Interval.TotalMilliseconds + 1);
				Assert.Equal(Interval, timer.Interval);
				Assert.True(onDispatcher);

				timer.Stop();
				// The count is taken after Stop; an equal count 200 ms later shows no further
				// ticks.
				var stoppedAt = dispatcher.Invoke(() => ticks);
				Thread.Sleep(200);
				Assert.Equal(stoppedAt, dispatcher.Invoke(() => ticks));
				Assert.False(timer.IsStarted);
			}
		}

		[Fact]
		public void TimerRefusesShortIntervalsAndASecondStart()
		{
			using (var stack = new DisposeStack())
			{
				ITimer timer = new DefaultTimer(stack, new Dispatcher(stack, "Id", "Timer"), "Timer").TimerItf;

				// An interval one tick below the minimum throws and leaves the timer stopped,
				// while exactly the minimum is accepted.
				Assert.Throws<ArgumentOutOfRangeException>(() => timer.Start(() => { }, Constants.MinimumTimerInterval - TimeSpan.FromTicks(1)));
				Assert.False(timer.IsStarted);
				timer.Start(() => { }, Constants.MinimumTimerInterval);
				Assert.Throws<InvalidOperationException>(() => timer.Start(() => { }, Interval));
			}
		}

		[Fact]
		public void RetryUntilIsTrueOnceTheConditionHoldsAndFalseAfterTheTimeout()
		{
			var calls = 0;
			// The condition is called until it holds: the third call sets calls to 3 and returns
			// true, and no further calls follow.
			Assert.True(this.RetryUntil(x => ++calls == 3, TimeSpan.FromSeconds(10)));
			Assert.Equal(3, calls);

			var stopwatch = Stopwatch.StartNew();
			// A condition that never holds gives false, and only once at least the timeout has
			// passed.
			Assert.False(this.RetryUntil(x => false, TimeSpan.FromMilliseconds(100)));
			Assert.True(stopwatch.ElapsedMilliseconds >= 100);
		}

		[Fact]
		public void WatchdogRaisesFailedAndRecoveredOnceOnEachChange()
		{
			using (var stack = new DisposeStack())
			{
				IDispatcher dispatcher = new Dispatcher(stack, "Id", "Notifications").DispatcherItf;
				var state = "healthy";
				// The check returns a health flag and a reason. In the "throwing" state it throws,
				// which the final assertion shows is reported as a failure with an empty reason.
				IWatchdog watchdog = new Watchdog.Watchdog(stack, "Id", "Name", x => state == "throwing" ? throw new InvalidOperationException() : (state == "healthy", "down"), Interval, dispatcher).WatchdogItf;
				var failed = new List<string>();
				var recovered = 0;
				watchdog.Notifications.Failed.Associate(stack, failed.Add);
				watchdog.Notifications.Recovered.Associate(stack, () => recovered++);
				watchdog.Start(false);

				state = "failing";
				Assert.True(this.RetryUntil(x => dispatcher.Invoke(() => failed.Count) == 1, TimeSpan.FromSeconds(10)));
				// The pause spans several 20 ms checks that still fail, so failed staying at one
				// entry shows that repeated failures are not raised again.
				Thread.Sleep(200);
				state = "healthy";
				Assert.True(this.RetryUntil(x => dispatcher.Invoke(() => recovered) == 1, TimeSpan.FromSeconds(10)));
				state = "throwing";
				Assert.True(this.RetryUntil(x => dispatcher.Invoke(() => failed.Count) == 2, TimeSpan.FromSeconds(10)));
				Thread.Sleep(200);
				watchdog.Stop();

				// The first failure carries the check's reason "down", and the one caused by the
				// exception carries an empty string.
				Assert.Equal(new[] { "down", string.Empty }, dispatcher.Invoke(() => failed.ToArray()));
				Assert.Equal(1, recovered);
			}
		}
	}
}
