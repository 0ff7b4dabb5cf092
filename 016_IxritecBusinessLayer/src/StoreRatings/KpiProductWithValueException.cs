using Ixritec.BusinessLayer.Products;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.StoreRatings
{
    /// <summary>
    /// Klasa agregująca wyjątki w postaci produktów z wartościami.
    /// </summary>
    public class KpiProductWithValueException : BuiltInKpiException
    {
        private IEnumerable<Tuple<Product, int>> _productsWithValue;
        /// <summary>
        /// Each tuple pairs a product with an integer value. Count is computed once at construction
        /// from the whole sequence.
        /// </summary>
        internal KpiProductWithValueException(IEnumerable<Tuple<Product, int>> productsWithValue)
        {
            _productsWithValue = productsWithValue;
            Count = _productsWithValue.Count();
            ExceptionDataType = KpiExceptionDataType.ProductWithValueExceptionData;
        }

        /// <summary>
        /// Produkty wraz z wartością, które wygenerowały wyjątki.
        /// </summary>
        public IEnumerable<Tuple<Product, int>> ProductsWithValue { get { return _productsWithValue; } }
    }
}
