/*
 * Presents a built-in KPI exception whose items are locations, wrapping the business-layer
 * exception. The constructor passes the built-in KPI type, the category and a static note builder
 * to the base class, and it sets the exception type. Locations wraps each business-layer location
 * as a ReadOnlyLocation on first read and caches the presenter. GetTaskNoteAsync turns a selection
 * of locations into note text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Locations;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    /// <summary>
    /// Represents built in kpi exception with location as parameter.
    /// It is always tied to one store visit.
    /// </summary>
    public class KpiLocationsException : BuiltInKpiException<ReadOnlyLocation>
    {
        #region Fields

        private readonly global::Ixritec.BusinessLayer.StoreRatings.KpiLocationsException _blException;

        private CollectionPresenter<ReadOnlyLocation> _locations;

        #endregion

        #region Constructors

        internal KpiLocationsException(global::Ixritec.BusinessLayer.StoreRatings.KpiLocationsException blException,
            StoreRatingRepository storeRatingRepository,
            KeyPerformanceIndicatorBuiltInType keyPerformanceIndicatorBuiltInType,
            ProductCategory productCategory)
            : base(blException, storeRatingRepository,productCategory, keyPerformanceIndicatorBuiltInType, GetTaskNoteAsync)
        {
            _blException = blException;
            Type = KpiExceptionType.BuiltInLocationException;
        }        

        #endregion

        #region Properties 

        /// <summary>
        /// Returns locations
        /// </summary>
        public CollectionPresenter<ReadOnlyLocation> Locations
        {
            get
            {
                if (_locations == null)
                {
                    var locations =
                        (from location in _blException.Locations
                         select new ReadOnlyLocation(location)).ToList();

                    _locations = new CollectionPresenter<ReadOnlyLocation>(locations);
                }
                return _locations;
            }
        }

        #endregion
        
        #region Private methods 

        /// <summary>
        /// Awaits each location's area one at a time and appends the area name plus a newline. For
        /// two locations in areas A and B the note is "A", newline, "B", newline. An empty
        /// selection gives an empty string.
        /// </summary>
        private static async Task<string> GetTaskNoteAsync(IEnumerable<ReadOnlyLocation> selectedLocations)
        {
            var result = new StringBuilder();
            foreach (var selectedLocation in selectedLocations)
            {
                LocationArea location = await selectedLocation.GetLocationAreaAsync();
                result.Append(location.Name + Environment.NewLine);
            }
            return result.ToString();
        }

        #endregion
    }
}
