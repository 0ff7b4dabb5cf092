/*
 * Contract for filtering a payment product collection by category or brand hierarchy, by codelist
 * item, or by full text; only the full-text filter also takes a customer and a sales team.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Payments
{
    public interface IPaymentProductCollectionFilterBuilder
    {
        void FilterProductCategoryHierarchy(ProductCategory productCategory);
        void FilterProductBrandHierarchy(ProductBrand productBrand);
        void FilterProductCodelist(CodelistItem codelist);

        void FilterProductFullText(string fulltext, Customer customer, SalesTeam salesTeam);
    }
}
