/*
 * Adds at most one entry, holding the product's DecimalField2 under Product.DecimalField2Label.
 * The value is formatted through the formatter's GetValueForReserved. When the field is null the
 * list comes back empty. The check runs inside CustomTaskScheduler.Schedule, and the list is
 * returned only after that work is awaited.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class ProductDecimalReserved2Type : OrderProductAdditionalInfoType
    {
        public ProductDecimalReserved2Type()
            : base("ProductDecimalReserved2")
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
                // The cast to decimal in the entry's arguments runs only after this null check has
                // passed.
                if (orderProduct.BlProduct.DecimalField2 != null)
                {
                    retVal.Add(new BuildInOrderProductAdditionalInfo(
                                    BuildInOrderProductAdditionalInfoType.ProductDecimalReserved2,
                                    Product.DecimalField2Label,
                                    additionalInfoFormater.GetValueForReserved((decimal)orderProduct.BlProduct.DecimalField2),
                                    this.AdditionalProperties,
                                    additionalInfoFormater));
                }
            });

            return retVal;
        }
    }
}
