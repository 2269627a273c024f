/*
 * Holds the settable log folder, per-file size limit and file count, with defaults kept by any
 * caller that leaves them unset, including InitializeForUnitTest.
 */
namespace RenlaVan.Utilities.Logging
{
    public sealed class LoggingConfiguration
    {
        private const string DefaultLogFolder = @"%ProgramData%\Northwind Instruments\RenlaVanService";
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes.
        /// </summary>
        private const long DefaultMaximumLogFileSizeInBytes = 10 * 1024 * 1024; // 10M bytes
        private const ushort DefaultMaximumNumberOfLogFiles = 2;

        public string LogFolder { get; set; } = DefaultLogFolder;
        public long MaximumLogFileSizeInBytes { get; set; } = DefaultMaximumLogFileSizeInBytes;
        public ushort MaximumNumberOfLogFiles { get; set; } = DefaultMaximumNumberOfLogFiles;
    }
}
