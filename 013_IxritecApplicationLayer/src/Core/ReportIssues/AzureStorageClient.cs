/*
 * Uploads issue packages to Azure Blob Storage, either whole with UploadAsync or in pieces. Each
 * UploadBlockAsync sends one block under a fresh block id and records that id. CommitBlocksAsync
 * then PUTs the recorded ids as a BlockList XML body, so the service joins the blocks in upload
 * order. The id list is state shared between these calls, so the same instance that uploaded the
 * blocks must commit them. Uploads reuse one lazily created network client, which Dispose
 * releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.IssueReporter.Contract;
using DalleZo.IssueReporter.Core.StorageServices;

// ReSharper disable once CheckNamespace
namespace Ixritec.ApplicationLayer.Core.ReportIssues
{
    internal class AzureStorageClient : IAzureStorageClient
    {
        private readonly StorageConnectionData _storageConnectionData;
        /// <summary>
        /// Base64 block ids in the order their uploads were started; each commit empties it.
        /// </summary>
        private readonly List<string> _blockIds;
        private INetworkClient _networkClient;

        internal AzureStorageClient(StorageConnectionData storageConnectionData)
        {
            _storageConnectionData = storageConnectionData;
            _blockIds = new List<string>();
        }

        public void Dispose()
        {
            if (_networkClient == null)
                return;

            _networkClient.Dispose();
            _networkClient = null;
        }

        public async Task UploadAsync(Stream packageStream)
        {
            await UploadData(_storageConnectionData.ConnectionString, packageStream);
        }

        public async Task UploadBlockAsync(Stream subStream)
        {
            var connectionString = CreateUploadBlockConnectionString(_storageConnectionData.ConnectionString);
            await UploadData(connectionString, subStream);
        }

        public async Task CommitBlocksAsync()
        {
            // A separate short-lived client is used here, so the commit PUT does not carry the
            // x-ms-blob-type default header.
            using (var networkClient = ApplicationSessionContext.Instance.NetworkClientFactory.Create())
            {
                var blocksXmlElement = new XElement("BlockList", _blockIds.Select(id => new XElement("Latest", id)));
                // Cleared before the request is sent, so the next series of UploadBlockAsync calls
                // starts an empty list whether or not this commit succeeds.
                _blockIds.Clear();

                using (var stream = GenerateStreamFromString(blocksXmlElement.ToString()))
                {
                    var commitConnectionString = CreateCommitUploadBlocksConnectionString(_storageConnectionData.ConnectionString);
                    NetworkClientStreamContent content = new NetworkClientStreamContent(stream) {ContentType = "application/xml"};

                    using (var response = await networkClient.PutAsync(commitConnectionString, content))
                    {
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
        }

        private string CreateUploadBlockConnectionString(string connectionString)
        {
            var blockId = Guid.NewGuid().ToString();
            // Azure needs base64 block ids of equal length within one blob. A GUID string is
            // always 36 characters, so every encoded id is 48 characters. The id is recorded
            // before its block is sent.
            var encodedBlockId = Convert.ToBase64String(Encoding.UTF8.GetBytes(blockId));
            _blockIds.Add(encodedBlockId);
            // The leading '&' assumes ConnectionString already ends in a query string.
            return connectionString + $"&comp=block&blockid={encodedBlockId}";
        }

        private string CreateCommitUploadBlocksConnectionString(string connectionString)
        {
            return connectionString + "&comp=blocklist";
        }

        private static MemoryStream GenerateStreamFromString(string value)
        {
            // A null value yields an empty stream rather than an exception.
            return new MemoryStream(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        private async Task UploadData(string url, Stream packageStream)
        {
            if (_networkClient == null)
            {
                _networkClient = ApplicationSessionContext.Instance.NetworkClientFactory.Create();
                // Added once as a default header. Azure needs it on a whole-blob PUT, and it is
                // also sent with every block PUT from this client.
                _networkClient.AddDefaultRequestHeader("x-ms-blob-type", "BlockBlob");
            }

            using (var response = await _networkClient.PutAsync(url, new NetworkClientStreamContent(packageStream)))
            {
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
