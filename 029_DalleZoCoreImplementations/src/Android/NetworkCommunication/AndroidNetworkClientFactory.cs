/*
 * Creates a separate network client per call, so each has its own connection, default headers and
 * TLS context cache.
 */
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace DalleZo.Core.Implementations.Android.NetworkCommunication
{
	public class AndroidNetworkClientFactory : INetworkClientFactory
	{
		public INetworkClient Create(ClientCertificate certificate, ServerCredential serverCredential)
		{
			return new AndroidNetworkClient(certificate, serverCredential);
		}
	}
}
