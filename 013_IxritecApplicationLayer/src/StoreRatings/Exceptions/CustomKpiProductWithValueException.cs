/*
 * Presents a business-layer custom KPI exception whose items pair a product with a value. Two
 * label delegates go to the base class: one for the products with their values, and one that also
 * includes targets. Each calls the formatter directly and is wrapped in a completed task. The
 * constructor copies the count and sets the type. Products rebuilds each pair as an
 * application-layer Product with a FormattedValue on first read and caches the presenter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using Product = Ixritec.ApplicationLayer.Products.Product;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    public class CustomKpiProductWithValueException : CustomKpiException<Tuple<Product, FormattedValue>>
    {
        #region Fields

        private readonly global::Ixritec.BusinessLayer.StoreRatings.CustomKpiProductWithValueException _blException;

        private CollectionPresenter<Tuple<Product, FormattedValue>> _products;

        #endregion

        #region Constructors

        internal CustomKpiProductWithValueException(
            global::Ixritec.BusinessLayer.StoreRatings.CustomKpiProductWithValueException blException,
            StoreRatingRepository storeRatingRepository,
            ProductCategory productCategory)
            : base(
                blException,
                storeRatingRepository,
                productCategory,
                productWithValues => Task.FromResult(storeRatingRepository.StoreRatingFormater.GetLabelForProductWithValues(productWithValues)),
                productWithValues => Task.FromResult(storeRatingRepository.StoreRatingFormater.GetLabelForProductWithValuesAndTargets(productWithValues)))
        {
            _blException = blException;
            Count = _blException.Count;
            Type = KpiExceptionType.CustomProductWithValueException;
        }

        #endregion

        #region Properties

        public CollectionPresenter<Tuple<Product, FormattedValue>> Products
        {
            get
            {
                if (_products == null)
                {
                    // Item1 and Item2 are each wrapped anew, so the tuples hold application-layer
                    // objects; the list is built once and kept for later reads.
                    var products =
                        (from product in _blException.Products
                         select new Tuple<Product, FormattedValue>(
                             new Product(product.Item1),
                             new FormattedValue(product.Item2))).ToList();

                    _products = new CollectionPresenter<Tuple<Product, FormattedValue>>(products);
                }
                return _products;
            }
        }

        #endregion
    }
}
