/*
 * Gets device positions from the fused location provider client and passes each one to the shared
 * AndroidGeographicCoordinateProvider through UpdatePosition. RetrieveCurrentLocation fetches a
 * single fix and waits for it. SetRequestLocationUpdates registers a callback for periodic
 * updates, and StopGeolocation removes it.
 */
using Android.Gms.Location;
using Android.Locations;
using Android.OS;
using System.Runtime.CompilerServices;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Android.Android
{
    class AndroidGoogleLocationProvider : IAndroidLocationProvider
    {
        private AndroidGeographicCoordinateProvider _androidGeographicCoordinateProvider;
        private readonly FusedLocationProviderClient _fusedLocationProviderClient;

        private readonly LocationManager _locationManager;

        private AndroidLocationCallback _androidLocationCallback;

        internal AndroidGoogleLocationProvider(AndroidGeographicCoordinateProvider androidGeographicCoordinateProvider)
        {
            _androidGeographicCoordinateProvider = androidGeographicCoordinateProvider;

            _fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(global::Android.App.Application.Context);
            _locationManager = (LocationManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.LocationService);
        }

        public void RetrieveCurrentLocation(GeographicCoordinatesProviderAccuracy accuracy)
        {
            // Nothing is requested, and no position is passed on, unless the GPS provider or the
            // network provider is enabled.
            if (_locationManager.IsProviderEnabled(LocationManager.GpsProvider) || _locationManager.IsProviderEnabled(LocationManager.NetworkProvider))
            {
                var task = _fusedLocationProviderClient.GetCurrentLocation(accuracy == GeographicCoordinatesProviderAccuracy.High ? LocationRequest.PriorityHighAccuracy : LocationRequest.PriorityBalancedPowerAccuracy, null);

                // Blocks the calling thread, polling every 10 ms, until the task completes. A
                // failed task passes nothing on.
                while (!task.IsComplete)
                {
                    System.Threading.Tasks.Task.Delay(10).Wait();
                }

                if (task.IsSuccessful)
                {
                    // The result is cast with as, so a result that is not a Location reaches
                    // UpdatePosition as null.
                    _androidGeographicCoordinateProvider.UpdatePosition(task.Result as Location);
                }
            }
        }

        public void SetRequestLocationUpdates(GeographicCoordinatesProviderAccuracy accuracy)
        {
            // Removes any earlier callback first, so only one callback receives updates at a time.
            StopGeolocation();

            _androidLocationCallback = new AndroidLocationCallback(_androidGeographicCoordinateProvider);

            var request = new LocationRequest()
            .SetPriority(accuracy == GeographicCoordinatesProviderAccuracy.High ? LocationRequest.PriorityHighAccuracy : LocationRequest.PriorityBalancedPowerAccuracy)
            .SetInterval(AndroidGeographicCoordinateProvider.MinTimeMs) //36 seconds
            .SetSmallestDisplacement(AndroidGeographicCoordinateProvider.MinDistanceM); // 100 meters

            // Callbacks are delivered on the main thread's looper.
            _fusedLocationProviderClient.RequestLocationUpdates(request, _androidLocationCallback, Looper.MainLooper);
        }


        public void StopGeolocation()
        {
            // Does nothing when no updates were ever requested.
            if (_androidLocationCallback != null)
            {
                _fusedLocationProviderClient.RemoveLocationUpdates(_androidLocationCallback);
            }
        }
    }
}
