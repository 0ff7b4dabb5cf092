/*
 * Places 53 old log files in the Sync working folder, and then a new logger writes its own file.
 * Afterwards 51 files remain: the new one and the newest 50 old ones. The names sort by their
 * timestamp, so the three oldest (…00, …01, …02) are removed and …03 comes first.
 */
using System.IO;
using System.Linq;
using Android.App;
using Xunit;

namespace DalleZo.AndroidServices.Core.Tests
{
    public class AndroidLoggerTests
    {
        [Fact]
        public void NewLoggerKeepsOnlyTheNewestFiftyLogFiles()
        {
            Application.RootFolder = Directory.CreateTempSubdirectory().FullName;
            var environment = new AndroidServicesEnvironment("Sync");
            string logFolder = Path.Combine(environment.GetWorkingFolder().Path, "Log");
            Directory.CreateDirectory(logFolder);
            for (int i = 0; i < 53; i++)
            {
                // The two-digit format makes the names sort in the order of i.
                File.WriteAllText(Path.Combine(logFolder, $"202401010000{i:00}.log"), "old");
            }

            using (AndroidLogger logger = environment.GetLogger("20990101000000"))
            {
                logger.LogNotice("started {0}", 1);
            }

            string[] names = Directory.GetFiles(logFolder).Select(Path.GetFileName).OrderBy(x => x).ToArray();
            Assert.Equal(51, names.Length);
            Assert.Equal("20240101000003.log", names[0]);
            Assert.EndsWith("[NOTICE] started 1", File.ReadAllText(Path.Combine(logFolder, "20990101000000.log")).TrimEnd());
        }
    }
}
