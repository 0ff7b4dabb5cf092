/*
 * Built-in information type named CustomerProductCode that returns exactly one entry whose value
 * is the customer's order id for the product.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class CustomerProductCodeType : OrderProductInformationType
    {
        public CustomerProductCodeType()
            : base("CustomerProductCode")
        {

        }

        internal override IEnumerable<BuildInOrderProductInformation> GetProductInformation(IProductInformationData productInformationData)
        {
            List<BuildInOrderProductInformation> result = new List<BuildInOrderProductInformation>();

            string productCode = productInformationData.CustomerOrderProductId;
            // The entry is added even when the id is null, so the result always has one element,
            // and it never has text.
            result.Add(new BuildInOrderProductInformation(BuildInOrderProductInformationType.CustomerProductCode, null, productCode));

            return result;
        }
    }
}
