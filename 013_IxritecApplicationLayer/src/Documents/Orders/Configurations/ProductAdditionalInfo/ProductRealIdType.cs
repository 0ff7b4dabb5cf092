/*
 * Returns exactly one information entry, holding the business product's Id with no label. Unlike
 * the additional-info types, it runs synchronously and reads from IProductInformationData rather
 * than from an order product and draft.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class ProductRealIdType : OrderProductInformationType
    {
        public ProductRealIdType()
            : base("ProductId")
        {
        }

        internal override IEnumerable<BuildInOrderProductInformation> GetProductInformation(IProductInformationData productInformationData)
        {
            var retVal = new List<BuildInOrderProductInformation>();

            string valueForProperty = productInformationData.BlProduct.Id;
            retVal.Add(new BuildInOrderProductInformation(
                BuildInOrderProductInformationType.ProductRealId,
                null,
                valueForProperty));

            return retVal;
        }
    }
}
