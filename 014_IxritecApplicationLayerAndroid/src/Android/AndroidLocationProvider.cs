/*
 * Wraps Android's LocationManager to feed positions into the coordinate provider, either once from
 * the last known fix or continuously through a registered listener. Both paths choose the best
 * enabled provider using criteria built from the requested accuracy.
 */
using Android.App;
using Android.Locations;
using Android.OS;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Android.Android
{
    internal class AndroidLocationProvider : IAndroidLocationProvider 
    {
        private readonly LocationManager _locationManager;

        private AndroidLocationListener? _androidLocationListener;

        private readonly AndroidGeographicCoordinateProvider _androidGeographicCoordinateProvider;

        internal AndroidLocationProvider(AndroidGeographicCoordinateProvider androidGeographicCoordinateProvider)
        {
            _androidGeographicCoordinateProvider = androidGeographicCoordinateProvider;
            _locationManager = (LocationManager)Application.Context.GetSystemService(Application.LocationService);
        }

        public void RetrieveCurrentLocation(GeographicCoordinatesProviderAccuracy accuracy)
        {
            // If neither GPS nor network is enabled nothing is pushed, so the coordinate provider
            // keeps whatever position it had.
            if (_locationManager.IsProviderEnabled(LocationManager.GpsProvider) || _locationManager.IsProviderEnabled(LocationManager.NetworkProvider))
            {
                var provider = _locationManager.GetBestProvider(GetCriteria(accuracy), true);
                // The last known location may be stale or absent, and no fresh fix is requested
                // here.
                _androidGeographicCoordinateProvider.UpdatePosition(_locationManager.GetLastKnownLocation(provider));
            }
        }

        public void SetRequestLocationUpdates(GeographicCoordinatesProviderAccuracy accuracy)
        {
            // Removing the previous listener first keeps at most one listener registered when
            // updates are requested again.
            StopGeolocation();

            _androidLocationListener = new AndroidLocationListener(_androidGeographicCoordinateProvider);

            var provider = _locationManager.GetBestProvider(GetCriteria(accuracy), true);
            // Updates arrive on the main looper and are throttled by the provider's minimum time
            // and distance constants.
            _locationManager.RequestLocationUpdates(provider, AndroidGeographicCoordinateProvider.MinTimeMs, AndroidGeographicCoordinateProvider.MinDistanceM, _androidLocationListener, Looper.MainLooper);
        }

        public void StopGeolocation()
        {
            if (_androidLocationListener is not null)
            {
                _locationManager.RemoveUpdates(_androidLocationListener);
            }
        }

        private Criteria GetCriteria(GeographicCoordinatesProviderAccuracy accuracy)
        {
            // Only High maps to high accuracy; every other value falls back to medium, and power
            // use is always medium.
            return new Criteria
            {
                Accuracy = accuracy == GeographicCoordinatesProviderAccuracy.High ? Accuracy.High : Accuracy.Medium,
                PowerRequirement = Power.Medium
            };
        }
    }
}
