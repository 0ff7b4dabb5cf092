using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Android.Android
{
    /// <summary>
    /// A source of positions (Google fused location or the platform location manager) that
    /// reports to the coordinate provider.
    /// </summary>
    internal interface IAndroidLocationProvider
    {
        void RetrieveCurrentLocation(GeographicCoordinatesProviderAccuracy accuracy);

        void SetRequestLocationUpdates(GeographicCoordinatesProviderAccuracy accuracy);

        void StopGeolocation();
    }
}
