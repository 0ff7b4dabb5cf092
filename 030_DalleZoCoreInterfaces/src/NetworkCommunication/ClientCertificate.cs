/*
 * Abstract client certificate identified only by its Alias, as accepted by INetworkClientFactory.
 */
namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public abstract class ClientCertificate
    {
        public abstract string Alias { get; }
    }
}
