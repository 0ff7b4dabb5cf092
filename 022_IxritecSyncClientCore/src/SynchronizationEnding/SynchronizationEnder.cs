/*
 * Ends a sync session by sending a DELETE to the acknowledgement URI, which carries the session id
 * and result type. It checks the response status and blocks until the call completes, with the
 * run's cancellation token passed along.
 */
using System;
using Ixritec.Sync.Client.Core.HttpCommunication;
using Ixritec.Sync.Client.Core.SynchronizationEnding.UriCreating;
using Ixritec.Sync.Contract;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.Sync.Client.Core.SynchronizationEnding
{
    public class SynchronizationEnder : ISynchronizationEnder
    {
        private readonly IAckUriCreator ackUriCreator;
        private readonly IHttpCommunication httpCommunication;


        public SynchronizationEnder(IAckUriCreator ackUriCreator,
            IHttpCommunication httpCommunication)
        {
            this.ackUriCreator = ackUriCreator;
            this.httpCommunication = httpCommunication;
        }

        public void End(string sessionId, SyncInfo syncInfo, SyncResultType syncResultType)
        {
            // Guid.Parse throws on null or malformed input before any request is made.
            var sessionIdGuid = Guid.Parse(sessionId);
            string requestUri = ackUriCreator.Create(syncInfo.ServerUri, sessionIdGuid, syncResultType);
            var httpRequestData = new HttpRequestData(requestUri, syncInfo.ServerCredential, syncInfo.Certificate);

            // The same URI serves as both the client's target and the DELETE address.
            using (INetworkClient networkClient = httpCommunication.CreateNetworkClient(httpRequestData))
            {
                using (IHttpResponseMessage httpResponseMessage =
                    networkClient.DeleteAsync(requestUri, syncInfo.CancellationTokenSource.Token).Result)
                {
                    httpResponseMessage.EnsureSuccessStatusCode();
                }
            }
        }
    }
}
