/*
 * Builds the brand-hierarchy payment product filter by loading the business-layer product brands
 * and wrapping each as an application-layer brand; the customer and sales team arguments are not
 * used.
 */
using System.Linq;

using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Payments.Configuration.ProductFilters
{
    internal class BrandHierarchyProductFilterType : ConfigurationProductFilterType
    {
        public BrandHierarchyProductFilterType()
            : base("BrandHierarchy") { }

        internal override PaymentProductFilter GetFilter(Customers.Customer customer, SalesTeams.SalesTeam salesTeam)
        {
            ProductBrandCollection blProductBrands = new ProductBrandCollection(true, false);
            blProductBrands.LoadItems();

            // ToList wraps the brands once, so the filter gets a fixed list instead of a query
            // that would redo the projection on every enumeration.
            return new BrandHierarchyPaymentProductFilter((from x in blProductBrands select new ApplicationLayer.Products.ProductBrand(x)).ToList());
        }
    }
}
