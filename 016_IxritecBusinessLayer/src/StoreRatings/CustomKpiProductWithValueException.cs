/*
 * Holds custom KPI exception data listing products, each paired with a FormattedValue that carries
 * original, formatted and target text. Label and actions come from the parsed parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.StoreRatings.Exceptions;

namespace Ixritec.BusinessLayer.StoreRatings
{
    public class CustomKpiProductWithValueException : CustomKpiException
    {
        private readonly IEnumerable<System.Tuple<Product, FormattedValue>> _products;

        internal CustomKpiProductWithValueException(
            IEnumerable<System.Tuple<Product, FormattedValue>> products, XmlCustomizationExceptionParameters parameters)
        {
            Label = parameters.Label;
            KpiExceptionActions = parameters.Actions;

            _products = products;
            // Count is fixed here by enumerating the pairs once. The type tag lets callers tell
            // this from the plain product variant.
            Count = _products.Count();
            ExceptionDataType = KpiExceptionDataType.CustomProductWithValueExceptionData;
        }

        public IEnumerable<System.Tuple<Product, FormattedValue>> Products
        {
            get { return _products; }
        }
    }
}
