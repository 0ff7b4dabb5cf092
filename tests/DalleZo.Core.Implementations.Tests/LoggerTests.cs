/*
 * Writes a notice, a warning and an error through a logger set to Warning. Only the warning and
 * the error reach service.log, one line each and in order. The error text has braces but no
 * arguments and must come out literally. All of it goes into a single log file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.IO;
using DalleZo.Core.Implementations.Logging;
using Xunit;

namespace DalleZo.Core.Implementations.Tests
{
    public class LoggerTests
    {
        [Fact]
        public async Task WritesEntriesAtAndAboveItsLevelOnly()
        {
            string folderPath = Directory.CreateTempSubdirectory().FullName;
            var logger = new Logger(new AndroidFolder(folderPath), "service", LogLevel.Warning);

            await logger.LogNoticeAsync("notice {0}", 1);
            await logger.LogWarningAsync("warning {0}", 2);
            await logger.LogErrorAsync("error with {braces}");

            string[] lines = File.ReadAllLines(Path.Combine(folderPath, "service.log"));
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("[WARNING] warning 2", lines[0]);
            Assert.EndsWith("[ERROR] error with {braces}", lines[1]);
            Assert.Single(await logger.GetLogFilesAsync());
        }
    }
}
