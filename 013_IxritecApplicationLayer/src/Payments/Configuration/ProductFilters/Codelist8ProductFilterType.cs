/*
 * Configuration filter type, registered as ProductCodelist8, that lets payment product lists be
 * filtered by one value of product codelist 8.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Products;
using Task = System.Threading.Tasks.Task;

namespace Ixritec.ApplicationLayer.Payments.Configuration.ProductFilters
{
    class Codelist8ProductFilterType : ConfigurationProductFilterType
    {
        internal Codelist8ProductFilterType() : base("ProductCodelist8")
        {
        }

        /// <summary>
        /// Ignores customer and salesTeam. Loads the possible codelist 8 values on every call and
        /// wraps each in a CodelistItem, so the filter offers the list as it stands at that time.
        /// </summary>
        internal override PaymentProductFilter GetFilter(Customer customer, SalesTeam salesTeam)
        {
            var codelists = Ixritec.BusinessLayer.Products.Product.Codelist8PossibleValues;
            codelists.LoadItems();
            var availableItems = codelists.Select(x => new CodelistItem(x)).ToList();

            return new PaymentProductCodelistFilter(PaymentProductFilterType.Codelist8, Ixritec.BusinessLayer.Products.Product.Codelist8Label, availableItems, ExecuteSetFilter);
        }

        /// <summary>
        /// Applies the chosen item's business-layer codelist item to the builder and returns an
        /// already completed task.
        /// </summary>
        private Task ExecuteSetFilter(IPaymentProductCollectionFilterBuilder filter, CodelistItem codelistItem)
        {
            filter.FilterProductCodelist(codelistItem.BlCodelistItem);

            return Task.FromResult(0);
        }
    }
}
