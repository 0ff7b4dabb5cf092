/*
 * Holds custom KPI exception data whose items are plain strings. Label and actions come from the
 * parsed parameters, and the type is set to other data.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.StoreRatings.Exceptions;

namespace Ixritec.BusinessLayer.StoreRatings
{
    public class CustomKpiOtherException : CustomKpiException
    {
        private readonly IEnumerable<string> _othersItems;

        internal CustomKpiOtherException(IEnumerable<string> othersItems, XmlCustomizationExceptionParameters parameters)
        {
            Label = parameters.Label;
            KpiExceptionActions = parameters.Actions;

            _othersItems = othersItems;
            // Enumerates the strings once here to fix Count.
            Count = _othersItems.Count();
            ExceptionDataType = KpiExceptionDataType.CustomOtherExceptionData;
        }

        public IEnumerable<string> OthersItems
        {
            get { return _othersItems; }
        }
    }
}
