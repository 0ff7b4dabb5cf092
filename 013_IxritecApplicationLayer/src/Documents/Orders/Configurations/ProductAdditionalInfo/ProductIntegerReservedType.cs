/*
 * Adds at most one entry, holding the product's IntegerField1 under Product.IntegerFiel1dLabel.
 * The value is formatted through GetValueForReserved, the same formatter method the decimal fields
 * use. When the field is null the list is empty. The work runs inside
 * CustomTaskScheduler.Schedule, and the list is returned after the await.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class ProductIntegerReservedType : OrderProductAdditionalInfoType
    {
        public ProductIntegerReservedType()
            : base("ProductIntegerReserved")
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
                // Only a non-null value reaches the cast, which converts the integer to decimal so
                // the shared reserved-value formatter can take it.
                if (orderProduct.BlProduct.IntegerField1 != null)
                {
                    retVal.Add(new BuildInOrderProductAdditionalInfo(
                                    BuildInOrderProductAdditionalInfoType.ProductIntegerReserved,
                                    Product.IntegerFiel1dLabel,
                                    additionalInfoFormater.GetValueForReserved((decimal)orderProduct.BlProduct.IntegerField1),
                                    this.AdditionalProperties,
                                    additionalInfoFormater));
                }
            });

            return retVal;
        }
    }
}
