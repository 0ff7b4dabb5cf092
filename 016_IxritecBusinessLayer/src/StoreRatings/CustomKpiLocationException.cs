/*
 * Holds custom KPI exception data made of locations. It takes label and actions from the parsed
 * parameters and tags itself as location data.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Locations;
using Ixritec.BusinessLayer.StoreRatings.Exceptions;

namespace Ixritec.BusinessLayer.StoreRatings
{
    public class CustomKpiLocationException : CustomKpiException
    {
        private readonly IEnumerable<Location> _locations;

        internal CustomKpiLocationException(IEnumerable<Location> locations, XmlCustomizationExceptionParameters parameters)
        {
            Label = parameters.Label;
            KpiExceptionActions = parameters.Actions;

            _locations = locations;
            // Count is computed once from the sequence at construction, not on each read.
            Count = _locations.Count();
            ExceptionDataType = KpiExceptionDataType.CustomLocationExceptionData;
        }

        public IEnumerable<Location> Locations
        {
            get { return _locations; }
        }
    }
}
