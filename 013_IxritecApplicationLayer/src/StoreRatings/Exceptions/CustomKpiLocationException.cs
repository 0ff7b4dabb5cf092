/*
 * Presents a business-layer custom KPI exception whose items are locations. Unlike the other
 * custom variants, its label delegate is truly asynchronous and awaits the formatter's
 * GetLabelForLocations. The constructor copies the count and sets the type. Locations wraps each
 * business-layer location in a ReadOnlyLocation on first access and caches the presenter.
 */
using System.Linq;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Locations;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    public class CustomKpiLocationException : CustomKpiException<ReadOnlyLocation>
    {
        #region Fields

        private readonly global::Ixritec.BusinessLayer.StoreRatings.CustomKpiLocationException _blException;

        private CollectionPresenter<ReadOnlyLocation> _locations;

        #endregion

        #region Constructors

        internal CustomKpiLocationException(global::Ixritec.BusinessLayer.StoreRatings.CustomKpiLocationException blException, StoreRatingRepository storeRatingRepository, ProductCategory productCategory)
            : base(blException, storeRatingRepository, productCategory, async locations => await storeRatingRepository.StoreRatingFormater.GetLabelForLocations(locations))
        {
            _blException = blException;
            Count = _blException.Count;
            Type = KpiExceptionType.CustomLocationException;
        }

        #endregion

        #region Properties

        public CollectionPresenter<ReadOnlyLocation> Locations
        {
            get
            {
                // The list is materialized with ToList on first access, so every later read
                // returns the same presenter and the same snapshot.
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
    }
}
