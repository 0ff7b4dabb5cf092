using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.StoreRatings
{
    /// <summary>
    /// Klasa agregująca wyjątki w postaci produktów.
    /// </summary>
    public class KpiProductException : BuiltInKpiException
    {
        private IEnumerable<Product> _products;
        /// <summary>
        /// Count is taken once here from the sequence; the sequence must not be null.
        /// </summary>
        internal KpiProductException(IEnumerable<Product> products)
        {
            _products = products;
            Count = _products.Count();
            ExceptionDataType = KpiExceptionDataType.ProductExceptionData;
        }

        /// <summary>
        /// Produkty, które wygenerowały wyjątki.
        /// </summary>
        public IEnumerable<Product> Products { get { return _products; } }
    }
}
