/*
 * Factory producing an INetworkConnectivity, a disposable status watcher.
 */
namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public interface INetworkConnectivityFactory
    {
        INetworkConnectivity Create();
    }
}
