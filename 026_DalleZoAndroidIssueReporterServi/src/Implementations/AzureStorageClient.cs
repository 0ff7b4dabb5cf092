/*
 * Uploads package data to Azure block-blob storage, either as one PUT or as separate blocks that
 * are then committed. UploadBlockAsync generates and records an ID for each block, and
 * CommitBlocksAsync sends those IDs in upload order as a block list, so blocks must all be
 * uploaded before the commit. The connection string is treated as a URL that already has a query,
 * since parameters are appended with an ampersand. The shared HttpClient is created on first
 * upload and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using DalleZo.IssueReporter.Contract;
using DalleZo.IssueReporter.Core.StorageServices;

namespace DalleZo.AndroidIssueReporterService.Implementations
{
    public class AzureStorageClient : IAzureStorageClient
    {
        private readonly StorageConnectionData _storageConnectionData;
        /// <summary>
        /// Block IDs in upload order; the commit uses this order to assemble the blob.
        /// </summary>
        private readonly List<string> _blockIds;
        private HttpClient _httpClient;

        public AzureStorageClient(StorageConnectionData storageConnectionData)
        {
            _storageConnectionData = storageConnectionData;
            _blockIds = new List<string>();
        }

        public void Dispose()
        {
            if (_httpClient != null)
            {
                _httpClient.Dispose();
                _httpClient = null;
            }
        }

        public async Task UploadAsync(Stream packageStream)
        {
            await UploadData(_storageConnectionData.ConnectionString, packageStream);
        }

        public async Task UploadBlockAsync(Stream subStream)
        {
            var url = CreateUploadBlockConnectionString(_storageConnectionData.ConnectionString);
            await UploadData(url, subStream);
        }

        /// <summary>
        /// The block list is sent with a separate, short-lived HttpClient, so it doesn't carry the
        /// blob-type header.
        /// </summary>
        public async Task CommitBlocksAsync()
        {
            using var networkClient = new HttpClient();
            var blockList = new XElement("BlockList",
                from id in _blockIds
                select new XElement("Latest", id)
            );

            // The list is cleared before the PUT, so it starts empty for the next upload even if
            // the commit fails.
            _blockIds.Clear();

            var url = CreateCommitUploadBlocksConnectionString(_storageConnectionData.ConnectionString);
            var data = new StringContent(blockList.ToString(), Encoding.UTF8, "application/xml");
            using var response = await networkClient.PutAsync(url, data);

            response.EnsureSuccessStatusCode();
        }

        private string CreateUploadBlockConnectionString(string connectionString)
        {
            var id = Guid.NewGuid().ToString();
            // A GUID string is always 36 characters, so every encoded ID is 48 Base64 characters,
            // and all IDs in one blob have the same length.
            var encodedId = Convert.ToBase64String(Encoding.UTF8.GetBytes(id));
            _blockIds.Add(encodedId);

            return connectionString + string.Format("&comp=block&blockid={0}", encodedId);
        }

        private string CreateCommitUploadBlocksConnectionString(string connectionString)
        {
            return connectionString + "&comp=blocklist";
        }

        private async Task UploadData(string url, Stream packageStream)
        {
            if (_httpClient == null)
            {
                _httpClient = new HttpClient();
                _httpClient.DefaultRequestHeaders.Add("x-ms-blob-type", "BlockBlob");
            }

            // Setting ContentLength from the stream's Length needs a stream that can report its
            // length.
            var streamContent = new StreamContent(packageStream) { Headers = { ContentLength = packageStream.Length } };
            using var response = await _httpClient.PutAsync(url, streamContent);

            response.EnsureSuccessStatusCode();
        }
    }
}
