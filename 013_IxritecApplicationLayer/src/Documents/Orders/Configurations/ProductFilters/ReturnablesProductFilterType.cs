/*
 * Registers the returnables product filter under the name "Returnables"; each GetFilter call
 * creates a new ReturnablesProductFilter instance.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Filters;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    internal class ReturnablesProductFilterType : ConfigurationProductFilterType
    {
        #region ctor

        internal ReturnablesProductFilterType() : base("Returnables")
        {
        }

        #endregion

        #region methods

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            return new ReturnablesProductFilter();
        }

        #endregion
    }
}
