/*
 * Presents a built-in KPI exception whose items are products. The constructor hands the base class
 * the built-in KPI type, the category and a static note builder, and it sets the exception type.
 * Products wraps each business-layer product in the application-layer Product on first read and
 * caches the presenter. GetTaskNoteAsync lists the names of the selected products.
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
    public class KpiProductException : BuiltInKpiException<Product>
    {
        #region Fields

        private readonly global::Ixritec.BusinessLayer.StoreRatings.KpiProductException _blException;

        private CollectionPresenter<Product> _products;

        #endregion

        #region Constructors

        internal KpiProductException(global::Ixritec.BusinessLayer.StoreRatings.KpiProductException blException,
            StoreRatingRepository storeRatingRepository, KeyPerformanceIndicatorBuiltInType keyPerformanceIndicatorBuiltInType,
            ProductCategory productCategory)
            : base(blException, storeRatingRepository,productCategory, keyPerformanceIndicatorBuiltInType, GetTaskNoteAsync)
        {
            _blException = blException;
            Type = KpiExceptionType.BuiltInProductException;
        }

        #endregion

        #region Properties 

        /// <summary>
        /// Returns products 
        /// </summary>
        public CollectionPresenter<Product> Products
        {
            get
            {
                if (_products == null)
                {
                    var products = (from product in _blException.Products
                                    select new Product(product)).ToList();

                    _products = new CollectionPresenter<Product>(products);
                }
                return _products;
            }
        }       

        /// <summary>
        /// Reads Name directly with no awaiting, unlike the location note builder, and returns a
        /// completed task to fit the delegate. Each name ends with a newline, so products X and Y
        /// give "X", newline, "Y", newline. An empty selection gives an empty string.
        /// </summary>
        private static Task<string> GetTaskNoteAsync(IEnumerable<Product> selectedProducts)
        {
            var result = new StringBuilder();
            foreach (var selectedProduct in selectedProducts)
            {
                result.Append(selectedProduct.Name + Environment.NewLine);
            }
            return Task.FromResult(result.ToString());
        }

        #endregion
    }
}
