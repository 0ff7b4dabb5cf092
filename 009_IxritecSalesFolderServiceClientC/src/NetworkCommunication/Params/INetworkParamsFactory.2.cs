/*
 * Contract for building NetworkParams from an address, user credentials, a basic-auth login and
 * password, and a client certificate alias.
 */
namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Params
{
    /// <summary>
    /// Фабрика для NetworkParams
    /// </summary>
    public interface INetworkParamsFactory
    {
        NetworkParams Create(string address, IUserCredentials userCredentials, string basicAuthLogin, string basicAuthPassword, string clientCertificateAlias);
    }
}
