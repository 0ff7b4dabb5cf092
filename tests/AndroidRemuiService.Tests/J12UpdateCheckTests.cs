/*
 * Runs a job server whose data folder holds an updates list with one published package, then
 * checks update availability through UpdateManager for a signed-in session. The check reports the
 * package and its deadline until the installation of that same package is acknowledged, and
 * reports none after that. It also checks the program's own update check, which answers that no
 * update is available.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Updates;
using Ixritec.Updater.Contract;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J12UpdateCheckTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J12UpdateCheckTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task APublishedUpdateIsAvailableUntilItsInstallationIsAcknowledged()
        {
            // The prepare callback fills the server's data folder with the updates file that the
            // checks below read.
            using (var server = new JobServer(_fixture, prepare: data =>
            {
                Directory.CreateDirectory(Path.Combine(data, "updater"));
                File.WriteAllText(Path.Combine(data, "updater", "updates.json"),
                    "[{\"PackageFileName\":\"fieldsales-12.0.apk\",\"Published\":\"2026-01-01T00:00:00\",\"DeadlineDate\":\"2026-02-01T00:00:00\"}]");
            }))
            {
                var token = await server.SignInAsync();
                var manager = new UpdateManager(_fixture.Context.NetworkClientFactory);

                var check = await manager.CheckForUpdatesAsync(token.SessionId);
                Assert.True(check.IsUpdateAvailable);
                Assert.Equal(new DateTime(2026, 2, 1), check.DeadlineDate);

                // The acknowledgement names the same package file that was published, and that is
                // what makes the next check report no update.
                Assert.True(await manager.AcknowledgeLastInstallationAsync(new InstallationResult { InstalledPackageFileName = "fieldsales-12.0.apk", InstallationDate = DateTime.UtcNow }, token.SessionId));
                Assert.False((await manager.CheckForUpdatesAsync(token.SessionId)).IsUpdateAvailable);

                // The program checks with the server on Windows only; on Android it answers no update.
                Assert.False((await _fixture.Context.CheckForApplicationUpdatesAsync()).IsNewVersionAvailable);
            }
        }
    }
}
