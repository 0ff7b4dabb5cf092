using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;


namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    /// <summary>
    /// POSMaterialsOnlyProductFilter
    /// filters products to POS materials or to non-POS products
    /// </summary>
    public class POSMaterialsOnlyProductFilter : OrderProductLogicalFilter
    {
        /// <summary>
        /// Constructor POS Settings Filter type
        /// </summary>
        internal POSMaterialsOnlyProductFilter()
            : base(OrderProductFilterType.POSMaterialsOnly,
                ExecuteSetFilter)
        {
        }

        /// <summary>
        /// returns true if filter has available items
        /// if its AvailableValues.Lenght 0 
        /// return false
        /// </summary>
        internal override bool HasAvailableItems
        {
            // Always true, because the base class fixes the options to true and false.
            get { return AvailableValues.Any(); }
        }
        /// <summary>
        /// Filters POS products if itemValue is true, otherwise non-POS products
        /// </summary>
        /// <param name="filter">filter</param>
        /// <param name="order">order</param>
        /// <param name="itemValue">itemValue</param>
        /// <returns>completed task</returns>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Order order, bool itemValue)
        {
            // Only true reaches this method, since GetIsActive rejects false. The non-POS branch
            // is never reached through SetFilter.
            if (itemValue)
            {
                filter.FilterPOSProducts();
            }
            else
            {
                filter.FilterNonPOSProducts();
            }

            return Task.FromResult(0);
        }
    }
}
