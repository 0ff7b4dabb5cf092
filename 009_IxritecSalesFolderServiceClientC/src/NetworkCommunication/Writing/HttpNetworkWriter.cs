/*
 * Uploads a chunked data source in a single POST and disposes its client when told the write is
 * finished.
 */
using Ixritec.SalesFolderService.Client.Core.ContentCopying;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Writing
{
    public class HttpNetworkWriter : INetworkWriter
    {
        readonly INetworkClient _networkClient;
        readonly string _address;

        public HttpNetworkWriter(INetworkClient networkClient, string address)
        {
            _networkClient = networkClient;
            _address = address;
        }

        public void Write(IChunkedDataSource chunkedDataSource)
        {
            using var result = _networkClient.PostAsync(_address, new NetworkClientChunkedDataContent(chunkedDataSource)).Result;
            result.EnsureSuccessStatusCode();
        }

        public void FinishWrite()
        {
            // After this the client is gone, so Write must come first and the writer cannot be
            // reused.
            _networkClient.Dispose();
        }
    }
}
