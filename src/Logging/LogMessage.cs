/*
 * Formats log lines and hands them to a shared background dispatcher, which writes them to the
 * console and to an ILogFile. Initialize must run before any instance is constructed: it captures
 * the process name and id, creates the dispatcher and the log file, and gives the file its folder,
 * name and limits. Each instance carries an originator and a class name; each severity call builds
 * the line on the calling thread and then posts the write at low priority. Terminate waits on the
 * dispatcher so queued writes can run.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.Logging;
using RenlaVan.Interfaces.Notifications;
using RenlaVan.Utilities.Dispatchers;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Notifications;


namespace RenlaVan.Utilities.Logging
{
    public sealed class LogMessage : ILogMessage
    {
        private string Originator { get; }
        private string ClassName { get; }

        private const string LoggerDispatcherId = "LoggerDispatcher";

        /// <summary>
        /// Static state shared by all instances and set only by Initialize.
        /// </summary>
        private static string ProcessName { get; set; }
        private static int ProcessId { get; set; }
        private static bool LogToConsole { get; set; }
        private static IDispatcher Dispatcher { get; set; }
        private static ILogFile LogFile { get; set; }

        /// <summary>
        /// TLog chooses the file implementation; it needs a parameterless constructor because it is
        /// created with new TLog().
        /// </summary>
        public static void Initialize<TLog>(IDisposeStack disposeStack, LoggingConfiguration configuration, bool logToConsole) where TLog : ILogFile, new()
        {
            LogToConsole = logToConsole;
            using (System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess())
            {
                ProcessName = currentProcess.ProcessName;
                ProcessId = currentProcess.Id;
            }
            Dispatcher = new Dispatcher(disposeStack, LoggerDispatcherId, "Dispatcher for Logging");
            // Expands %VAR% references, so the default folder resolves under the machine's
            // ProgramData directory.
            string folder = Environment.ExpandEnvironmentVariables(configuration.LogFolder);

            LogFile = new TLog();
            // The process name doubles as the log file name prefix.
            LogFile.SetFileDetails(folder, ProcessName ?? "", configuration.MaximumLogFileSizeInBytes, configuration.MaximumNumberOfLogFiles);
        }

        public static void InitializeForUnitTest(IDisposeStack disposeStack)
        {
            // Default configuration with console output on and DummyLogFile, so nothing is written
            // to disk.
            Initialize<DummyLogFile>(disposeStack, new LoggingConfiguration(), true);
        }

        public static void Terminate()
        {
            Dispatcher.WaitForIdle();
        }

        public ILogMessage LogMessageItf => this;

        public LogMessage(string originator, MemberInfo classType)
        {
            // ProcessName is set only by Initialize, so an empty value means Initialize has not
            // run yet.
            if (string.IsNullOrEmpty(ProcessName))
            {
                throw new InvalidOperationException("You need to call LogMessage.Initialize() first");
            }
            Originator = originator;
            // Only the member's short Name is kept, without its namespace.
            ClassName = classType.Name;
        }

        private void Log(string severity, string message)
        {
            // The line is built before posting, so its timestamp and thread id describe the caller
            // and not the dispatcher thread.
            var logLine = GetLogLine(Originator, ClassName, severity, ProcessId, Thread.CurrentThread.ManagedThreadId, message);
            Dispatcher.Post(() =>
            {
                if (LogToConsole)
                {
                    System.Console.WriteLine(logLine);
                }
                LogFile.Log(logLine);
            }, DispatcherPriority.Low);
        }

        private static string GetLogLine(string originator, string className, string severity, int processId, int threadId, string message)
        {
            // Comma-separated fields: date, time to ten-millionths of a second, originator, class,
            // severity, process id, thread id, message.
            return string.Format("{0:yyyy-MM-dd, HH:mm:ss.fffffff}, {1}, {2}, {3}, {4}, {5}, {6}", DateTimeZone.HighResolutionDateTime.Now, originator, className, severity, processId, threadId, message);
        }

        void ILogMessage.Information(string message) => Log("Info", message);
        void ILogMessage.Warning(string message) => Log("Warning", message);
        void ILogMessage.Error(string message) => Log("Error", message);
        void ILogMessage.Fatal(string message) => Log("Fatal", message);
    }
}
