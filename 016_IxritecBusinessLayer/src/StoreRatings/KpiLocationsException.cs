/*
 * Wraps a set of locations as KPI exception data, setting Count and the location exception type
 * once at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Locations;

namespace Ixritec.BusinessLayer.StoreRatings
{
    /// <summary>
    /// Klasa agregująca wyjątki w postaci lokalizacji.
    /// </summary>
    public class KpiLocationsException : BuiltInKpiException
    {
        private IEnumerable<Location> _locations;
        internal KpiLocationsException(IEnumerable<Location> locations)
        {
            _locations = locations;
            // Count enumerates the sequence here; a null sequence makes Count throw
            // ArgumentNullException.
            Count = _locations.Count();
            ExceptionDataType = KpiExceptionDataType.LocationExceptionData;
        }

        /// <summary>
        /// Lokalizacje wyjątków.
        /// </summary>
        public IEnumerable<Location> Locations { get { return _locations; } }
    }
}
