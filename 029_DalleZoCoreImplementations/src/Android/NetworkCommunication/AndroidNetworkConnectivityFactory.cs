/*
 * Creates a new connectivity monitor per call, each registering its own broadcast receiver until
 * disposed.
 */
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace DalleZo.Core.Implementations.Android.NetworkCommunication
{
	public class AndroidNetworkConnectivityFactory : INetworkConnectivityFactory
	{
		public INetworkConnectivity Create()
		{
			return new AndroidNetworkConnectivity();
		}
	}
}
