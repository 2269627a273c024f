/*
 * Implements ILogFile by keeping the file settings it is given while dropping every message, so
 * logging can run without writing to disk.
 */
using RenlaVan.Interfaces.Logging;


namespace RenlaVan.Utilities.Logging
{
    public sealed class DummyLogFile : ILogFile
    {
        public string FilePath { get; private set; }
        public string FileNameWithoutExtension { get; private set; }
        public string FullFileName { get; private set; }
        public long MaximumFileSize { get; private set; }
        public ushort MaximumNumberOfFiles { get; private set; }

        public void SetFileDetails(string filePath, string fileNameWithoutExtension, long maximumFileSize, ushort maximumNumberOfFiles)
        {
            FilePath = filePath;
            FileNameWithoutExtension = fileNameWithoutExtension;
            MaximumFileSize = maximumFileSize;
            MaximumNumberOfFiles = maximumNumberOfFiles;
            // No timestamp suffix is added here: folder "logs" and name "svc" give logs/svc.txt,
            // joined with the platform separator.
            FullFileName = System.IO.Path.Combine(filePath, fileNameWithoutExtension + ".txt");
        }

        /// <summary>
        /// Does nothing; each message passed here is discarded.
        /// </summary>
        public void Log(string message)
        {
        }
    }
}
