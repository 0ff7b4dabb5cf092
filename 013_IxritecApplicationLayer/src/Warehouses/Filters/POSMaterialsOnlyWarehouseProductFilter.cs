/*
 * Tri-state filter on whether products are point-of-sale materials, built on the logical
 * true/false/null filter.
 */
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Warehouses.Filters
{
    public class POSMaterialsOnlyWarehouseProductFilter : WarehouseProductLogicalFilter
    {
        internal POSMaterialsOnlyWarehouseProductFilter()
            : base(WarehouseProductFilterType.POSMaterialsOnly, ExecuteSetFilter)
        { }

        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, bool? value)
        {
            // A true value keeps only POS products and a false value keeps only non-POS products.
            // A null value adds no condition at all.
            if (value.HasValue)
            {
                if (value.Value)
                {
                    filter.FilterPOSProducts();
                }
                else
                {
                    filter.FilterNonPOSProducts();
                }
            }

            return Task.FromResult(0);
        }
    }
}
