/*
 * Pairs geographic coordinates with an address string, both set once in the constructor and
 * exposed read-only.
 */
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Activities
{
    public class LocationInfo
    {
        public LocationInfo(GeographicCoordinates geographicCoordinates, string address)
        {
            GeographicCoordinates = geographicCoordinates;
            Address = address;
        }

        public GeographicCoordinates GeographicCoordinates { get; }
        public string Address { get; }
    }
}
