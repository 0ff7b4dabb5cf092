using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products;
using blHistoricalProductOrderData = Ixritec.BusinessLayer.Documents.Orders.HistoricalProductOrderData;
using blHistoricalProductOrderedQuantity = Ixritec.BusinessLayer.Documents.Orders.HistoricalProductOrderedQuantity;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Represents object which contains historical data about a final order and a product it contains.
    /// </summary>
    public class HistoricalProductOrderData
    {
        private readonly blHistoricalProductOrderData _historicalProductOrderData;
        private readonly blHistoricalProductOrderedQuantity _historicalProductOrderedQuantity;
        /// <summary>
        /// The order-level data gives date and number, while the quantity data gives the row
        /// values; one order may thus back several instances, one per ordered quantity.
        /// </summary>
        internal HistoricalProductOrderData(blHistoricalProductOrderData historicalProductOrderData, blHistoricalProductOrderedQuantity historicalProductOrderedQuantity)
        {
            _historicalProductOrderData = historicalProductOrderData;
            _historicalProductOrderedQuantity = historicalProductOrderedQuantity;
        }

        /// <summary>
        /// Returns UoM identifier.
        /// </summary>
        public string UoMInternalId
        {
            get { return _historicalProductOrderedQuantity.UoMInternalId; }
        }
        /// <summary>
        /// Returns a quantity.
        /// </summary>
        public decimal Quantity
        {
            get { return _historicalProductOrderedQuantity.Quantity; }
        }
        /// <summary>
        /// Returns a eached per uom.
        /// </summary>
        public decimal EachedPerUoM
        {
            get { return _historicalProductOrderedQuantity.EachedPerUoM; }
        }
        /// <summary>
        /// Returns a value without vat.
        /// </summary>
        public decimal ValueWithoutVAT
        {
            get { return _historicalProductOrderedQuantity.ValueWithoutVAT; }
        }
        /// <summary>
        /// Returns a final order create date.
        /// </summary>
        public DateTime Date
        {
            get { return _historicalProductOrderData.Date; }
        }
        /// <summary>
        /// Returns a final order number.
        /// </summary>
        public string OrderNumber
        {
            get { return _historicalProductOrderData.OrderNumber; }
        }
        /// <summary>
        /// Returns a type <see cref="OrderItemType"/> of this final order row.
        /// </summary>
        public OrderItemType ItemType
        {
            get
            {
                // Defaults to Standard, so any business-layer type not listed below is reported as
                // a standard row.
                OrderItemType type = OrderItemType.Standard;
                switch (_historicalProductOrderedQuantity.Type)
                {
                    case BusinessLayer.Documents.Orders.OrderItemTypeType.Standard:
                        type = OrderItemType.Standard;
                        break;
                    case BusinessLayer.Documents.Orders.OrderItemTypeType.CampaignConditionProduct:
                        type = OrderItemType.CampaignCondition;
                        break;
                    case BusinessLayer.Documents.Orders.OrderItemTypeType.CampaignProduct:
                        type = OrderItemType.Campaign;
                        break;
                }
                return type;
            }

        }

        internal blHistoricalProductOrderData BlHistoricalProductOrderData
        {
            get { return _historicalProductOrderData; }
        }
        internal blHistoricalProductOrderedQuantity BlHistoricalProductOrderedQuantity
        {
            get { return _historicalProductOrderedQuantity; }
        }

        /// <summary>
        /// Returns an awaitable task which when awaited returns UoM <see cref="ProductPackage"/>.
        /// </summary>
        /// <returns></returns>
        public async Task<ProductPackage> GetUoMAsync()
        {
            ProductPackage result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The package and the other related objects are optional; null is returned when
                // absent, not an exception.
                if(_historicalProductOrderedQuantity.UoM != null)
                    result = new ProductPackage(_historicalProductOrderedQuantity.UoM);
            });

            return result;
        }

        /// <summary>
        /// Returns an awaitable task which when awaited returns item row type <see cref="CodelistItem"/>.
        /// </summary>
        /// <returns></returns>
        public async Task<CodelistItem> GetItemTypeAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_historicalProductOrderedQuantity.ItemType != null)
                    result = new CodelistItem(_historicalProductOrderedQuantity.ItemType);
            });
            return result;
        }

        /// <summary>
        /// Returns an awaitable task which when awaited returns related compaign <see cref="Campaign"/>.
        /// </summary>
        /// <returns></returns>
        public async Task<Campaign> GetCampaignAsync()
        {
            Campaign result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if(_historicalProductOrderedQuantity.Campaign != null)
                    result = new Campaign(_historicalProductOrderedQuantity.Campaign);
            });
            return result;
        }

        /// <summary>
        /// Returns an awaitable task which when awaited returns related order row quantity data <see cref="OrderRowQuantitiesData"/>.
        /// </summary>
        /// <returns></returns>
        public async Task<OrderRowQuantitiesData> GetOrderRowQuantitiesDataAsync()
        {
            OrderRowQuantitiesData orderRowQuantitiesData = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                 // Quantity and UoMInternalId come from this quantity record, so the result
                 // describes this single historical row.
                 orderRowQuantitiesData = new OrderRowQuantitiesData(_historicalProductOrderedQuantity.GetOrderRowQuantityCollection(), Quantity, UoMInternalId, _historicalProductOrderedQuantity.GetAtomicQuantity());
            });
            
            return orderRowQuantitiesData;
        }
    }
}
