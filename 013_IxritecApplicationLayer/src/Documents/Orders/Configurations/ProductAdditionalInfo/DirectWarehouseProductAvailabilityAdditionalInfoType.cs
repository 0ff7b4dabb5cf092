/*
 * Built-in additional info type named DirectWarehouseProductAvailability that asks the order item
 * for its direct warehouse availability. When there is one, it yields a single entry: the text is
 * the warehouse name and the value is the formatted quantity followed by the package name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class DirectWarehouseProductAvailabilityAdditionalInfoType : OrderProductAdditionalInfoType
    {
        public DirectWarehouseProductAvailabilityAdditionalInfoType() : base("DirectWarehouseProductAvailability")
        {

        }

        internal async override Task<IEnumerable<BuildInOrderProductAdditionalInfo>> GetProductAdditionalInfoAsync(OrderProduct orderProduct,
            EditableOrderDraft editableOrderDraft, IAdditionalInfoFormater additionalInfoFormater)
        {
            List<BuildInOrderProductAdditionalInfo> result = new List<BuildInOrderProductAdditionalInfo>();

            // The cast requires the OrderProduct passed in to be an OrderProductItemBase; any
            // other subtype throws InvalidCastException.
            var item = (OrderProductItemBase)orderProduct;
            (var productAvailability, var productAvailableQuantity) = await item.GetDirectWarehouseAvailabilityAsync();

            // With no availability the result is empty and the package is never fetched.
            if (productAvailability != null)
            {
                var package = await item.GetProductPackageAsync();
                // For example, quantity 12 formatted as "12" with package "Box" gives the value
                // "12 Box"; a missing warehouse gives null text.
                result.Add(new BuildInOrderProductAdditionalInfo(BuildInOrderProductAdditionalInfoType.DirectWarehouseProductAvailability,
                    productAvailability.Warehouse?.Name, additionalInfoFormater.GetValueForQuantity(productAvailableQuantity) + " " + package.Name, AdditionalProperties, additionalInfoFormater));
            }

            return result;
        }
    }
}
