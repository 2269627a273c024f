/*
 * Checks that file logging rolls over to new files and keeps only two of them, that each file
 * starts with the header, and that the unit-test initialization writes nothing. LogMessage's state
 * is static, so each test ends logging with Terminate, and TestLog starts it again.
 */
using System.IO;
using System.Linq;
using RenlaVan.Interfaces.Logging;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Logging;
using RenlaVan.Utilities.Process;
using Xunit;

namespace RenlaVan.Utilities.Tests
{
	public class LoggingTests
	{
		[Fact]
		public void LinesWithTheHeaderRollOverAndOldFilesArePruned()
		{
			TestLog.Initialize();
			ILogMessage log = new LogMessage("Originator", typeof(LoggingTests)).LogMessageItf;
			for (var i = 0; i < 100; i++)
			{
				log.Warning("Line " + i);
			}
			LogMessage.Terminate();

			// Sorting by name must put the file that holds the last line second, because the final
			// assertion reads files[1].
			var files = Directory.GetFiles(TestLog.Folder, ProcessUtils.GetProcessName() + "_*.txt").OrderBy(x => x).ToArray();
			Assert.Equal(2, files.Length);
			Assert.All(files, x => Assert.Equal(Constants.LogHeader, File.ReadLines(x).First()));
			// A file may go past the 4096-byte limit by up to a 200-byte margin, but it may never
			// be empty.
			Assert.All(files, x => Assert.InRange(new FileInfo(x).Length, 1, TestLog.MaximumFileSize + 200));
			Assert.Matches(@"^\d{4}-\d\d-\d\d, [\d:.]+, Originator, LoggingTests, Warning, \d+, \d+, Line 99$", File.ReadLines(files[1]).Last());
		}

		[Fact]
		public void InitializeForUnitTestWritesNothing()
		{
			TestLog.Initialize();
			LogMessage.Terminate();
			// The byte counts of every file in the folder are summed, so a write to any of them,
			// including a new file, changes the total.
			var before = Directory.GetFiles(TestLog.Folder).Sum(x => new FileInfo(x).Length);
			long after;
			try
			{
				LogMessage.InitializeForUnitTest(new DisposeStack());
				new LogMessage("Originator", typeof(LoggingTests)).LogMessageItf.Error("Not written");
				LogMessage.Terminate();
				after = Directory.GetFiles(TestLog.Folder).Sum(x => new FileInfo(x).Length);
			}
			finally
			{
				// The finally block starts file logging again, so later tests that share the
				// static logger still write to the folder.
				TestLog.Start();
			}

			Assert.Equal(before, after);
		}

	}
}
