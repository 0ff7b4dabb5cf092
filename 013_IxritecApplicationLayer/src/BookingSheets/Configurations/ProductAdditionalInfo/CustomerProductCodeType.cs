/*
 * Produces a single entry that holds the product's customer-specific product code for the given
 * customer and sales team. The type is registered under the name CustomerProductCode.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.BookingSheets.Configurations.ProductAdditionalInfo
{
    internal class CustomerProductCodeType : BookingSheetProductInformationType
    {
        public CustomerProductCodeType() : base("CustomerProductCode")
        {
        }

        internal override IEnumerable<BuildInBookingSheetProductInformation> GetProductInformation(Product product, Customer customer,
            SalesTeam salesTeam)
        {
            var productInformation = new List<BuildInBookingSheetProductInformation>();

            // A null product gives a null code, but an entry is still added, so the result always
            // holds exactly one item.
            var productCode = product?.GetCustomerProductId(customer, salesTeam);
            productInformation.Add(new BuildInBookingSheetProductInformation(
                BuildInBookingSheetProductInformationType.CustomerProductCode,
                null,
                productCode));

            return productInformation;
        }
    }
}
