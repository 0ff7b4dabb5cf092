/*
 * Supplies a new AndroidNetworkClient for each HTTP request; only the certificate and server
 * credential are taken from the request data to build it.
 */
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Ixritec.Sync.Client.Core.HttpCommunication;

namespace Ixritec.Sync.Client.MonoAndroid.HttpCommunication
{
    public class AndroidHttpCommunication : IHttpCommunication
    {
        public INetworkClient CreateNetworkClient(HttpRequestData httpRequestData)
        {
            return new AndroidNetworkClient(
		                        httpRequestData.Certificate,
		                        httpRequestData.ServerCredential);
        }
    }
}
