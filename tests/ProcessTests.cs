/*
 * Covers the process helpers. Command-line arguments are parsed into typed values looked up
 * without regard to case. SingleInstance registration and attachment are tested across two
 * threads, and the thread-affinity checks are tested. The single-instance tests build a fresh id
 * from a GUID each run, so they never meet an owner from another run.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Process;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Process;
using Xunit;

namespace RenlaVan.Utilities.Tests
{
	public class ProcessTests
	{
		[Fact]
		public void ArgumentsAreReadCaseInsensitivelyAsTheirType()
		{
			var culture = CultureInfo.CurrentCulture;
			// German culture writes decimals with a comma, so reading "-ratio=1.5" as 1.5 shows
			// the value is parsed the same under any current culture.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				// The value is everything after the first '=', so "-a=b=c" gives "b=c". The entry
				// "ignored" has no leading dash and cannot be looked up.
				ICommandLineArguments arguments = new CommandLineArguments(new[] { "-Name=Value", "-count=42", "-ratio=1.5", "-priority=Idle", "-a=b=c", "-bad=x", "ignored", "-alsoignored" }).CommandLineArgumentsItf;

				Assert.Equal("Value", arguments.GetArgumentValue("NAME", "default"));
				Assert.Equal(42, arguments.GetArgumentValue("Count", 0));
				Assert.Equal(1.5, arguments.GetArgumentValue("ratio", 0.0));
				Assert.Equal(DispatcherPriority.Idle, arguments.GetArgumentValue("priority", DispatcherPriority.Normal));
				Assert.Equal("b=c", arguments.GetArgumentValue("a", string.Empty));
				// "x" converts to neither int nor the enum, so both lookups return the default
				// they were given.
				Assert.Equal(7, arguments.GetArgumentValue("bad", 7));
				Assert.Equal(DispatcherPriority.Low, arguments.GetArgumentValue("bad", DispatcherPriority.Low));
				Assert.Equal("default", arguments.GetArgumentValue("ignored", "default"));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}

			// Names that differ only in case count as duplicates and throw, while a null array
			// throws ArgumentNullException.
			Assert.Throws<ArgumentException>(() => new CommandLineArguments(new[] { "-a=1", "-A=2" }));
			Assert.Throws<ArgumentNullException>(() => new CommandLineArguments(null));
		}

		[Fact]
		public void ASecondOwnerIsRefusedAndAClientSeesStartedAndRequestsStop()
		{
			var id = "RenlaVanTests" + Guid.NewGuid().ToString("N");
			using (var stack = new DisposeStack())
			using (var clientDone = new ManualResetEventSlim())
			{
				// The first Register of an id returns true and an owner instance; a second
				// Register of the same id returns (false, null).
				var (registered, owner) = SingleInstance.Register(stack, id);
				Assert.True(registered);
				Assert.Equal((false, null), SingleInstance.Register(stack, id));
				Assert.False(owner.IsStopRequested());

				var clientStarted = false;
				var stopRequested = false;
				var client = new Thread(() =>
				{
					var (attached, instance) = SingleInstance.Attach(stack, id, TimeSpan.FromSeconds(5));
					// The client expects to attach before the owner calls SetStarted, so IsStarted
					// is false, and then it waits up to 10 s for the start.
					clientStarted = attached && !instance.IsStarted() && instance.WaitUntilStarted(TimeSpan.FromSeconds(10));
					stopRequested = instance.RequestToStop();
					// The client thread stays alive until the main thread has checked the results
					// and set clientDone.
					clientDone.Wait();
				});
				client.Start();
				// The pause gives the client time to attach and see the not-started state before
				// SetStarted.
				Thread.Sleep(200);
				Assert.True(owner.SetStarted());

				// This returns true once the client's RequestToStop arrives.
				Assert.True(owner.WaitUntilStopRequested(TimeSpan.FromSeconds(10)));
				Assert.True(clientStarted);
				Assert.True(stopRequested);
				clientDone.Set();
				client.Join();
			}
		}

		[Fact]
		public void AttachToAnUnknownIdFailsAfterItsTimeout()
		{
			using (var stack = new DisposeStack())
			{
				var stopwatch = Stopwatch.StartNew();
				// Attaching to an id nobody registered returns (false, null), and only after the
				// whole 100 ms timeout has passed.
				Assert.Equal((false, null), SingleInstance.Attach(stack, "RenlaVanTests" + Guid.NewGuid().ToString("N"), TimeSpan.FromMilliseconds(100)));
				Assert.True(stopwatch.ElapsedMilliseconds >= 100);
			}
		}

		[Fact]
		public void ThreadChecksThrowOnTheWrongThread()
		{
			// The thread is never started; the checks only compare its identity with the current
			// thread's.
			var other = new Thread(() => { }) { Name = "Other" };

			Assert.True(Thread.CurrentThread.AmIOnYourThread());
			Assert.False(other.AmIOnYourThread());
			Thread.CurrentThread.ThrowWhenIAmNotOnYourThread();
			other.ThrowWhenIAmOnYourThread();
			// The message names the expected thread by its ManagedThreadId and Name.
			Assert.Contains("but you should be on thread (" + other.ManagedThreadId + ", Other)", Assert.Throws<InvalidOperationException>(() => other.ThrowWhenIAmNotOnYourThread()).Message);
			Assert.StartsWith("You should NOT be on thread", Assert.Throws<InvalidOperationException>(() => Thread.CurrentThread.ThrowWhenIAmOnYourThread()).Message);
			Assert.False(string.IsNullOrEmpty(ProcessUtils.GetProcessName()));
		}
	}
}
