/*
 * Starts file logging once for the whole test assembly, into a fresh temporary folder with a
 * 4096-byte file limit and at most two files. Tests run one at a time because they all share
 * LogMessage's static state.
 */
using System;
using System.IO;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Logging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenlaVan.Utilities.Tests
{
	/// <summary>
	/// LogMessage's state is static: the whole test assembly logs into one temporary folder.
	/// </summary>
	internal static class TestLog
	{
		public const long MaximumFileSize = 4096;
		public static string Folder { get; } = Path.Combine(Path.GetTempPath(), "RenlaVanTests" + Guid.NewGuid().ToString("N"));
		private static DisposeStack DisposeStack { get; } = new DisposeStack();
		/// <summary>
		/// Initialize calls Start only the first time. Tests that end logging with Terminate call
		/// Start directly to turn it back on.
		/// </summary>
		private static bool Initialized { get; set; }

		public static void Initialize()
		{
			if (!Initialized)
			{
				Start();
			}
		}

		public static void Start()
		{
			LogMessage.Initialize<LogFile>(DisposeStack, new LoggingConfiguration { LogFolder = Folder, MaximumLogFileSizeInBytes = MaximumFileSize, MaximumNumberOfLogFiles = 2 }, false);
			Initialized = true;
		}
	}
}
