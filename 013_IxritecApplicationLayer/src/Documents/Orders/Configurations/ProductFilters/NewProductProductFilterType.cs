/*
 * Registered as NewProduct; GetFilter uses neither the parameter nor the draft and returns a new
 * NewProductProductFilter on each call.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    using Ixritec.ApplicationLayer.Documents.Orders.Filters;

    internal class NewProductProductFilterType : ConfigurationProductFilterType
    {
        internal NewProductProductFilterType()
            : base("NewProduct")
        {
        }

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            return new NewProductProductFilter();
        }
    }
}
