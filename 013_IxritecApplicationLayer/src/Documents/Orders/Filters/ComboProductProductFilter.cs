/*
 * Defines a yes/no product filter on combo products, plus a configuration filter type registered
 * under the name "ComboProduct" that produces it. True keeps only combo products; false keeps only
 * non-combo products.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    public class ComboProductProductFilter : OrderProductLogicalFilter
    {
        internal ComboProductProductFilter()
            : base(OrderProductFilterType.ComboProduct, ExecuteSetFilter) { }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Both branches restrict the product set; neither value leaves the builder unchanged.
        /// </summary>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Order orde, bool itemValue)
        {
            if (itemValue)
            {
                filter.FilterComboProducts();
            }
            else
            {
                filter.FilterNonComboProducts();
            }
            return Task.FromResult(0);
        }
    }

    /// <summary>
    /// Links the configuration name "ComboProduct" to the combo product filter.
    /// </summary>
    internal class ComboProductProductFilterType : ConfigurationProductFilterType
    {
        internal ComboProductProductFilterType() : base("ComboProduct") { }

        /// <summary>
        /// Builds a new filter on every call.
        /// </summary>
        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            return new ComboProductProductFilter();
        }
    }
}
