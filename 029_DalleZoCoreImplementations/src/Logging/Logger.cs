using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace DalleZo.Core.Implementations.Logging
{
    /// <summary>
    /// Appends one line per entry to "{logName}.log" in the log folder. Entries below the logger's
    /// level are skipped. Each write opens and closes the file, so the file can be renamed or
    /// deleted between writes (callers rotate the files themselves).
    /// </summary>
    public class Logger : IDisposable
    {
        private const string LogFileExtension = "log";

        /// <summary>
        /// Written names by level value (LogLevel has alias names, so ToString is not used).
        /// </summary>
        private static readonly string[] LevelNames = { "ROOT", "TRACE", "DEBUG", "INFO", "NOTICE", "WARNING", "ERROR", "CRITICAL", "ALERT", "FATAL" };

        private readonly IFolder _logFolder;
        private readonly string _logName;
        private readonly LogLevel _logLevel;
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1);

        /// <summary>
        /// Entries logged while paused; null while not paused.
        /// </summary>
        private MemoryStream _pausedEntries;

        public Logger(IFolder logFolder, string logName, LogLevel logLevel = LogLevel.Root)
        {
            _logFolder = logFolder;
            _logName = logName;
            _logLevel = logLevel;
        }

        protected string FileName => _logName + "." + LogFileExtension;

        public Task LogTraceAsync(string message, params object[] args)
        {
            return LogAsync(LogLevel.Trace, message, args);
        }

        public Task LogDebugAsync(string message, params object[] args)
        {
            return LogAsync(LogLevel.Debug, message, args);
        }

        public Task LogInfoAsync(string message, params object[] args)
        {
            return LogAsync(LogLevel.Info, message, args);
        }

        public Task LogNoticeAsync(string message, params object[] args)
        {
            return LogAsync(LogLevel.Notice, message, args);
        }

        public Task LogWarningAsync(string message, params object[] args)
        {
            return LogAsync(LogLevel.Warning, message, args);
        }

        public Task LogErrorAsync(string message, params object[] args)
        {
            return LogAsync(LogLevel.Error, message, args);
        }

        public Task LogCriticalAsync(string message, params object[] args)
        {
            return LogAsync(LogLevel.Critical, message, args);
        }

        public Task LogAlertAsync(string message, params object[] args)
        {
            return LogAsync(LogLevel.Alert, message, args);
        }

        public Task LogFatalAsync(string message, params object[] args)
        {
            return LogAsync(LogLevel.Fatal, message, args);
        }

        /// <summary>
        /// Every .log file in the log folder: the current one and the archived ones.
        /// </summary>
        public async Task<IFile[]> GetLogFilesAsync()
        {
            return await _logFolder.GetFilesAsync(CancellationToken.None, LogFileExtension).ConfigureAwait(false);
        }

        /// <summary>
        /// Holds further entries in memory until Continue, so the log files can be read (e.g. packed
        /// into an issue report) while the program goes on logging.
        /// </summary>
        public void Pause()
        {
            _writeLock.Wait();
            try
            {
                _pausedEntries = _pausedEntries ?? new MemoryStream();
            }
            finally
            {
                _writeLock.Release();
            }
        }

        /// <summary>
        /// Writes the entries held since Pause and logs to the file directly again.
        /// </summary>
        public async Task Continue()
        {
            await _writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_pausedEntries != null)
                {
                    byte[] bytes = _pausedEntries.ToArray();
                    _pausedEntries = null;
                    await WriteToFileAsync(bytes).ConfigureAwait(false);
                }
            }
            finally
            {
                _writeLock.Release();
            }
        }

        public void Dispose()
        {
            // Nothing stays open between writes.
        }

        private async Task LogAsync(LogLevel level, string message, object[] args)
        {
            if (level < _logLevel)
            {
                return;
            }

            // Without arguments the message is written as it is, so braces in it (e.g. from an
            // exception text) need no escaping.
            string text = args == null || args.Length == 0 ? message : string.Format(CultureInfo.InvariantCulture, message, args);
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, LevelNames[(int)level], text, Environment.NewLine);
            byte[] bytes = Encoding.UTF8.GetBytes(line);

            await _writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_pausedEntries != null)
                {
                    _pausedEntries.Write(bytes, 0, bytes.Length);
                    return;
                }

                await WriteToFileAsync(bytes).ConfigureAwait(false);
            }
            finally
            {
                _writeLock.Release();
            }
        }

        private async Task WriteToFileAsync(byte[] bytes)
        {
            IFile file = await _logFolder.TryGetFileAsync(FileName).ConfigureAwait(false)
                         ?? await _logFolder.CreateFileAsync(FileName).ConfigureAwait(false);
            using (Stream stream = await file.OpenStreamForWriteAsync().ConfigureAwait(false))
            {
                stream.Seek(0, SeekOrigin.End);
                await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
            }
        }
    }
}
