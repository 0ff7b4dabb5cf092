/*
 * Builds the category-hierarchy payment product filter by loading the business-layer product
 * categories and wrapping each as an application-layer category; the customer and sales team are
 * not used.
 */
using System.Linq;

using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Payments.Configuration.ProductFilters
{
    internal class CategoryHierarchyProductFilterType : ConfigurationProductFilterType
    {
        public CategoryHierarchyProductFilterType()
            : base("CategoryHierarchy") { }

        internal override PaymentProductFilter GetFilter(Customers.Customer customer, SalesTeams.SalesTeam salesTeam)
        {
            ProductCategoryCollection blProductCategories = new ProductCategoryCollection(true, false);
            blProductCategories.LoadItems();

            // ToList wraps each category once and fixes the list that the filter offers.
            return new CategoryHierarchyPaymentProductFilter((from x in blProductCategories select new ApplicationLayer.Products.ProductCategory(x)).ToList());
        }
    }
}
