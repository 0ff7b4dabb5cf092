/*
 * Creates the payment product filter for product codelist 11 from that codelist's possible values,
 * each wrapped as a CodelistItem, and ignores the customer and sales team. The label comes from
 * Product.Codelist11Label, and the callback limits the builder to the chosen item's codelist
 * entry.
 */
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Payments.Configuration.ProductFilters
{
    internal class Codelist11ProductFilterType : ConfigurationProductFilterType
    {
        internal Codelist11ProductFilterType()
            : base("ProductCodelist11") { }

        internal override PaymentProductFilter GetFilter(Customers.Customer customer, SalesTeams.SalesTeam salesTeam)
        {
            var blCodelist = Product.Codelist11PossibleValues;
            // Fills the value collection before the Select below reads it; ToList then copies the
            // wrapped items once.
            blCodelist.LoadItems();
            var alCodelist = blCodelist.Select(x => new CodelistItem(x)).ToList();

            return new PaymentProductCodelistFilter(PaymentProductFilterType.Codelist11, Product.Codelist11Label, alCodelist, ExecuteSetFilter);
        }

        /// <summary>
        /// Applies the restriction synchronously and returns a completed task to match the callback
        /// the filter expects.
        /// </summary>
        private Task ExecuteSetFilter(IPaymentProductCollectionFilterBuilder filter, CodelistItem codelistItem)
        {
            filter.FilterProductCodelist(codelistItem.BlCodelistItem);

            return Task.FromResult(0);
        }
    }
}
