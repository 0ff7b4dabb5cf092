/*
 * Creates an INetworkClient, optionally with a client certificate and server credentials.
 */
namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public interface INetworkClientFactory
    {
        INetworkClient Create(ClientCertificate certificate = null, ServerCredential serverCredential = null);
    }
}
