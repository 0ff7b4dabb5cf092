/*
 * Uploads one package file to the sync server for a session. The upload address carries the
 * session id and the file length. The client is created with the server credential and
 * certificate. The file is sent as chunked octet-stream content, with a PackageId header only when
 * a package id is given.
 */
using System;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Ixritec.Sync.Client.Core.HttpCommunication;
using Ixritec.Sync.Client.Core.Uploading.FileSending.UriCreating;

namespace Ixritec.Sync.Client.Core.Uploading.FileSending
{
    public class UploadFileSender : IUploadFileSender
    {
        private readonly IHttpCommunication httpCommunication;
        private readonly IUploadUriCreator uploadUriCreator;

        public UploadFileSender(IUploadUriCreator uploadUriCreator, IHttpCommunication httpCommunication)
        {
            this.uploadUriCreator = uploadUriCreator;
            this.httpCommunication = httpCommunication;
        }

        public void Send(IUploadFile uploadFile, SyncInfo syncInfo, Guid sessionId, Guid? packageId)
        {
            var uri = uploadUriCreator.Create(syncInfo.ServerUri, sessionId, (int)uploadFile.Length);
            var httpRequestData = new HttpRequestData(uri, syncInfo.ServerCredential, syncInfo.Certificate);
            using (var networkClient = httpCommunication.CreateNetworkClient(httpRequestData))
            {
                var content = new NetworkClientChunkedDataContent(uploadFile)
                {
                    ContentType = "application/octet-stream"
                };

                if (packageId.HasValue)
                {
                    networkClient.AddDefaultRequestHeader("PackageId", packageId.Value.ToString());
                }
                
                // Result blocks until the post finishes. The reply's status is then checked, and
                // the using blocks dispose both the response and the client.
                using (var response = networkClient.PostAsync(uri, content, syncInfo.CancellationTokenSource.Token).Result)
                {
                    response.EnsureSuccessStatusCode();
                }
            }
        }
    }
}
