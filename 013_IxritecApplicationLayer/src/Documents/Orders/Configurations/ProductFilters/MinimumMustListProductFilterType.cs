/*
 * Registered as MinimumMustList, it leaves the parameter aside and returns a new
 * PowerProductsFilter built from the draft's business-layer order, so the configured name and the
 * filter class differ.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    using Ixritec.ApplicationLayer.Documents.Orders.Filters;

    internal class MinimumMustListProductFilterType : ConfigurationProductFilterType
    {
        internal MinimumMustListProductFilterType()
            : base("MinimumMustList")
        {
        }

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            return new PowerProductsFilter(editableOrderDraft.BlOrder);
        }
    }
}
