/*
 * Keeps one process-wide current instance carrying the coordinates provider given to its
 * constructor. The backing field is readonly, so the provider cannot change after construction.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer
{
    internal class GeographicCoordinatesContext
    {
        internal static GeographicCoordinatesContext Current { get; set; }

        private readonly IGeographicCoordinatesProvider _geographicCoordinatesProvider;
        internal IGeographicCoordinatesProvider GeographicCoordinatesProvider { get { return _geographicCoordinatesProvider; } }

        internal GeographicCoordinatesContext(IGeographicCoordinatesProvider geographicCoordinatesProvider)
        {
            _geographicCoordinatesProvider = geographicCoordinatesProvider;
        }
    }
}
