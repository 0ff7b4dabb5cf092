/*
 * Receives fused location results from Google Play services and passes the first location of each
 * non-empty batch to the coordinate provider; empty results and availability changes are ignored.
 */
#nullable enable
using Android.Gms.Location;
using System.Linq;

namespace Ixritec.ApplicationLayer.Android.Android
{
    public class AndroidLocationCallback : LocationCallback
    {
        private readonly AndroidGeographicCoordinateProvider _androidGeographicCoordinateProvider;
        private global::Android.Locations.Location? _location;

        internal AndroidLocationCallback(AndroidGeographicCoordinateProvider androidGeographicCoordinateProvider)
        {
            _androidGeographicCoordinateProvider = androidGeographicCoordinateProvider;
        }

        public override void OnLocationAvailability(LocationAvailability locationAvailability)
        {
        }

        public override void OnLocationResult(LocationResult result)
        {
            if (result.Locations.Any())
            {
                // Only the first location in the batch is used and later entries are dropped.
                _location = result.Locations.First();

                _androidGeographicCoordinateProvider.UpdatePosition(_location);
            }
        }
    }
}
