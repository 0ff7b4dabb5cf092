/*
 * Fetches storage connection data from the storage manager service. It sends a GET with the
 * session id in a request header to a URL built from the base URL, object type and permission
 * string, then deserializes the response into a StorageConnectionResult. A non-success status
 * makes EnsureSuccessStatusCode fail, and nothing here catches that, so errors reach the caller
 * unwrapped. BlobDir calls this with permission "w" and object type "DIR".
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.StorageManager.Contract;

namespace DalleZo.BlobSynchronization.Core
{
    public class BlobStorageUrlProvider : IBlobStorageUrlProvider
    {
        /// <summary>
        /// Slot {0} takes the trimmed base URL, and {1} takes the path and query built by
        /// CreateUrl.
        /// </summary>
        private const string StorageManagerServiceUrlPattern = "{0}/WebConsole/Addons/StorageManagerService/StorageManagerService.svc{1}";

        private readonly INetworkClientFactory _networkClientFactory;

        public BlobStorageUrlProvider(INetworkClientFactory networkClientFactory)
        {
            _networkClientFactory = networkClientFactory;
        }

        public async Task<StorageConnectionResult> GetBlobStorageServiceUrlAsync(
            Guid sessionId,
            string url,
            NetworkCommunicationParams networkCommunicationParams,
            CancellationToken cancellationToken,
            string permissionString,
            string objectType = "Blob")
        {
            var serializer = new NetworkDataSerializer();

            using (var networkClient = _networkClientFactory.Create(networkCommunicationParams.Certificate, networkCommunicationParams.ServerCredential))
            {
                // The session id goes in a header rather than in the URL.
                networkClient.AddSessionIdToRequestHeader(sessionId.ToString());

                using (var httpResponseMessage = await networkClient.GetAsync(CreateUrl(url, objectType, permissionString), cancellationToken).ConfigureAwait(false))
                using (var responseMessage = httpResponseMessage.EnsureSuccessStatusCode())
                using (var responseStream = await responseMessage.AsStreamForReadAsync().ConfigureAwait(false))
                {
                    return serializer.Deserialize<StorageConnectionResult>(responseStream);
                }
            }
        }

        /// <summary>
        /// All trailing slashes are trimmed first to avoid a double slash. Base "srv/" with "DIR"
        /// and "w" gives
        /// "srv/WebConsole/Addons/StorageManagerService/StorageManagerService.svc/StorageConnection_v2?objectType=DIR&amp;permissions=w".
        /// Neither query value is escaped.
        /// </summary>
        private string CreateUrl(string baseUrl, string objectType, string permissionString)
        {
            baseUrl = baseUrl.TrimEnd('/');

            return string.Format(
                StorageManagerServiceUrlPattern,
                baseUrl,
                string.Format("{0}{1}{2}{3}{4}{5}", "/StorageConnection_v2?", "objectType=", objectType, "&", "permissions=", permissionString));
        }
    }
}
