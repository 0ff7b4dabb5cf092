/*
 * Uploads one issue package to Amazon S3 with a single HTTP PUT to the URL held in the connection
 * data's ConnectionString. The network client is built on the first upload, tagged with the S3
 * server-side encryption header, reused by later uploads, and released by Dispose.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.IssueReporter.Contract;
using DalleZo.IssueReporter.Core.StorageServices;

// ReSharper disable once CheckNamespace
namespace Ixritec.ApplicationLayer.Core.ReportIssues
{
    internal class AmazonStorageClient : IAmazonStorageClient
    {
        private readonly StorageConnectionData _storageConnectionData;
        /// <summary>
        /// Created lazily by UploadAsync; it is null before the first upload and again after
        /// Dispose, so an upload after Dispose builds a fresh client.
        /// </summary>
        private INetworkClient _networkClient;

        internal AmazonStorageClient(StorageConnectionData storageConnectionData)
        {
            _storageConnectionData = storageConnectionData;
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
            if (_networkClient == null)
            {
                _networkClient = ApplicationSessionContext.Instance.NetworkClientFactory.Create();
                // Set once as a default header, so every PUT from this client asks S3 for AES256
                // server-side encryption.
                _networkClient.AddDefaultRequestHeader("x-amz-server-side-encryption", "AES256");
            }

            using (var response = await _networkClient.PutAsync(_storageConnectionData.ConnectionString, new NetworkClientStreamContent(packageStream)))
            {
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
