// Stand-in for the updater (Updater/UpdaterService.svc): published updates and acknowledged installations in data/updater.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ixritec.Updater.Contract;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal class UpdaterService
    {
        public class Update
        {
            public string PackageFileName { get; set; }
            public DateTime Published { get; set; }
            public DateTime? DeadlineDate { get; set; }
            /// <summary>
            /// Users the update is for; empty for everyone.
            /// </summary>
            public List<int> UserIds { get; set; } = new List<int>();
        }

        private readonly string _dataFolder;
        private readonly string _updatesPath;
        private readonly string _installationsPath;

        public UpdaterService(string dataFolder)
        {
            _dataFolder = dataFolder;
            _updatesPath = Path.Combine(dataFolder, "updater", "updates.json");
            _installationsPath = Path.Combine(dataFolder, "updater", "installations.json");
        }

        public void Map(WebApplication app)
        {
            app.MapGet(Definitions.BaseUriPostfix + Definitions.CheckForUpdatesUri_v2, CheckForUpdatesAsync);
            app.MapPost(Definitions.BaseUriPostfix + Definitions.AcknowledgeInstallationUri, AcknowledgeInstallationAsync);
        }

        /// <summary>
        /// The newest update published for the session's user is available until the user
        /// acknowledges its installation.
        /// </summary>
        private Task CheckForUpdatesAsync(HttpContext context)
        {
            var session = DataFiles.GetSession(_dataFolder, context);
            if (session == null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return Task.CompletedTask;
            }
            Update update;
            InstallationResult installation;
            lock (DataFiles.Lock)
            {
                update = DataFiles.Read<List<Update>>(_updatesPath)
                    .Where(x => x.UserIds.Count == 0 || x.UserIds.Contains(session.UserInternalId))
                    .OrderByDescending(x => x.Published)
                    .FirstOrDefault();
                DataFiles.Read<Dictionary<int, InstallationResult>>(_installationsPath).TryGetValue(session.UserInternalId, out installation);
            }
            var isAvailable = update != null && (installation == null || !string.Equals(installation.InstalledPackageFileName, update.PackageFileName, StringComparison.OrdinalIgnoreCase));
            return Http.WriteAsync(context, new UpdateCheckResult { IsUpdateAvailable = isAvailable, DeadlineDate = isAvailable ? update.DeadlineDate : null });
        }

        /// <summary>
        /// AcknowledgeInstallation { sessionId, installationResult { InstallationDate,
        /// InstalledPackageFileName } } (elements read by local name) → true when recorded.
        /// </summary>
        private async Task AcknowledgeInstallationAsync(HttpContext context)
        {
            var request = XElement.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
            var session = DataFiles.GetSession(_dataFolder, (string)request.Elements().FirstOrDefault(x => x.Name.LocalName == "sessionId"));
            var result = request.Elements().FirstOrDefault(x => x.Name.LocalName == "installationResult");
            var acknowledged = session != null && result != null;
            if (acknowledged)
            {
                var installation = new InstallationResult
                {
                    InstalledPackageFileName = (string)result.Elements().FirstOrDefault(x => x.Name.LocalName == "InstalledPackageFileName"),
                    InstallationDate = DateTime.Parse((string)result.Elements().FirstOrDefault(x => x.Name.LocalName == "InstallationDate") ?? DateTime.UtcNow.ToString("o"), CultureInfo.InvariantCulture)
                };
                lock (DataFiles.Lock)
                {
                    var installations = DataFiles.Read<Dictionary<int, InstallationResult>>(_installationsPath);
                    installations[session.UserInternalId] = installation;
                    DataFiles.Write(_installationsPath, installations);
                }
            }
            await Http.WriteAsync(context, acknowledged);
        }
    }
}
