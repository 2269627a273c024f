/*
 * Shared string and timing constants for logging, client identification in WCF calls, subscription
 * defaults and timers. LogHeader names the eight comma-separated columns of a log line.
 * AllCallbacks is the default callbacks-of-interest list that proxies subscribe with.
 */
using System;

namespace RenlaVan.Utilities
{
	public static class Constants
	{
		public static string LogHeader { get; } = "Date, Time, Originator, ClassName, Severity, ProcessId, ThreadId, Message";
		public static string LogOriginator { get; } = "RenlaVanService";
		public static string Localhost { get; } = "localhost";
		public static string WCFClientId { get; } = "ClientId";
		public static string WCFClientIPAddress { get; } = "ClientIPAddress";
		public static string WCFClientProcessName { get; } = "ClientProcessName";
		public static string Anonymous { get; } = "Anonymous";
		public static string UnknownIPAddress { get; } = "<unknown IP address>";
		public static string UnknownProcess { get; } = "<unknown process>";
		public static string[] AllCallbacks { get; } = new[] { "AllCallbacks", };
		/// <summary>
		/// Reads the private const declared below, which is legal because consts are compile-time
		/// values; the result is 20 ms.
		/// </summary>
		public static TimeSpan MinimumTimerInterval { get; } = TimeSpan.FromMilliseconds(MinimumTimerIntervalInMilliseconds);
		public static string WCFClientRequestsDispatcher { get; } = "WCFClientRequestsDispatcher";

		#region internals

		private const int MinimumTimerIntervalInMilliseconds = 20;

		#endregion
	}
}
