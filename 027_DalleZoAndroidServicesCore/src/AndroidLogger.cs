/*
 * Lets synchronous code on several threads write to one Logger. Each log method and Dispose take
 * the same lock and block on the logger's async call until it finishes, so writes never overlap.
 * Building the wrapper first trims old log files.
 */
using System;
using System.Linq;
using DalleZo.Core.Implementations.Logging;

namespace DalleZo.AndroidServices.Core
{
    /// <summary>
    /// Thread-safe wrapper around <see cref="Logger"/>
    /// </summary>
    public class AndroidLogger : IDisposable
    {
        private readonly Logger _logger;
        private readonly object _syncKey;

        internal AndroidLogger(Logger logger)
        {
            _logger = logger;
            _syncKey = new object();

            RemoveOldLogFiles();
        }

        /// <summary>
        /// Underlying logger
        /// </summary>
        public Logger Logger => _logger;

        public void LogInfo(string message, params object[] args)
        {
            lock (_syncKey)
            {
                // Wait blocks while the lock is held, so a slow write makes other callers wait
                // too.
                _logger.LogInfoAsync(message, args).Wait();
            }
        }

        public void LogNotice(string message, params object[] args)
        {
            lock (_syncKey)
            {
                _logger.LogNoticeAsync(message, args).Wait();
            }
        }

        public void LogWarning(string message, params object[] args)
        {
            lock (_syncKey)
            {
                _logger.LogWarningAsync(message, args).Wait();
            }
        }

        public void LogError(string message, params object[] args)
        {
            lock (_syncKey)
            {
                _logger.LogErrorAsync(message, args).Wait();
            }
        }

        public void Dispose()
        {
            lock (_syncKey)
            {
                _logger.Dispose();
            }
        }

        #region private

        /// <summary>
        /// Removes oldest log files if more than 50 files are stored
        /// </summary>
        private void RemoveOldLogFiles()
        {
            // Oldest-first order depends on file names sorting in creation order.
            var logFiles = _logger.GetLogFilesAsync().Result.OrderBy(x => x.Name).ToArray();
            // Deletes the first Length - 50 files and keeps the last 50. For example, with 53
            // files it deletes indices 0 to 2, and with 50 or fewer the loop does not run.
            for (int i = 0; i < logFiles.Length - 50; i++)
            {
                logFiles[i].DeleteAsync().Wait();
            }
        }
        #endregion
    }
}
