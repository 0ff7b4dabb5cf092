/*
 * Connection states; Unavailable and NotReachable are aliases that hold Disconnected's value.
 */
namespace DalleZo.Core.Implementations.Android.NetworkCommunication
{   
    public enum NetworkState
    {
        Unknown,
        ConnectedWifi,
        ConnectedData,
        Disconnected,
        Unavailable = Disconnected,
        NotReachable = Disconnected
    }
}
