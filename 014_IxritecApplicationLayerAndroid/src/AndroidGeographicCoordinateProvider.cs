/*
 * Caches the device's latest GPS fix and hands it out on request. On construction, one backend is
 * chosen: the Google Play Services provider if available, otherwise the platform provider. The
 * backend pushes fixes in through UpdatePosition, and a fix expires after one hour.
 * GetCurrentCoordinates only re-registers updates when the requested accuracy changes, and asks
 * for a new fix when the accuracy changes or the cache is missing or stale. Losing location
 * permission clears both the cache and the remembered accuracy.
 */
using System;
using Android.Locations;
using Ixritec.ApplicationLayer.Android.Android;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Android
{
	public class AndroidGeographicCoordinateProvider : IGeographicCoordinatesProvider
	{
    internal const long MinTimeMs = 36000;
    internal const long MinDistanceM = 100;
    /// <summary>
    /// One hour: a fix stored at 10:00 counts as expired after 11:00.
    /// </summary>
    internal const double MaxAgeInHours = 1;

    private IAndroidLocationProvider _androidLocationProvider;
    private DateTimeOffset _recentlyAcquiredGpsCoordinatesExpirationTime;
	  private GeographicCoordinates _recentlyAcquiredGpsCoordinates;
		/// <summary>
		/// Null means no accuracy is registered, so the first request at any accuracy compares
		/// unequal and registers updates.
		/// </summary>
		private GeographicCoordinatesProviderAccuracy? _actualGeographicCoordinatesProviderAccuracy = null;
    private bool _isLocationExpired = true;

		public AndroidGeographicCoordinateProvider()
		{
			SetLocationProvider();
		}

    public GeographicCoordinates GetCurrentCoordinates(GeographicCoordinatesProviderAccuracy accuracy)
    {
      if (AndroidPermissionHelper.HasLocationPermission())
      {
        if (_actualGeographicCoordinatesProviderAccuracy != accuracy)
        {
          _androidLocationProvider.SetRequestLocationUpdates(accuracy);
        }
        // The value returned below is still the cached one; a new fix reaches the cache only
        // through UpdatePosition.
        if (_actualGeographicCoordinatesProviderAccuracy != accuracy || IsLocationUnknownOrExpired())
        {
          _androidLocationProvider.RetrieveCurrentLocation(accuracy);
        }
        _actualGeographicCoordinatesProviderAccuracy = accuracy;
      }
      else
      {
        _recentlyAcquiredGpsCoordinates = null;
        _actualGeographicCoordinatesProviderAccuracy = null;
      }

      return _recentlyAcquiredGpsCoordinates;
    }

    public void StopGeolocation()
    {
      _androidLocationProvider.StopGeolocation();
    }

    /// <summary>
    /// Unlike GetCurrentCoordinates, this registers updates even when the accuracy is unchanged,
    /// and it swallows any exception.
    /// </summary>
    public void TrySetRequestLocationUpdates(GeographicCoordinatesProviderAccuracy accuracy)
    {
      try
      {
        if (AndroidPermissionHelper.HasLocationPermission())
        {
          _androidLocationProvider.SetRequestLocationUpdates(accuracy);
          _actualGeographicCoordinatesProviderAccuracy = accuracy;
        }
        else
        {
          _recentlyAcquiredGpsCoordinates = null;
          _actualGeographicCoordinatesProviderAccuracy = null;
        }
      }
      catch
      {
      }
    }

    internal void UpdatePosition(Location position)
    {
      if (position == null)
      {
        _recentlyAcquiredGpsCoordinates = null;
        // The timestamp is moved into the past, so the fix reads as expired even apart from the
        // null check.
        _recentlyAcquiredGpsCoordinatesExpirationTime = DateTimeOffset.Now.Subtract(TimeSpan.FromMinutes(1));
      }
      else
      {
        _recentlyAcquiredGpsCoordinatesExpirationTime = DateTimeOffset.Now.Add(TimeSpan.FromHours(MaxAgeInHours));
        _recentlyAcquiredGpsCoordinates = new GeographicCoordinates(position.Latitude, position.Longitude, position.Accuracy);
      }

      CheckGpsLifetime();
    }

    private bool IsLocationUnknownOrExpired()
    {
      CheckGpsLifetime();

      return _isLocationExpired;
    }

    private void CheckGpsLifetime()
    {
      if (_recentlyAcquiredGpsCoordinates == null)
      {
        _isLocationExpired = true;
        return;
      }

      // Expired only when the current time is strictly after the expiration instant.
      _isLocationExpired = DateTimeOffset.Now.CompareTo(_recentlyAcquiredGpsCoordinatesExpirationTime) > 0;
    }

    private void SetLocationProvider()
    {
      // The check runs only once, from the constructor; a later change in availability does not
      // switch providers.
      int checkValue = global::Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(global::Android.App.Application.Context);
      
      if (checkValue == global::Android.Gms.Common.ConnectionResult.Success)//проверка на наличие google play сервисов
      {
        _androidLocationProvider = new AndroidGoogleLocationProvider(this);
      }
      else
      {
        _androidLocationProvider = new AndroidLocationProvider(this);
      }
    }
  }
}
