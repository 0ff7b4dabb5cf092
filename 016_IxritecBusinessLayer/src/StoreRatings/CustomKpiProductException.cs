/*
 * Holds custom KPI exception data listing products. Label and actions come from the parsed
 * parameters, and the type tag is set to product data.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.StoreRatings.Exceptions;

namespace Ixritec.BusinessLayer.StoreRatings
{
    public class CustomKpiProductException : CustomKpiException
    {
        private readonly IEnumerable<Product> _products;

        internal CustomKpiProductException(IEnumerable<Product> products, XmlCustomizationExceptionParameters parameters)
        {
            Label = parameters.Label;
            KpiExceptionActions = parameters.Actions;

            _products = products;
            // Count is fixed at construction by one enumeration of products.
            Count = _products.Count();
            ExceptionDataType = KpiExceptionDataType.CustomProductExceptionData;
        }

        public IEnumerable<Product> Products
        {
            get { return _products; }
        }
    }
}
