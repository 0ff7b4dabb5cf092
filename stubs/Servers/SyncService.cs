// Stand-in for the sync service (Synchronization/SyncService.svc): serves the rows of data/sync.db, applies uploaded packages to it and hands out the upgrade scripts in data/upgrades.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Ixritec.Sync.Contract;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal class SyncService
    {
        private const string BasePath = "/Synchronization/SyncService.svc";

        private readonly string _dataFolder;
        private readonly string _databasePath;
        private readonly string _upgradesFolder;
        private readonly string _schema;
        private readonly ConcurrentDictionary<Guid, BeginSynchronizationRequest> _sessions = new ConcurrentDictionary<Guid, BeginSynchronizationRequest>();
        private readonly object _databaseLock = new object();

        public SyncService(string dataFolder, string schema)
        {
            _dataFolder = dataFolder;
            _databasePath = Path.Combine(dataFolder, "sync.db");
            _upgradesFolder = Path.Combine(dataFolder, "upgrades");
            _schema = schema;
        }

        public void Map(WebApplication app)
        {
            app.MapPost(BasePath + "/BeginSynchronization", BeginSynchronizationAsync);
            app.MapPost(BasePath + "/Upload", UploadAsync);
            app.MapPost(BasePath + "/Upgrade", UpgradeAsync);
            app.MapGet(BasePath + "/Download", DownloadAsync);
            app.MapDelete(BasePath + "/EndSynchronization", context => EndSession(context));
            app.MapPost(BasePath + "/Cancel", context => EndSession(context));
        }

        private async Task BeginSynchronizationAsync(HttpContext context)
        {
            var request = Http.Deserialize<BeginSynchronizationRequest>(await Http.ReadBodyAsync(context));
            // The user session (parameter UserSessionId) must be one signed in for the request's user.
            string userSessionId;
            var session = request.Parameters != null && request.Parameters.TryGetValue("UserSessionId", out userSessionId) ? DataFiles.GetSession(_dataFolder, userSessionId) : null;
            if (session == null || session.UserInternalId.ToString(CultureInfo.InvariantCulture) != request.UserId)
            {
                await Http.WriteAsync(context, new BeginSynchronizationResponse { WasSessionCreated = false, AuthenticationError = "Unknown user session or session of another user" });
                return;
            }
            var sessionId = request.SessionId ?? Guid.NewGuid();
            _sessions[sessionId] = request;
            await Http.WriteAsync(context, new BeginSynchronizationResponse { WasSessionCreated = true, SessionId = sessionId });
        }

        private bool IsKnownSession(HttpContext context)
        {
            Guid sessionId;
            return Guid.TryParse(context.Request.Query["sessionId"], out sessionId) && _sessions.ContainsKey(sessionId);
        }

        private Task EndSession(HttpContext context)
        {
            Guid sessionId;
            BeginSynchronizationRequest request;
            if (!Guid.TryParse(context.Request.Query["sessionId"], out sessionId) || !_sessions.TryRemove(sessionId, out request))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Applies a gzip (or plain) upload package: rows under InsertUpdates (with or without the
        /// Inserts/Updates wrappers) are inserted or replaced, rows under Deletes are deleted by
        /// the columns they carry.
        /// </summary>
        private async Task UploadAsync(HttpContext context)
        {
            if (!IsKnownSession(context))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            var body = await Http.ReadBodyAsync(context);
            var isGzip = body.Length > 2 && body.GetBuffer()[0] == 0x1f && body.GetBuffer()[1] == 0x8b;
            XDocument package;
            using (var stream = isGzip ? (Stream)new GZipStream(body, CompressionMode.Decompress) : body)
            {
                package = XDocument.Load(stream);
            }
            lock (_databaseLock)
            {
                using (var database = new ServerDatabase(_databasePath))
                {
                    var tables = new HashSet<string>(database.Tables(), StringComparer.OrdinalIgnoreCase);
                    database.Execute("BEGIN");
                    foreach (var section in package.Root.Elements())
                    {
                        foreach (var table in section.Elements("Table"))
                        {
                            var name = (string)table.Attribute("name");
                            if (!tables.Contains(name))
                            {
                                continue;
                            }
                            var columns = database.Columns(name);
                            foreach (var row in table.Descendants("Row"))
                            {
                                var values = row.Attributes().Where(x => columns.Contains(x.Name.LocalName)).ToList();
                                var parameters = values.Select((x, i) => new KeyValuePair<string, object>("@p" + i, x.Value)).ToArray();
                                if (section.Name.LocalName == "Deletes")
                                {
                                    database.Execute(string.Format("DELETE FROM {0} WHERE {1}", Quote(name),
                                        string.Join(" AND ", values.Select((x, i) => Quote(x.Name.LocalName) + " = @p" + i))), parameters);
                                }
                                else
                                {
                                    database.Execute(string.Format("INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})", Quote(name),
                                        string.Join(", ", values.Select(x => Quote(x.Name.LocalName))),
                                        string.Join(", ", values.Select((x, i) => "@p" + i))), parameters);
                                }
                            }
                        }
                    }
                    database.Execute("COMMIT");
                }
            }
        }

        /// <summary>
        /// Returns the scripts data/upgrades/{SyncDefinition}_{DbVersion}_{BugFixVersion}.sql (with
        /// an optional .check beside them) that are newer than the versions the client sends.
        /// </summary>
        private async Task UpgradeAsync(HttpContext context)
        {
            var request = Http.Deserialize<UpgradeSynchronizationRequest>(await Http.ReadBodyAsync(context));
            var upgrades = new List<Upgrade>();
            var files = Directory.Exists(_upgradesFolder) ? Directory.GetFiles(_upgradesFolder, "*.sql") : new string[0];
            foreach (var definition in request.UpgradeDefinitions ?? Enumerable.Empty<UpgradeDefinition>())
            {
                foreach (var file in files)
                {
                    var parts = Path.GetFileNameWithoutExtension(file).Split('_');
                    int version, bugFix;
                    if (parts.Length < 3 || !int.TryParse(parts[parts.Length - 2], out version) || !int.TryParse(parts[parts.Length - 1], out bugFix)
                        || !string.Equals(string.Join("_", parts.Take(parts.Length - 2)), definition.SyncDefinition, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (version > definition.FeDbVersion || (version == definition.FeDbVersion && bugFix > definition.BugFixVersion))
                    {
                        var checkFile = Path.ChangeExtension(file, ".check");
                        upgrades.Add(new Upgrade
                        {
                            SyncDefinition = definition.SyncDefinition,
                            Script = File.ReadAllText(file),
                            CheckScript = File.Exists(checkFile) ? File.ReadAllText(checkFile) : null,
                            DbVersion = version,
                            DbBugFixVersion = bugFix
                        });
                    }
                }
            }
            await Http.WriteAsync(context, new UpgradeResponse { Upgrades = upgrades.OrderBy(x => x.DbVersion).ThenBy(x => x.DbBugFixVersion).ToList() });
        }

        /// <summary>
        /// Sends every row of every table of data/sync.db under InsertUpdates, gzip-compressed but
        /// without a Content-Encoding header (the client unzips the body itself).
        /// </summary>
        private async Task DownloadAsync(HttpContext context)
        {
            BeginSynchronizationRequest session;
            Guid sessionId;
            if (!Guid.TryParse(context.Request.Query["sessionId"], out sessionId) || !_sessions.TryGetValue(sessionId, out session))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            var insertUpdates = new XElement("InsertUpdates");
            lock (_databaseLock)
            {
                using (var database = new ServerDatabase(_databasePath))
                {
                    foreach (var table in database.Tables())
                    {
                        var element = new XElement("Table", new XAttribute("schema", _schema), new XAttribute("name", table),
                            new XAttribute("syncDefinition", session.SyncDefinition ?? "SD_default"));
                        foreach (var row in database.Query("SELECT * FROM " + Quote(table)))
                        {
                            element.Add(new XElement("Row", row.Where(x => x.Value != null).Select(x => new XAttribute(x.Key, Format(x.Value)))));
                        }
                        insertUpdates.Add(element);
                    }
                }
            }
            var compressed = new MemoryStream();
            using (var gzip = new GZipStream(compressed, CompressionLevel.Optimal, true))
            using (var writer = XmlWriter.Create(gzip))
            {
                new XDocument(new XElement("Data", insertUpdates)).Save(writer);
            }
            context.Response.ContentType = "application/octet-stream";
            await context.Response.Body.WriteAsync(compressed.ToArray());
        }

        private static string Format(object value)
        {
            var bytes = value as byte[];
            return bytes != null ? Convert.ToBase64String(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}
