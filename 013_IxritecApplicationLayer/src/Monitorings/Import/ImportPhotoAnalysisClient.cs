/*
 * Sends an image URI to the Azure Form Recognizer "prebuilt-layout" model and converts the tables
 * in the raw JSON response into product rows of question values with bounding boxes. The service
 * key, endpoint and locale are fetched lazily from the application server, cached in
 * _configuration and guarded by a one-slot semaphore. A 401 from Azure clears that cache and the
 * analysis is retried once, which reloads the configuration. During parsing, the first full-width
 * row of each table is treated as its header. Later rows become products when the product cell
 * sits in column 1 and at least one question cell follows it.
 */
using Azure;
using Azure.AI.FormRecognizer.DocumentAnalysis;
using Azure.Core;
using Newtonsoft.Json.Linq;
using System;
using Ixritec.ApplicationLayer.Core.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Globalization;
using Ixritec.ApplicationLayer.Infrastructure;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
    internal class ImportPhotoAnalysisClient : IImportPhotoAnalysisClient
    {
        #region Constants

        private const string KeyJsonKey = "Key";
        private const string EndpointJsonKey = "Endpoint";
        private const string LocaleJsonKey = "Locale";

        #endregion

        #region Fields

        private OcrServiceConfiguration _configuration;
        /// <summary>
        /// Allows one holder at a time, so concurrent analyses load the configuration only once and
        /// the 401 reset does not race with loading.
        /// </summary>
        private readonly SemaphoreSlim _configurationLock;

        #endregion

        #region Constructors

        internal ImportPhotoAnalysisClient()
        {
            _configurationLock = new SemaphoreSlim(1);
        }

        #endregion

        #region IImportPhotoAnalysisClient implementation

        public async Task<string> AnalyzeDocumentFromUriAsync(string photoFileUri, CancellationToken cancellationToken) 
        {
            return await RepeatWhenServiceSessionExpiredAsync(() =>
            {
                return AnalyzeDocumentAsync(photoFileUri, cancellationToken);
            });
        }

        public List<ImportProductAnalysisResult> ToImportPhotoAnalysisResults(string analyzeResponse)
        {
            // Expects the raw response body from AnalyzeDocumentAsync, which must contain
            // analyzeResult.tables.
            JArray tables = (JArray)JObject.Parse(analyzeResponse)["analyzeResult"]["tables"]; 
            var result = new List<ImportProductAnalysisResult>();

            foreach (var table in tables)
            {
                List<JToken> header = null;
                List<JToken> line = new List<JToken>();
                int lineIndex = 0;
                int columnCount = int.Parse(table["columnCount"].ToString());

                foreach (var cell in (JArray)table["cells"])
                {
                    // A row ends when a cell's rowIndex differs from lineIndex, and lineIndex then
                    // moves up by one, so cells are expected in row order with consecutive row
                    // numbers starting at 0.
                    if (lineIndex != int.Parse(cell["rowIndex"].ToString()))
                    {
                        // Example with columnCount 4: row 0 has four cells and no header exists
                        // yet, so it becomes the header. Row 1, with cells "1", "P-17", "5" and
                        // "yes", is then added as product "P-17". Rows that come before any header
                        // are dropped.
                        if (IsHeaderOfTable(line, columnCount, header))
                        {
                            header = line;
                        }
                        else
                        {
                            AddProductImportTableRowToResult(line, header, result);
                        }
                        
                        line = new List<JToken>();
                        lineIndex++;
                    }

                    line.Add(cell);
                }
                
                // The last row has no following cell to close it, so it is flushed here; if the
                // table has only a header row, the header check inside drops it.
                AddProductImportTableRowToResult(line, header, result);
            }

            return result;
        }

        #endregion

        #region Analysis functions

        public async Task<string> AnalyzeDocumentAsync(string photoFileUri, CancellationToken cancellationToken)
        {
            await InitServiceConfigurationIfNeededAsync(cancellationToken);
            var client = CreateDocumentAnalysisClient(); 
            var options = CreateAnalyzeDocumentOptions();

            AnalyzeDocumentOperation response = await client.AnalyzeDocumentFromUriAsync(WaitUntil.Completed, "prebuilt-layout", new Uri(photoFileUri), options, cancellationToken);
            // Returns the raw JSON body rather than the typed result, because
            // ToImportPhotoAnalysisResults parses that JSON itself.
            return response.GetRawResponse().Content.ToString();
        }

        private DocumentAnalysisClient CreateDocumentAnalysisClient() 
        { 
            var credential = new AzureKeyCredential(_configuration.Key); 
            return new DocumentAnalysisClient(new Uri(_configuration.Endpoint), credential); 
        } 

        private AnalyzeDocumentOptions CreateAnalyzeDocumentOptions() 
        { 
            AnalyzeDocumentOptions options = null; 
            // With an empty locale no options object is passed, and the service's default language
            // handling applies.
            if (!string.IsNullOrEmpty(_configuration.Locale)) 
            { 
                options = new AnalyzeDocumentOptions() 
                { 
                    Locale = _configuration.Locale 
                }; 
            } 
            return options; 
        }

        private static void AddProductImportTableRowToResult(List<JToken> line, List<JToken> header, List<ImportProductAnalysisResult> result)
        {
            // The header's content is never read; the header only has to exist before product rows
            // are accepted.
            if (header != null && ProductRowContainsLeastOneQuestion(line))
            {
                var questions = new Dictionary<int, ImportQuestionAnalysisResult>();

                // Index 0 is skipped and index 1 holds the product id, so questions start at index
                // 2. Positions come from a cell's place in the list, not its columnIndex: the cell
                // at index 2 gets position 1, and a missing cell shifts the positions after it.
                for (var i = 2; i < line.Count; i++)
                {
                    var value = line[i]["content"].ToString();
                    var boundingRegion = GetBoundingRegions(line[i]);
                    var position = i - 1;
                    questions.Add(position, new ImportQuestionAnalysisResult(position, value, boundingRegion));
                }
                
                result.Add(new ImportProductAnalysisResult(line[1]["content"].ToString(), questions));
            }
        }

        private static BoundingRegions GetBoundingRegions(JToken line)
        {
            // Only the first bounding region is used. Its polygon is a flat array of eight
            // numbers, read as x,y pairs for four corners.
            var polygon = (JArray)line["boundingRegions"].First["polygon"];

            // Decimals are rounded; values that fail to parse as numbers become 0 with no error.
            int x1 = ParseCoordinate(polygon[0]);
            int y1 = ParseCoordinate(polygon[1]);
            int x2 = ParseCoordinate(polygon[2]);
            int y2 = ParseCoordinate(polygon[3]);
            int x3 = ParseCoordinate(polygon[4]);
            int y3 = ParseCoordinate(polygon[5]);
            int x4 = ParseCoordinate(polygon[6]);
            int y4 = ParseCoordinate(polygon[7]);

            return new BoundingRegions(x1, y1, x2, y2, x3, y3, x4, y4);
        }

        private static int ParseCoordinate(JToken value)
        {
            double.TryParse(Convert.ToString(((JValue)value).Value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double coordinate);
            // Converting with the invariant culture keeps the decimal point as "."; Math.Round
            // rounds halves to even, so 12.6 gives 13 and 12.5 gives 12.
            return (int)Math.Round(coordinate);
        }

        private static bool ProductRowContainsLeastOneQuestion(List<JToken> line)
        {
            var columnCount = line.Count;
            // Requiring the second cell to be in column 1 rejects rows whose first column is
            // missing, and more than two cells means at least one question value.
            return columnCount > 2 && int.Parse(line[1]["columnIndex"].ToString()) == 1;
        }

        private static bool IsHeaderOfTable(List<JToken> line, int tableColumnCount, List<JToken> header)
        {
            return line.Count == tableColumnCount && header == null;
        }

        #endregion

        #region Private functions

        private async Task InitServiceConfigurationIfNeededAsync(CancellationToken cancellationToken)
        {
            await _configurationLock.WaitAsync(cancellationToken);
            try
            {
                // A caller that waited on the lock sees the configuration loaded by the one before
                // it. A failed load leaves the field null, so the next call tries again.
                if (_configuration == null)
                {
                    await SetServiceConfigurationAsync(cancellationToken);
                }
            }
            finally
            {
                _configurationLock.Release();
            }
        }

        private async Task SetServiceConfigurationAsync(CancellationToken cancellationToken)
        {
            using (var networkClient = await CreateClientAsync())
            {
                using (var responseMessage = await networkClient.GetAsync(CreateUrl(), cancellationToken).ConfigureAwait(false))
                {
                    using (var responseMessageSuccess = responseMessage.EnsureSuccessStatusCode())
                    {
                        var responseContentString = await responseMessageSuccess.ReadAsStringAsync();
                        JObject json = JObject.Parse(responseContentString);
                        // A missing JSON key gives a null value here rather than an error.
                        var key = json[KeyJsonKey]?.ToString(); 
                        var endpoint = json[EndpointJsonKey]?.ToString();
                        var locale = json[LocaleJsonKey]?.ToString();

                        _configuration = new OcrServiceConfiguration(key, endpoint, locale);
                    }
                }
            }
        }

        private string CreateUrl()
        {
            // Trailing slashes are trimmed so that a base path ending in "/" does not produce a
            // double slash before the service path.
            var applicationBaseUrl = ApplicationSessionContext.Instance.ServerBasePath.TrimEnd('/');
            return $"{applicationBaseUrl}/DocumentIntelligenceService/DocumentIntelligence/api/DocumentIntelligence";
        }

        private async Task<INetworkClient> CreateClientAsync()
        {
            // The session id of the local authentication token goes into the request header to
            // authorize the configuration request.
            var sessionId = (await new AuthenticationManager().GetLocalToken()).SessionId;

            var networkClient = ApplicationSessionContext.Instance.NetworkClientFactory.Create(null, null);
            networkClient.AddSessionIdToRequestHeader(sessionId.ToString());

            return networkClient;
        }

        private async Task<string> RepeatWhenServiceSessionExpiredAsync(System.Func<Task<string>> serviceFunc)
        {
            string result;
            try
            {
                result = await serviceFunc();
            }
            catch (RequestFailedException e)
            {
                // 401 means the cached key is no longer accepted. Clearing _configuration makes
                // the retried call go through InitServiceConfigurationIfNeededAsync and fetch new
                // values.
                if (e.Status == 401)
                {
                    await _configurationLock.WaitAsync();
                    try
                    {
                        _configuration = null;
                    }
                    finally
                    {
                        _configurationLock.Release();
                    }

                    // A single retry: any exception it raises, including another 401, goes to the
                    // caller.
                    result = await serviceFunc();
                }
                else
                {
                    throw;
                }
            }

            return result;
        }

        #endregion
    }
}
