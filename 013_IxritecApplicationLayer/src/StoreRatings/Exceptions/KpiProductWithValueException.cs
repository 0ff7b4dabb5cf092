/*
 * Presents a built-in KPI exception whose items pair a product with an integer value. The
 * constructor gives the base class the built-in KPI type, the category and a static note builder,
 * and it sets the exception type. ProductsWithCount copies the business-layer pairs into
 * application-layer Product and integer tuples on first read. It caches them as a plain list
 * rather than a presenter. GetTaskNoteAsync writes one line per selected pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Locations;
using Ixritec.ApplicationLayer.Products;
using Product = Ixritec.ApplicationLayer.Products.Product;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    /// <summary>
    /// Represents built in kpi exception with product as parameter.
    /// It is always tied to one store visit.
    /// </summary>
    public class KpiProductWithValueException : BuiltInKpiException<Tuple<Product, int>>
    {
        #region Fields

        private readonly global::Ixritec.BusinessLayer.StoreRatings.KpiProductWithValueException _blException;

        /// <summary>
        /// Held as a List but exposed through the property only as IEnumerable.
        /// </summary>
        private List<Tuple<Product, int>> _productsWithCount;

        #endregion

        #region Constructors

        internal KpiProductWithValueException(
            global::Ixritec.BusinessLayer.StoreRatings.KpiProductWithValueException blException,
            StoreRatingRepository storeRatingRepository, KeyPerformanceIndicatorBuiltInType keyPerformanceIndicatorBuiltInType,
            ProductCategory productCategory)
            : base(blException, storeRatingRepository,productCategory, keyPerformanceIndicatorBuiltInType, GetTaskNoteAsync)
        {
            _blException = blException;
            Type = KpiExceptionType.BuiltInProductWithValueException;
        }

        #endregion

        #region Properties 

        /// <summary>
        /// Returns products with count
        /// </summary>
        public IEnumerable<Tuple<Product, int>> ProductsWithCount
        {
            get
            {
                if (_productsWithCount == null)
                {
                    _productsWithCount = new List<Tuple<Product, int>>();
                    // Only Item1 is wrapped in a new Product; the integer value is copied as is.
                    foreach (var product in _blException.ProductsWithValue)
                    {
                        _productsWithCount.Add(new Tuple<Product, int>(new Product(product.Item1), product.Item2));
                    }
                }

                return _productsWithCount;
            }
        }

        #endregion

        #region Private methods 

        /// <summary>
        /// Gets task note when passing collection of selected products
        /// </summary>
        /// <param name="selectedProductsWithValues"></param>
        /// <returns></returns>
        private static Task<string> GetTaskNoteAsync(
            IEnumerable<Tuple<Product, int>> selectedProductsWithValues)
        {
            // Each line is the name, a space, a bar, a space and the value. A product named Milk
            // with value 4 gives "Milk | 4" followed by a newline. An empty selection gives an
            // empty string.
            var result = new StringBuilder();
            foreach (var selectedProduct in selectedProductsWithValues)
            {
                result.Append(
                    string.Format(
                        "{0} | {1}{2}",
                        selectedProduct.Item1.Name,
                        selectedProduct.Item2,
                        Environment.NewLine));
            }
            return Task.FromResult(result.ToString());
        }

        #endregion
    }
}
