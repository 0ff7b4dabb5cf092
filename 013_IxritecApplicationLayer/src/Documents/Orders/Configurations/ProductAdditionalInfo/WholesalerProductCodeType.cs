/*
 * Returns exactly one unlabelled information entry holding the wholesaler's order product id. It
 * is added as read, without a null or empty check, so the entry exists even when that id is
 * missing.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class WholesalerProductCodeType : OrderProductInformationType
    {
        public WholesalerProductCodeType()
            : base("WholesalerProductCode")
        {
        }

        internal override IEnumerable<BuildInOrderProductInformation> GetProductInformation(IProductInformationData productInformationData)
        {
            var retVal = new List<BuildInOrderProductInformation>();

            string valueForProperty = productInformationData.WholesalerOrderProductId;
            retVal.Add(new BuildInOrderProductInformation(
                BuildInOrderProductInformationType.WholesalerProductCode,
                null,
                valueForProperty));

            return retVal;
        }
    }
}
