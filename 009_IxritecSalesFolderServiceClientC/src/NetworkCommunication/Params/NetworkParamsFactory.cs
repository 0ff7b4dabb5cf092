/*
 * Copies its arguments into a new NetworkParams, passing nulls through unchanged.
 */
namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Params
{
    public class NetworkParamsFactory : INetworkParamsFactory
    {
        public NetworkParams Create(
            string address,
            IUserCredentials userCredentials,
            string basicAuthLogin,
            string basicAuthPassword,
            string clientCertificateAlias)
        {
            // Nulls are kept as given. The network layer then skips the session header, and skips
            // the credential when both auth values are empty.
            return new NetworkParams(address)
            {
                UserCredentials = userCredentials,
                BasicAuthLogin = basicAuthLogin,
                BasicAuthPassword = basicAuthPassword,
                ClientCertificateAlias = clientCertificateAlias
            };
        }
    }
}
