/*
 * Cancels a sync session by posting an empty string body to a URI built from the server address
 * and the session id. The request uses the credential and certificate from SyncInfo. The post is
 * waited on synchronously through Result, and the client and response are disposed by their using
 * blocks. Every exception is caught and dropped, including the one EnsureSuccessStatusCode raises
 * for a non-success status, so Cancel returns normally whatever the outcome.
 */
using DalleZo.Core.Interfaces.NetworkCommunication;
using Ixritec.Sync.Client.Core.Canceling.UriCreating;
using Ixritec.Sync.Client.Core.HttpCommunication;

namespace Ixritec.Sync.Client.Core.Canceling
{
    public class Canceler : ICanceler
    {
        private readonly ICancelUriCreator _cancelUriCreator;
        private readonly IHttpCommunication _httpCommunication;

        public Canceler(ICancelUriCreator cancelUriCreator, IHttpCommunication httpCommunication)
        {
            _cancelUriCreator = cancelUriCreator;
            _httpCommunication = httpCommunication;
        }

        public void Cancel(System.Guid sessionId, SyncInfo syncInfo)
        {
            try
            {
                string requestUri = _cancelUriCreator.Create(syncInfo.ServerUri, sessionId);
                var httpRequestData = new HttpRequestData(requestUri, syncInfo.ServerCredential, syncInfo.Certificate);
                using (var networkClient = _httpCommunication.CreateNetworkClient(httpRequestData))
                {
                    var requestContent = new NetworkClientStringContent(string.Empty);
                    using (IHttpResponseMessage responseMessage = networkClient.PostAsync(requestUri, requestContent).Result)
                    {
                        responseMessage.EnsureSuccessStatusCode();
                    }
                }
            }
            catch
            {
            }
        }
    }
}
