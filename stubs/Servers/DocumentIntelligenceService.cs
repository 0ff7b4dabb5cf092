// Stand-in for the document intelligence access service (DocumentIntelligenceService/DocumentIntelligence/api/DocumentIntelligence) and the layout analysis REST calls the served Azure.AI.FormRecognizer client makes; keys and results in data/documentintelligence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal class DocumentIntelligenceService
    {
        private const string ConfigurationPath = "/DocumentIntelligenceService/DocumentIntelligence/api/DocumentIntelligence";
        private const string EndpointPath = "/DocumentIntelligenceService/Analysis";
        private const string ModelsPath = EndpointPath + "/formrecognizer/documentModels";
        private const string LayoutModelId = "prebuilt-layout";
        private const string ApiVersion = "2023-07-31";
        private const string KeyHeader = "Ocp-Apim-Subscription-Key";
        private const int CellWidth = 100;
        private const int CellHeight = 20;
        private static readonly TimeSpan KeyLifetime = TimeSpan.FromHours(1);
        private static readonly HttpClient HttpClient = new HttpClient();

        public class Settings
        {
            public string Locale { get; set; }
        }

        private readonly string _dataFolder;
        private readonly string _keysPath;
        private readonly string _resultsFolder;

        public DocumentIntelligenceService(string dataFolder)
        {
            _dataFolder = dataFolder;
            _keysPath = Path.Combine(dataFolder, "documentintelligence", "keys.json");
            _resultsFolder = Path.Combine(dataFolder, "documentintelligence", "results");
        }

        public void Map(WebApplication app)
        {
            app.MapGet(ConfigurationPath, GetConfigurationAsync);
            app.MapPost(ModelsPath + "/{modelAction}", AnalyzeAsync);
            app.MapGet(ModelsPath + "/{modelId}/analyzeResults/{resultId}", GetAnalyzeResultAsync);
        }

        /// <summary>
        /// { Key, Endpoint, Locale } for the session's user: a key valid one hour and this
        /// server's analysis endpoint; Locale from data/documentintelligence/settings.json.
        /// </summary>
        private Task GetConfigurationAsync(HttpContext context)
        {
            if (DataFiles.GetSession(_dataFolder, context) == null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return Task.CompletedTask;
            }
            var key = Guid.NewGuid().ToString("N");
            Settings settings;
            lock (DataFiles.Lock)
            {
                var keys = DataFiles.Read<Dictionary<string, DateTime>>(_keysPath);
                foreach (var expired in keys.Where(x => x.Value < DateTime.UtcNow).Select(x => x.Key).ToList())
                {
                    keys.Remove(expired);
                }
                keys[key] = DateTime.UtcNow.Add(KeyLifetime);
                DataFiles.Write(_keysPath, keys);
                settings = DataFiles.Read<Settings>(Path.Combine(_dataFolder, "documentintelligence", "settings.json"));
            }
            var configuration = new JsonObject
            {
                ["Key"] = key,
                ["Endpoint"] = context.Request.Scheme + "://" + context.Request.Host + context.Request.PathBase + EndpointPath,
                ["Locale"] = settings.Locale
            };
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(configuration.ToJsonString());
        }

        /// <summary>
        /// POST {modelId}:analyze { urlSource } → 202 with Operation-Location. The document is
        /// read from urlSource at once; the result is kept until asked for.
        /// </summary>
        private async Task AnalyzeAsync(HttpContext context)
        {
            string modelAction = (string)context.Request.RouteValues["modelAction"];
            if (!IsKeyValid(context))
            {
                await WriteErrorAsync(context, StatusCodes.Status401Unauthorized, "401", "Access denied due to invalid subscription key or wrong API endpoint.");
                return;
            }
            // Only the prebuilt-layout model with the ":analyze" action is served, and any other
            // model id or action gets 404. The api-version query parameter is never checked. The
            // Azure service also serves other prebuilt and custom models and rejects requests that
            // lack api-version.
            if (modelAction != LayoutModelId + ":analyze")
            {
                await WriteErrorAsync(context, StatusCodes.Status404NotFound, "NotFound", "Resource not found.");
                return;
            }
            // Only a JSON body carrying urlSource is read. The Azure analyze call also accepts
            // base64Source or the raw document bytes sent with their content type.
            var request = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
            string urlSource = (string)request?["urlSource"];
            Uri source;
            if (!Uri.TryCreate(urlSource, UriKind.Absolute, out source) || (source.Scheme != Uri.UriSchemeHttp && source.Scheme != Uri.UriSchemeHttps))
            {
                await WriteErrorAsync(context, StatusCodes.Status400BadRequest, "InvalidRequest", "Invalid request.");
                return;
            }
            var created = DateTime.UtcNow;
            JsonObject operation;
            try
            {
                using (var response = await HttpClient.GetAsync(source))
                {
                    response.EnsureSuccessStatusCode();
                    // The document is analyzed inside the POST, so the stored operation is already
                    // "succeeded" or "failed" before the 202 goes out. The Azure service analyzes
                    // in the background, and polling can first return "notStarted" or "running".
                    operation = new JsonObject { ["status"] = "succeeded", ["analyzeResult"] = Analyze(await response.Content.ReadAsByteArrayAsync()) };
                }
            }
            catch (HttpRequestException exception)
            {
                operation = new JsonObject
                {
                    ["status"] = "failed",
                    ["error"] = new JsonObject { ["code"] = "InvalidRequest", ["message"] = "Could not download the file from the given URL: " + exception.Message }
                };
            }
            operation["createdDateTime"] = created.ToString("o");
            operation["lastUpdatedDateTime"] = DateTime.UtcNow.ToString("o");
            var resultId = Guid.NewGuid().ToString();
            Directory.CreateDirectory(_resultsFolder);
            File.WriteAllText(Path.Combine(_resultsFolder, resultId + ".json"), operation.ToJsonString());
            context.Response.StatusCode = StatusCodes.Status202Accepted;
            context.Response.Headers["Operation-Location"] = context.Request.Scheme + "://" + context.Request.Host + context.Request.PathBase + ModelsPath + "/"
                + LayoutModelId + "/analyzeResults/" + resultId + "?api-version=" + ApiVersion;
            context.Response.Headers["Retry-After"] = "0";
        }

        private async Task GetAnalyzeResultAsync(HttpContext context)
        {
            Guid resultId;
            if (!IsKeyValid(context))
            {
                await WriteErrorAsync(context, StatusCodes.Status401Unauthorized, "401", "Access denied due to invalid subscription key or wrong API endpoint.");
                return;
            }
            // Stored results stay on disk until deleted by hand. The Azure service discards
            // analyze results after 24 hours.
            var path = Path.Combine(_resultsFolder, (Guid.TryParse((string)context.Request.RouteValues["resultId"], out resultId) ? resultId : Guid.Empty) + ".json");
            if (!File.Exists(path))
            {
                await WriteErrorAsync(context, StatusCodes.Status404NotFound, "NotFound", "Resource not found.");
                return;
            }
            context.Response.ContentType = "application/json";
            await context.Response.SendFileAsync(path);
        }

        /// <summary>
        /// Layout of a text document: each line is a table row, its cells split at tabs,
        /// semicolons or bars, and a blank line starts the next table (a block of one-cell lines
        /// is plain text); cells get a grid position
        /// (CellWidth x CellHeight pixels). A document that is not UTF-8 text (a photo) has no
        /// text and no tables.
        /// </summary>
        private static JsonObject Analyze(byte[] document)
        {
            // Only UTF-8 text is read, and its tables come from tab, semicolon or bar separators.
            // The Azure prebuilt-layout model runs OCR on PDFs and images and finds tables from
            // the visual page layout.
            string text;
            try
            {
                text = new UTF8Encoding(false, true).GetString(document);
            }
            catch (DecoderFallbackException)
            {
                text = string.Empty;
            }
            if (text.IndexOf('\0') >= 0)
            {
                text = string.Empty;
            }
            var rows = text.Replace("\r\n", "\n").Split('\n').Select(x => x.Trim().Length == 0 ? null : x.Split('\t', ';', '|').Select(c => c.Trim()).ToArray()).ToList();
            var content = new StringBuilder();
            var tables = new JsonArray();
            var tableRows = new List<string[]>();
            var pageRows = 0;
            var pageColumns = 0;
            foreach (var row in rows.Concat(new string[][] { null }))
            {
                if (row != null)
                {
                    tableRows.Add(row);
                    continue;
                }
                if (tableRows.All(x => x.Length < 2))
                {
                    foreach (var line in tableRows)
                    {
                        content.Append(line[0]).Append('\n');
                    }
                    tableRows = new List<string[]>();
                    continue;
                }
                var cells = new JsonArray();
                var tableOffset = content.Length;
                for (var r = 0; r < tableRows.Count; r++)
                {
                    for (var c = 0; c < tableRows[r].Length; c++)
                    {
                        var offset = content.Length;
                        content.Append(tableRows[r][c]).Append(c == tableRows[r].Length - 1 ? '\n' : ' ');
                        var top = (pageRows + r) * CellHeight;
                        cells.Add(new JsonObject
                        {
                            ["kind"] = r == 0 ? "columnHeader" : "content",
                            ["rowIndex"] = r,
                            ["columnIndex"] = c,
                            ["content"] = tableRows[r][c],
                            ["boundingRegions"] = new JsonArray(new JsonObject
                            {
                                ["pageNumber"] = 1,
                                ["polygon"] = new JsonArray(c * CellWidth, top, (c + 1) * CellWidth, top, (c + 1) * CellWidth, top + CellHeight, c * CellWidth, top + CellHeight)
                            }),
                            ["spans"] = new JsonArray(new JsonObject { ["offset"] = offset, ["length"] = tableRows[r][c].Length })
                        });
                    }
                }
                var columnCount = tableRows.Max(x => x.Length);
                tables.Add(new JsonObject
                {
                    ["rowCount"] = tableRows.Count,
                    ["columnCount"] = columnCount,
                    ["cells"] = cells,
                    ["spans"] = new JsonArray(new JsonObject { ["offset"] = tableOffset, ["length"] = content.Length - tableOffset })
                });
                pageRows += tableRows.Count + 1;
                pageColumns = Math.Max(pageColumns, columnCount);
                tableRows = new List<string[]>();
            }
            // The result always has exactly one page, with empty words and lines arrays. The Azure
            // layout model returns a page for each document page and fills in words and lines for
            // each of them.
            return new JsonObject
            {
                ["apiVersion"] = ApiVersion,
                ["modelId"] = LayoutModelId,
                ["stringIndexType"] = "utf16CodeUnit",
                ["content"] = content.ToString(),
                ["pages"] = new JsonArray(new JsonObject
                {
                    ["pageNumber"] = 1,
                    ["angle"] = 0,
                    ["width"] = Math.Max(pageColumns, 1) * CellWidth,
                    ["height"] = Math.Max(pageRows, 1) * CellHeight,
                    ["unit"] = "pixel",
                    ["words"] = new JsonArray(),
                    ["lines"] = new JsonArray(),
                    ["spans"] = new JsonArray(new JsonObject { ["offset"] = 0, ["length"] = content.Length })
                }),
                ["tables"] = tables
            };
        }

        private bool IsKeyValid(HttpContext context)
        {
            DateTime expiration;
            lock (DataFiles.Lock)
            {
                return DataFiles.Read<Dictionary<string, DateTime>>(_keysPath).TryGetValue(context.Request.Headers[KeyHeader].ToString(), out expiration)
                    && expiration > DateTime.UtcNow;
            }
        }

        private static Task WriteErrorAsync(HttpContext context, int statusCode, string code, string message)
        {
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }.ToJsonString());
        }
    }
}
