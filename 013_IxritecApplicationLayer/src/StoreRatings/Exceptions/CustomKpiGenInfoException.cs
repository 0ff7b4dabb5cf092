/*
 * Adapts a business-layer custom KPI exception whose items are general-info definitions into the
 * application layer. The constructor gives the base class a label delegate that calls the
 * repository formatter directly and wraps its text with Task.FromResult. It then copies the
 * business-layer count and fixes the exception type. GenInfos converts the business-layer items
 * into GenInfoDefinition objects on first read and caches the presenter.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    public class CustomKpiGenInfoException : CustomKpiException<GenInfoDefinition>
    {
        #region Fields

        private readonly global::Ixritec.BusinessLayer.StoreRatings.CustomKpiGenInfoException _blException;

        private CollectionPresenter<GenInfoDefinition> _genInfos;

        #endregion

        #region Constructors

        /// <summary>
        /// No awaiting is needed here because GetLabelForGenInfos returns its text directly;
        /// Task.FromResult only fits that text to the task-returning delegate the base constructor
        /// takes.
        /// </summary>
        internal CustomKpiGenInfoException(
            global::Ixritec.BusinessLayer.StoreRatings.CustomKpiGenInfoException customKpiException,
            StoreRatingRepository storeRatingRepository,
            ProductCategory productCategory)
            : base(
                customKpiException,
                storeRatingRepository,
                productCategory,
                genInfos => Task.FromResult(storeRatingRepository.StoreRatingFormater.GetLabelForGenInfos(genInfos)))
        {
            _blException = customKpiException;
            Count = _blException.Count;
            Type = KpiExceptionType.CustomGenInfoException;
        }

        #endregion

        #region Properties

        public CollectionPresenter<GenInfoDefinition> GenInfos
        {
            get
            {
                // Built once; ToList takes a snapshot, so later reads return the same presenter.
                if (_genInfos == null)
                {
                    var locations =
                        (from location in _blException.GenInfos
                         select new GenInfoDefinition(location)).ToList();

                    _genInfos = new CollectionPresenter<GenInfoDefinition>(locations);
                }
                return _genInfos;
            }
        }

        #endregion
    }
}
