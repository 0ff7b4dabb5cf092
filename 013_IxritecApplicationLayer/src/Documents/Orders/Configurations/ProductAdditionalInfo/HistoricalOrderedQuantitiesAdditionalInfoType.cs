/*
 * Built-in additional info type named HistoricalOrderedQuantities that fetches the item's
 * historical order data. It yields one entry per record that has data; the text is the formatted
 * date and the value is the quantity and unit id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class HistoricalOrderedQuantitiesAdditionalInfoType : OrderProductAdditionalInfoType
    {
        public HistoricalOrderedQuantitiesAdditionalInfoType() : base("HistoricalOrderedQuantities")
        {

        }

        internal async override Task<IEnumerable<BuildInOrderProductAdditionalInfo>> GetProductAdditionalInfoAsync(OrderProduct orderProduct,
            EditableOrderDraft editableOrderDraft, IAdditionalInfoFormater additionalInfoFormater)
        {
            List<BuildInOrderProductAdditionalInfo> result = new List<BuildInOrderProductAdditionalInfo>();

            // The cast requires an OrderProductItemBase; any other OrderProduct throws
            // InvalidCastException.
            var item = (OrderProductItemBase)orderProduct;
            var itemData = await item.GetHistoricalOrderDataAsync();
            
            foreach(var data in itemData)
            {
                // Records whose Data is null are skipped, so the result can be shorter than the
                // history or empty.
                if (data.Data != null)
                {
                    // Quantity and UoMInternalId are joined with a space by string.Format without
                    // the formatter, so 5 and "PCS" give "5 PCS"; only the date goes through the
                    // formatter.
                    result.Add(new BuildInOrderProductAdditionalInfo(BuildInOrderProductAdditionalInfoType.HistoricalOrderedQuantities, 
                        additionalInfoFormater.GetValueForDate(data.Data.Date), string.Format("{0} {1}", data.Data.Quantity, data.Data.UoMInternalId), AdditionalProperties, additionalInfoFormater));                
                }
            }

            return result;
        }
    }
}
