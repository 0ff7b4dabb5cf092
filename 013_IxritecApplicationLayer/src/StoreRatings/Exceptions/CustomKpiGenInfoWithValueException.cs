/*
 * Adapts a business-layer custom KPI exception whose items pair a general-info definition with a
 * value. Two delegates go to the base class: one builds a label for the items with their values,
 * and the other a label for values and targets. Both call the repository formatter and are wrapped
 * in completed tasks. The constructor copies the count and sets the exception type, and GenInfos
 * converts each pair on first read and caches the result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    public class CustomKpiGenInfoWithValueException : CustomKpiException<Tuple<GenInfoDefinition, FormattedValue>>
    {
        #region Fields

        private readonly global::Ixritec.BusinessLayer.StoreRatings.CustomKpiGenInfoWithValueException _blException;

        private CollectionPresenter<Tuple<GenInfoDefinition, FormattedValue>> _genInfos;

        #endregion

        #region Constructors
        internal CustomKpiGenInfoWithValueException(
            global::Ixritec.BusinessLayer.StoreRatings.CustomKpiGenInfoWithValueException customKpiException,
            StoreRatingRepository storeRatingRepository,
            ProductCategory productCategory)
            : base(
                customKpiException,
                storeRatingRepository,
                productCategory,
                genInfoWithValues => Task.FromResult(storeRatingRepository.StoreRatingFormater.GetLabelForGenInfoWithValues(genInfoWithValues)),
                genInfoWithValues => Task.FromResult(storeRatingRepository.StoreRatingFormater.GetLabelForGenInfoWithValuesAndTargets(genInfoWithValues)))
        {
            _blException = customKpiException;
            Count = _blException.Count;
            Type = KpiExceptionType.CustomGenInfoWithValueException;
        }

        #endregion

        #region Properties

        public CollectionPresenter<Tuple<GenInfoDefinition, FormattedValue>> GenInfos
        {
            get
            {
                if (_genInfos == null)
                {
                    // Each pair is rebuilt element by element: Item1 becomes a GenInfoDefinition
                    // and Item2 a FormattedValue, so the cached list holds application-layer
                    // wrappers rather than the business-layer objects.
                    var locations =
                        (from location in _blException.GenInfos
                         select new Tuple<GenInfoDefinition, FormattedValue>(
                             new GenInfoDefinition(location.Item1),
                             new FormattedValue(location.Item2))).ToList();

                    _genInfos = new CollectionPresenter<Tuple<GenInfoDefinition, FormattedValue>>(locations);
                }
                return _genInfos;
            }
        }

        #endregion
    }
}
