namespace Ixritec.BusinessLayer.Infrastructure
{
    /// <summary>
    /// High raises battery use and may lose signal indoors.
    /// </summary>
    public enum GeographicCoordinatesProviderAccuracy
    {
        /// <summary>
        /// Default setting for geolocation position accuracy. 
        /// </summary>
        Default = 0,
        /// <summary>
        /// Improved accuracy. Also increase the battery usage and signal lost in buildings
        /// </summary>
        High = 1,
        HighAccuracy = High,
        LowAccuracy = Default,
    }
}
