/*
 * Contract for assembling network parameters from an address, optional user credentials,
 * basic-auth values and a certificate alias.
 */
namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Params
{
    public interface INetworkParamsFactory
    {
        NetworkParams Create(
            string address,
            IUserCredentials userCredentials,
            string basicAuthLogin,
            string basicAuthPassword,
            string clientCertificateAlias);
    }
}
