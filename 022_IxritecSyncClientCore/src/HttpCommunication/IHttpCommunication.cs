/*
 * Contract that creates a network client from HttpRequestData, which holds the URI, the credential
 * and the certificate.
 */
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.Sync.Client.Core.HttpCommunication
{
    public interface IHttpCommunication
    {
        INetworkClient CreateNetworkClient(HttpRequestData httpRequestData);
    }
}
