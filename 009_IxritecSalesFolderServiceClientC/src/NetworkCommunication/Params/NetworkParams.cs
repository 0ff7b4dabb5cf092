/*
 * Holds what a network request needs: a fixed address plus settable session credentials,
 * basic-auth values and a certificate alias, any of which may be null.
 */
namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Params
{
    public class NetworkParams
    {
        readonly string address;

        public NetworkParams(
            string address)
        {
            this.address = address;
        }

        public string Address => address;
        public IUserCredentials UserCredentials { get; set; }
        public string BasicAuthLogin { get; set; }
        public string BasicAuthPassword { get; set; }
        public string ClientCertificateAlias { get; set; }
    }
}
