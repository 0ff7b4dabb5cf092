// Stand-in for Android.Locations and Google Play location services: the host has no GPS; a fixed position can be given in the setting ANDROID_HOST_LOCATION ("latitude,longitude"), otherwise the providers are off. Play services are reported missing.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.OS;

namespace Android.Locations
{
    public enum Accuracy
    {
        NoRequirement = 0,
        Fine = 1,
        Coarse = 2,
        Low = 1,
        Medium = 2,
        High = 3,
    }

    public enum Power
    {
        NoRequirement = 0,
        Low = 1,
        Medium = 2,
        High = 3,
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }

        public Power PowerRequirement { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; private set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public float Accuracy { get; set; }

        public long Time { get; set; }

        /// <summary>
        /// The position from ANDROID_HOST_LOCATION, or null.
        /// </summary>
        internal static Location FromSetting(string provider)
        {
            string value = Environment.GetEnvironmentVariable("ANDROID_HOST_LOCATION");
            string[] parts = value?.Split(',');
            if (parts == null || parts.Length != 2)
            {
                return null;
            }

            return new Location(provider)
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                Accuracy = 10,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };
        }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);

        void OnProviderDisabled(string provider);

        void OnProviderEnabled(string provider);

        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        public bool IsProviderEnabled(string provider)
        {
            return Location.FromSetting(provider) != null;
        }

        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            // The criteria are ignored here, whereas Android chooses a provider that meets them:
            // the answer is always "gps", or null when only enabled providers are asked for and no
            // position is set.
            return !enabledOnly || IsProviderEnabled(GpsProvider) ? GpsProvider : null;
        }

        public Location GetLastKnownLocation(string provider)
        {
            return Location.FromSetting(provider);
        }

        /// <summary>
        /// The fixed position is reported once, on the looper.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener, Looper looper)
        {
            Location location = Location.FromSetting(provider);
            if (location != null)
            {
                looper.Post(() => listener.OnLocationChanged(location));
            }
        }

        /// <summary>
        /// An empty body: on Android this stops the listener's updates. Here nothing is left to
        /// stop, since a request posts its one position and keeps no listener.
        /// </summary>
        public void RemoveUpdates(ILocationListener listener)
        {
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Android.Content.Context context)
        {
            return ConnectionResult.ServiceMissing;
        }
    }
}

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result, bool isSuccessful)
        {
            Result = result;
            IsSuccessful = isSuccessful;
        }

        public bool IsComplete
        {
            // Every task in this stub is complete from the moment it is made, whereas a Play
            // services task can still be pending and finishes later.
            get { return true; }
        }

        public bool IsSuccessful { get; private set; }

        public Java.Lang.Object Result { get; private set; }
    }
}

namespace Android.Gms.Location
{
    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public const int PriorityBalancedPowerAccuracy = 102;

        public int Priority { get; private set; }

        public LocationRequest SetPriority(int priority)
        {
            Priority = priority;
            return this;
        }

        /// <summary>
        /// The interval is ignored here, as is the displacement below. Only the priority is kept,
        /// and the fused client posts the fixed position just once, whatever these are set to.
        /// </summary>
        public LocationRequest SetInterval(long millis)
        {
            return this;
        }

        public LocationRequest SetSmallestDisplacement(float meters)
        {
            return this;
        }
    }

    public class LocationAvailability : Java.Lang.Object
    {
        public bool IsLocationAvailable { get; internal set; }
    }

    public class LocationResult : Java.Lang.Object
    {
        internal LocationResult(IList<Android.Locations.Location> locations)
        {
            Locations = locations;
        }

        public IList<Android.Locations.Location> Locations { get; private set; }
    }

    public abstract class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationAvailability(LocationAvailability locationAvailability)
        {
        }

        public virtual void OnLocationResult(LocationResult result)
        {
        }
    }

    public class FusedLocationProviderClient : Java.Lang.Object
    {
        public Android.Gms.Tasks.Task GetCurrentLocation(int priority, Java.Lang.Object cancellationToken)
        {
            Android.Locations.Location location = Android.Locations.Location.FromSetting("fused");
            return new Android.Gms.Tasks.Task(location, location != null);
        }

        public Android.Gms.Tasks.Task RequestLocationUpdates(LocationRequest request, LocationCallback callback, Looper looper)
        {
            Android.Locations.Location location = Android.Locations.Location.FromSetting("fused");
            if (location != null)
            {
                looper.Post(() => callback.OnLocationResult(new LocationResult(new List<Android.Locations.Location> { location })));
            }

            return new Android.Gms.Tasks.Task(null, true);
        }

        public Android.Gms.Tasks.Task RemoveLocationUpdates(LocationCallback callback)
        {
            return new Android.Gms.Tasks.Task(null, true);
        }
    }

    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Android.Content.Context context)
        {
            return new FusedLocationProviderClient();
        }
    }
}
