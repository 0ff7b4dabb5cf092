/*
 * Uploads a whole package stream to Amazon storage with one HTTP PUT to the URL held in the
 * connection data. The client owns its HttpClient and frees it on Dispose.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using DalleZo.IssueReporter.Contract;
using DalleZo.IssueReporter.Core.StorageServices;

namespace DalleZo.AndroidIssueReporterService.Implementations
{
    public class AmazonStorageClient : IAmazonStorageClient
    {
        private readonly StorageConnectionData _storageConnectionData;
        private readonly HttpClient _httpClient;

        public AmazonStorageClient(StorageConnectionData storageConnectionData)
        {
            _storageConnectionData = storageConnectionData;
            _httpClient = new HttpClient();
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }

        public async Task UploadAsync(Stream packageStream)
        {
            // The connection string is used directly as the PUT target URL, and the stream is sent
            // as the request body.
            var streamContent = new StreamContent(packageStream);
            // This header asks the storage side to encrypt the stored object with AES-256.
            _httpClient.DefaultRequestHeaders.Add("x-amz-server-side-encryption", "AES256");
            var response = await _httpClient.PutAsync(_storageConnectionData.ConnectionString, streamContent);
            response.EnsureSuccessStatusCode();
        }
    }
}
