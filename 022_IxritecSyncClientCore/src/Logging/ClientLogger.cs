/*
 * Static wrapper around one shared Logger. Initialize must run first: it opens a log named by the
 * current timestamp and prunes old files. Until then, the log calls do nothing. Each write runs
 * under a lock and blocks until the asynchronous write finishes, so messages are written one at a
 * time.
 */
using System;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Interfaces.IO;
using System.Linq;

namespace Ixritec.Sync.Client.Core.Logging
{
    internal class ClientLogger
    {
        private static Logger _logger;
        private static object _syncKey = new object();

        internal static void Initialize(IFolder logFolder, LogLevel logLevel)
        {
            _logger = new Logger(logFolder, DateTime.Now.ToString("yyyyMMddHHmmss"), logLevel);
            RemoveOldLogFiles();
        }

        internal static void LogNotice(string message, params object[] args)
        {
            lock (_syncKey)
            {
                if (_logger != null)
                    _logger.LogNoticeAsync(message, args).Wait();
            }
        }

        internal static void LogError(string message, params object[] args)
        {
            lock (_syncKey)
            {
                if (_logger != null)
                    _logger.LogErrorAsync(message, args).Wait();
            }
        }

        internal static void Close()
        {
            if (_logger != null)
                _logger.Dispose();
        }

        private static void RemoveOldLogFiles()
        {
            // The timestamp-based names sort chronologically, so the oldest files come first.
            var logFiles =
                _logger.GetLogFilesAsync()
                    .Result.OrderBy(x => x.Name)
                    .ToArray();

            // Keeps the newest 500 files. For example, with 503 files, indexes 0 to 2 are deleted.
            // With 500 or fewer, the loop does not run.
            for (int i = 0; i < logFiles.Length-500; i++)
            {
                logFiles[i].DeleteAsync().Wait();
            }
        }
    }
}
