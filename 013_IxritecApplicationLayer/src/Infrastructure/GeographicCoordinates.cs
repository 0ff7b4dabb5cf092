namespace Ixritec.ApplicationLayer.Infrastructure
{
    /// <summary>
    /// Application-layer view of the business-layer coordinates; created without them it is
    /// empty and reads as 0, 0.
    /// </summary>
    public class GeographicCoordinates
    {
        public GeographicCoordinates()
        {
        }

        internal GeographicCoordinates(BusinessLayer.Infrastructure.GeographicCoordinates geographicCoordinatesBl)
        {
            GeographicCoordinatesBl = geographicCoordinatesBl;
        }

        internal BusinessLayer.Infrastructure.GeographicCoordinates GeographicCoordinatesBl { get; }

        public bool IsEmpty => GeographicCoordinatesBl == null;

        public double Latitude => GeographicCoordinatesBl?.Latitude ?? 0;

        public double Longitude => GeographicCoordinatesBl?.Longitude ?? 0;

        public double Accuracy => GeographicCoordinatesBl?.Accuracy ?? 0;
    }
}
