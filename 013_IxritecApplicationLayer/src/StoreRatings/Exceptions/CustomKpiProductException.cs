/*
 * Presents a business-layer custom KPI exception whose items are products. The constructor passes
 * a label delegate that formats the products through the repository formatter and wraps the text
 * in a completed task. It also copies the count and sets the type. Products wraps each
 * business-layer product in the application-layer Product on first access and caches the
 * presenter.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using Product = Ixritec.ApplicationLayer.Products.Product;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    public class CustomKpiProductException : CustomKpiException<Product>
    {
        #region Fields

        private readonly global::Ixritec.BusinessLayer.StoreRatings.CustomKpiProductException _blException;

        private CollectionPresenter<Product> _products;

        #endregion

        #region Constructors

        internal CustomKpiProductException(
            global::Ixritec.BusinessLayer.StoreRatings.CustomKpiProductException blException,
            StoreRatingRepository storeRatingRepository,
            ProductCategory productCategory)
            : base(
                blException,
                storeRatingRepository,
                productCategory,
                products => Task.FromResult(storeRatingRepository.StoreRatingFormater.GetLabelForProducts(products)))
        {
            _blException = blException;
            Count = _blException.Count;
            Type = KpiExceptionType.CustomProductException;
        }

        #endregion

        #region Properties

        public CollectionPresenter<Product> Products
        {
            get
            {
                // Conversion runs once; every later read returns the cached presenter, so callers
                // always see the same instance.
                if (_products == null)
                {
                    var products = (from product in _blException.Products
                        select new Product(product)).ToList();

                    _products = new CollectionPresenter<Product>(products);
                }
                return _products;
            }
        }

        #endregion
    }
}
