namespace Ixritec.BusinessLayer.Infrastructure
{
    /// <summary>
    /// Service for determining the geographical coordinates of the device.
    /// </summary>
    public interface IGeographicCoordinatesProvider
    {
        /// <summary>
        /// Gets the geographical coordinates of the device.
        /// </summary>
        GeographicCoordinates GetCurrentCoordinates(GeographicCoordinatesProviderAccuracy accuracy);
        /// <summary>
        /// Ends geolocation started by GetCurrentCoordinates.
        /// </summary>
        void StopGeolocation();

    }
}
