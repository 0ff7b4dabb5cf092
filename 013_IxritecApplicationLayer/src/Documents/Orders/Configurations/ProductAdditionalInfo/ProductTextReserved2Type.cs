/*
 * Adds at most one entry, holding the product's TextField2 under Product.TextField2Label. The text
 * is passed through unformatted, though the formatter is still handed to the entry. The check runs
 * inside CustomTaskScheduler.Schedule, and the list is returned once that work has been awaited.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class ProductTextReserved2Type : OrderProductAdditionalInfoType
    {
        public ProductTextReserved2Type()
            : base("ProductTextReserved2")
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
                if (!string.IsNullOrEmpty(orderProduct.BlProduct.TextField2))
                {
                    retVal.Add(new BuildInOrderProductAdditionalInfo(
                                    BuildInOrderProductAdditionalInfoType.ProductTextReserved2,
                                    Product.TextField2Label,
                                    orderProduct.BlProduct.TextField2,
                                    this.AdditionalProperties,
                                    additionalInfoFormater));
                }
            });

            return retVal;
        }
    }
}
