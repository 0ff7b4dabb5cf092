/*
 * Brand-hierarchy payment product filter that lets one brand be chosen from the available brands.
 * It gives the base class its filter type, the brands, an activity check that treats any non-null
 * brand as active, and a setter that applies the chosen brand's business-layer brand to the filter
 * builder.
 */
using System.Linq;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Payments;
using Ixritec.ApplicationLayer.Products;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Payments.Configuration.ProductFilters
{
    public class BrandHierarchyPaymentProductFilter : PaymentProductOneFromManyFilter<ProductBrand>
    {
        internal BrandHierarchyPaymentProductFilter(IEnumerable<ProductBrand> availableValues)
            : base(PaymentProductFilterType.BrandHierarchy, availableValues, GetIsActive, ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems
        {
            get
            {
                return AvailableValues.Any();
            }
        }

        private static Task ExecuteSetFilter(IPaymentProductCollectionFilterBuilder filter, ProductBrand productBrand)
        {
            filter.FilterProductBrandHierarchy(productBrand.BlProductBrand);
            // The work is synchronous; the completed task only fits the Task-returning delegate
            // the base expects.
            return Task.FromResult(0);
        }

        private static bool GetIsActive(ProductBrand productBrand)
        {
            return productBrand != null;
        }
    }
}
