using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products;
using blHistoricalProductOrderData = Ixritec.BusinessLayer.Documents.Orders.HistoricalProductOrderData;
using blHistoricalProductOrderedQuantity = Ixritec.BusinessLayer.Documents.Orders.HistoricalProductOrderedQuantity;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Represents object which contains historical data of products of a final order.
    /// </summary>
    public class HistoricalOrderProductItemData
    {
        /// <summary>
        /// Pairs the data with a position, which lets a list consumer identify the row; the value
        /// is taken as given and not checked.
        /// </summary>
        internal HistoricalOrderProductItemData(HistoricalProductOrderData historicalProductOrderData, int index)
        {
            Data = historicalProductOrderData;
            Index = index;
        }

        /// <summary>
        /// Returns an index.
        /// </summary>
        public int Index { get; }
        /// <summary>
        /// Returns an historical data <see cref="HistoricalProductOrderData"/>.
        /// </summary>
        public HistoricalProductOrderData Data { get; }

    }
}
