/*
 * Immutable holder that pairs a start and an end location type with their geographic coordinates.
 * All four values are set once in the constructor and exposed through get-only properties.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Activities
{
    internal class CalendarLocationPoints
    {
        /// <summary>
        /// Stores the arguments exactly as given, with no checks, so a null argument stays null in
        /// its property.
        /// </summary>
        internal CalendarLocationPoints(LocationTypePoint startLocationTypePoint, GeographicCoordinates startPointGeographicCoordinates, LocationTypePoint endLocationTypePoint, GeographicCoordinates endPointGeographicCoordinates)
        {
            StartLocationTypePoint = startLocationTypePoint;
            StartPointGeographicCoordinates = startPointGeographicCoordinates;
            EndLocationTypePoint = endLocationTypePoint;
            EndPointGeographicCoordinates = endPointGeographicCoordinates;
        }

        internal LocationTypePoint StartLocationTypePoint { get; }
        internal GeographicCoordinates StartPointGeographicCoordinates { get; }
        internal LocationTypePoint EndLocationTypePoint { get; }
        internal GeographicCoordinates EndPointGeographicCoordinates { get; }
    }
}
