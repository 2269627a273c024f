/*
 * Sends SIGINT to this process through the kill command. It checks that the handler set with
 * SetConsoleCtrlHandlerEx receives the signal as ControlC, and that after
 * ReleaseConsoleCtrlHandlerEx a new handler takes over.
 */
using System.Threading;
using RenlaVan.Utilities.Console;
using Xunit;

namespace RenlaVan.Utilities.Tests
{
	public class ConsoleTests
	{
		[Fact]
		public void SigIntReachesTheHandlerAsControlCAndAReleasedHandlerIsReplaced()
		{
			var first = new SemaphoreSlim(0);
			var second = new SemaphoreSlim(0);
			// ControlClose is the starting value, so the assertion shows the handler really
			// changed it.
			var received = ConsoleUtils.CtrlType.ControlClose;
			try
			{
				ConsoleUtils.SetConsoleCtrlHandlerEx(x => { received = x; first.Release(); return true; });
				SendSigInt();
				Assert.True(first.Wait(5000));
				Assert.Equal(ConsoleUtils.CtrlType.ControlC, received);

				ConsoleUtils.ReleaseConsoleCtrlHandlerEx();
				ConsoleUtils.SetConsoleCtrlHandlerEx(x => { second.Release(); return true; });
				SendSigInt();
				Assert.True(second.Wait(5000));
				// A count of zero shows that the second signal did not reach the released handler.
				Assert.Equal(0, first.CurrentCount);
			}
			finally
			{
				// Releasing in finally means a failed assertion does not leave the handler
				// installed.
				ConsoleUtils.ReleaseConsoleCtrlHandlerEx();
			}
		}

		private static void SendSigInt()
		{
			using (var kill = System.Diagnostics.Process.Start("kill", "-INT " + System.Diagnostics.Process.GetCurrentProcess().Id))
			{
				kill.WaitForExit();
			}
		}
	}
}
