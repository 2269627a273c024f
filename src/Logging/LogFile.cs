/*
 * Writes log lines to a rolling set of timestamped text files in one folder. SetFileDetails,
 * called through ILogFile, must run first: it stores the settings, creates the folder, reuses the
 * newest existing file if it is still under the size limit or else picks a new name, and prunes
 * old files. Each Log call, under a lock, rolls over to a new file once the current one exceeds
 * the size limit, writes the header line once per new file, then appends the message. FullFileName
 * and IncludeHeader are the state these steps share.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using RenlaVan.Interfaces.Logging;
using RenlaVan.Utilities.FileAndDisk;


namespace RenlaVan.Utilities.Logging
{
    public sealed class LogFile : ILogFile
    {
        /// <summary>
        /// Fields run from year down to ten-millionths of a second at fixed widths, so name order
        /// matches time order among files with the same prefix.
        /// </summary>
        public static string OutputTimeStampFormat { get; } = "yyyyMMdd_HHmmssfffffff";

        /// <summary>
        /// Set whenever a fresh file name is chosen, so the next Log writes the header before its
        /// message.
        /// </summary>
        private bool IncludeHeader { get; set; }
        /// <summary>
        /// Lock object that serializes Log calls, so rollover checks and appends don't interleave.
        /// </summary>
        private object Synchronization { get; } = new object();

        public string FilePath { get; private set; }
        public string FileNameWithoutExtension { get; private set; }
        public string FullFileName { get; private set; }
        public long MaximumFileSize { get; private set; }
        public ushort MaximumNumberOfFiles { get; private set; }

        public ILogFile LogFileItf => this;

        /// <summary>
        /// Takes the name-wise last file matching &lt;name&gt;_*.txt and adopts it as FullFileName
        /// only when it is still under MaximumFileSize; returns false when there is no such file or
        /// it is full.
        /// </summary>
        private bool LastTraceFileCanBeReused()
        {
            string file = Directory.GetFiles(Path.GetFullPath(FilePath), FileNameWithoutExtension + "_*.txt").OrderByDescending(x => x).FirstOrDefault();

            if (string.IsNullOrEmpty(file))
            {
                return false;
            }

            // A file exactly at the limit counts as full here, while MoveToNextFileWhenTooBig
            // rolls over only once the size exceeds the limit.
            if (new FileInfo(file).Length >= MaximumFileSize)
            {
                return false;
            }

            FullFileName = file;
            return true;
        }

        private void SetNewFullFileName()
        {
            var now = DateTimeZone.HighResolutionDateTime.Now;
            FullFileName = Path.GetFullPath(Path.Combine(FilePath, FileNameWithoutExtension + "_" + now.ToString(OutputTimeStampFormat, CultureInfo.InvariantCulture) + ".txt"));
            // Any file already at this name is removed, so the new file starts empty and gets the
            // header.
            File.Delete(FullFileName); // Delete file if it exists.
            IncludeHeader = true;
        }

        private void MoveToNextFileWhenTooBig()
        {
            // A file not yet created, because nothing has been logged since its name was chosen,
            // is not rolled over.
            if (!File.Exists(FullFileName))
            {
                return;
            }

            // Checked before each write, so a file can pass the limit by one message: at a
            // 100-byte limit and 95 bytes, a 20-byte line makes 115, and the next call rolls over.
            if (new FileInfo(FullFileName).Length <= MaximumFileSize)
            {
                return;
            }

            SetNewFullFileName();
            // Runs after the new name is chosen but before that file exists, so the count below
            // excludes the file about to be written.
            DeleteOldLogFiles();
        }

        private void DeleteOldLogFiles()
        {
            try
            {
                string[] allFiles = Directory.GetFiles(FilePath, FileNameWithoutExtension + "_*.txt");
                if (allFiles.Length < MaximumNumberOfFiles)
                {
                    return;
                }

                // Deletes the oldest files by creation time until MaximumNumberOfFiles - 1 remain,
                // leaving room for the next file: 5 files with a limit of 2 gives Take(5 - 2 + 1 =
                // 4), keeping one.
                var filesToRemove = allFiles.OrderBy(x => new FileInfo(x).CreationTime).Take(allFiles.Length - MaximumNumberOfFiles + 1);
                foreach (var file in filesToRemove)
                {
                    File.Delete(file);
                }
            }
            catch
            {
                // We don't care.
            }
        }

        #region ILogFile

        string ILogFile.FilePath => FilePath;
        string ILogFile.FileNameWithoutExtension => FileNameWithoutExtension;
        string ILogFile.FullFileName => FullFileName;
        long ILogFile.MaximumFileSize => MaximumFileSize;
        ushort ILogFile.MaximumNumberOfFiles => MaximumNumberOfFiles;

        void ILogFile.SetFileDetails(string filePath, string fileNameWithoutExtension, long maximumFileSize, ushort maximumNumberOfFiles)
        {
            FilePath = filePath;
            FileNameWithoutExtension = fileNameWithoutExtension;
            MaximumFileSize = maximumFileSize;
            MaximumNumberOfFiles = maximumNumberOfFiles;
            // Throws before any file name is set when the folder cannot be created.
            if (!FileUtils.MakeSureDirectoryExists(FilePath))
            {
                throw new InvalidOperationException("Can not create " + FilePath);
            }

            if (!LastTraceFileCanBeReused())
            {
                SetNewFullFileName();
            }

            DeleteOldLogFiles();
        }

        void ILogFile.Log(string message)
        {
            lock (Synchronization)
            {
                MoveToNextFileWhenTooBig();
                // The header goes out only once per new file name, ahead of the first message
                // written to it.
                if (IncludeHeader)
                {
                    File.AppendAllText(FullFileName, Constants.LogHeader + Environment.NewLine);
                    IncludeHeader = false;
                }
                File.AppendAllText(FullFileName, message + Environment.NewLine);
            }
        }

        #endregion
    }
}
