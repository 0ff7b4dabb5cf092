/*
 * Presents a business-layer custom KPI exception whose items are plain strings. The constructor
 * gives the base class a label delegate over the formatter's GetLabelForOtherItems, copies the
 * count and sets the type. OtherItems needs no conversion; it only copies the business-layer
 * strings into a list, which is cached on first read.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    public class CustomKpiOtherException : CustomKpiException<string>
    {
        #region Fields

        private readonly global::Ixritec.BusinessLayer.StoreRatings.CustomKpiOtherException _blException;

        private CollectionPresenter<string> _otherItems;

        #endregion

        #region Constructors

        internal CustomKpiOtherException(
            global::Ixritec.BusinessLayer.StoreRatings.CustomKpiOtherException blException,
            StoreRatingRepository storeRatingRepository,
            ProductCategory productCategory)
            : base(
                blException,
                storeRatingRepository,
                productCategory,
                otherItems => Task.FromResult(storeRatingRepository.StoreRatingFormater.GetLabelForOtherItems(otherItems)))
        {
            _blException = blException;
            Count = _blException.Count;
            Type = KpiExceptionType.CustomOtherException;
        }

        #endregion

        #region Properties

        public CollectionPresenter<string> OtherItems
        {
            get
            {
                if (_otherItems == null)
                {
                    // ToList copies the strings once, so the presenter keeps that snapshot for all
                    // later reads.
                    _otherItems = new CollectionPresenter<string>(_blException.OthersItems.ToList());
                }
                return _otherItems;
            }
        }

        #endregion
    }
}
