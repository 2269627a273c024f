/*
 * Returns the current process's name and disposes the Process object it obtained.
 */
using System.Diagnostics;
using RenlaVan.Interfaces.Logging;


namespace RenlaVan.Utilities.Process
{
    public static class ProcessUtils
    {
        public static string GetProcessName()
        {
            using (var currentProcess = System.Diagnostics.Process.GetCurrentProcess())
            {
                return currentProcess.ProcessName;
            }
        }
    }
}
