/*
 * Listens to LocationManager updates and forwards every changed location to the coordinate
 * provider; provider enable, disable and status events are ignored.
 */
#nullable enable
using Android.Locations;
using Android.OS;

namespace Ixritec.ApplicationLayer.Android.Android
{
    /// <summary>
    /// Deriving from Java.Lang.Object lets this class be handed to Android as a Java listener
    /// implementation.
    /// </summary>
    internal class AndroidLocationListener : Java.Lang.Object, ILocationListener
    {
        private readonly AndroidGeographicCoordinateProvider _androidGeographicCoordinateProvider;

        internal AndroidLocationListener(AndroidGeographicCoordinateProvider androidGeographicCoordinateProvider)
        {
            _androidGeographicCoordinateProvider = androidGeographicCoordinateProvider;
        }
            
        public void OnLocationChanged(Location location)
        {
            _androidGeographicCoordinateProvider.UpdatePosition(location);
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
        }
    }
}
