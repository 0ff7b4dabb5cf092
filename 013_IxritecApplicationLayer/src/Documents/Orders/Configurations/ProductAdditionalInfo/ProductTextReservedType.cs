/*
 * Adds at most one entry, holding the product's TextField1 under Product.TextField1Label. The text
 * is passed through unformatted, though the formatter is still handed to the entry. The check runs
 * inside CustomTaskScheduler.Schedule, and the list is returned once that work has been awaited.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class ProductTextReservedType : OrderProductAdditionalInfoType
    {
        public ProductTextReservedType()
            : base("ProductTextReserved")
        {
        }

        internal override async Task<IEnumerable<BuildInOrderProductAdditionalInfo>> GetProductAdditionalInfoAsync(
            OrderProduct orderProduct,
            EditableOrderDraft editableOrderDraft,
            IAdditionalInfoFormater additionalInfoFormater)
        {
            var retVal = new List<BuildInOrderProductAdditionalInfo>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // Null and empty text are both skipped, so an entry never carries a blank value.
                if (!string.IsNullOrEmpty(orderProduct.BlProduct.TextField1))
                {
                    retVal.Add(new BuildInOrderProductAdditionalInfo(
                                    BuildInOrderProductAdditionalInfoType.ProductTextReserved,
                                    Product.TextField1Label,
                                    orderProduct.BlProduct.TextField1,
                                    this.AdditionalProperties,
                                    additionalInfoFormater));
                }
            });

            return retVal;
        }
    }
}
