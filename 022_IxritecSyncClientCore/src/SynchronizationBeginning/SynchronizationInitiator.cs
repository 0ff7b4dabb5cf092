/*
 * Starts a sync session. It builds the begin request and its URI, wraps them with the credentials,
 * serializes the request into memory, POSTs it, checks the status and deserializes the server's
 * reply. Every step blocks on the asynchronous calls, so failures surface as AggregateException
 * from Result. The run's cancellation token goes with the POST. The client, buffer, response and
 * response stream are disposed in reverse order of creation.
 */
using System;
using System.IO;
using Ixritec.Sync.Client.Core.HttpCommunication;
using Ixritec.Sync.Client.Core.SynchronizationBeginning.RequestCreating;
using Ixritec.Sync.Client.Core.SynchronizationBeginning.UriCreating;
using Ixritec.Sync.Contract;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.Sync.Client.Core.SynchronizationBeginning
{
    public class SynchronizationInitiator : ISynchronizationInitiator
    {
        private readonly IBeginSynchronizationRequestFactory requestFactory;
        private readonly IBeginSynchronizationUriCreator uriCreator;
        private readonly IHttpCommunication httpCommunication;

        public SynchronizationInitiator(IBeginSynchronizationRequestFactory requestFactory,
             IBeginSynchronizationUriCreator uriCreator, IHttpCommunication httpCommunication)
        {
            this.requestFactory = requestFactory;
            this.uriCreator = uriCreator;
            this.httpCommunication = httpCommunication;
        }

        public BeginSynchronizationResponse Initiate(SyncInfo syncInfo, Guid? sessionId)
        {
            BeginSynchronizationRequest request = requestFactory.Create(syncInfo, sessionId);
            string uri = uriCreator.CreateUri(syncInfo.ServerUri);
            var httpChannelData = new HttpRequestData(uri, syncInfo.ServerCredential, syncInfo.Certificate);
            var networkDataSerializer = new NetworkDataSerializer();
            BeginSynchronizationResponse results;

            using (INetworkClient networkClient = httpCommunication.CreateNetworkClient(httpChannelData))
            {
                using (var dataStream = new MemoryStream())
                {
                    networkDataSerializer.Serialize(dataStream, request);

                    var networkClientContent = new NetworkClientStreamContent(dataStream);
                    // Serializing leaves the stream position at the end. Rewinding makes the
                    // content readable from the first byte when it is posted.
                    dataStream.Seek(0, SeekOrigin.Begin);

                    // Marks the body as XML for the server.
                    networkClientContent.ContentType = "text/xml";
                    using (
                        IHttpResponseMessage httpResponseMessage =
                            networkClient.PostAsync(httpChannelData.Address, networkClientContent,
                                syncInfo.CancellationTokenSource.Token).Result)
                    {
                        // Checks the status before any attempt to read the body as a response.
                        httpResponseMessage.EnsureSuccessStatusCode();
                        using (Stream stream = httpResponseMessage.AsStreamForReadAsync().Result)
                        {
                            results = networkDataSerializer.Deserialize<BeginSynchronizationResponse>(stream);
                        }
                    }
                }
            }

            return results;
        }
    }
}
