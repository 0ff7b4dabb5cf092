namespace Ixritec.ApplicationLayer.Core
{
    /// <summary>
    /// Asks the platform's network connectivity once, on each call.
    /// </summary>
    internal static class NetworkConnectivityRepository
    {
        internal static bool GetIsNetworkAvailable()
        {
            using (var connectivity = ApplicationSessionContext.Instance.NetworkConnectivityFactory.Create())
            {
                return connectivity.GetIsNetworkAvailable();
            }
        }
    }
}
