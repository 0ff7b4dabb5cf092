using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile
{
    /// <summary>
    /// The tile layout of one order type. It holds no order data and is shared by all orders of the
    /// type; the rows are produced for each order.
    /// </summary>
    internal class OrderTileDefinition
    {
        private readonly List<OrderTileRowDefinition> _rowDefinitions;

        public OrderTileDefinition(List<OrderTileRowDefinition> rowDefinitions)
        {
            _rowDefinitions = rowDefinitions;
        }

        /// <summary>
        /// Only drafts and final orders carry tile data; another kind of order throws.
        /// </summary>
        public async Task<List<OrderTileRow>> GetTileRowsAsync(Order order, List<FinalOrderKnownContext> knownContexts)
        {
            var orderData = (IOrderCommonData)order;
            var rows = new List<OrderTileRow>();
            foreach (var rowDefinition in _rowDefinitions)
            {
                rows.Add(await rowDefinition.GetTileRowAsync(orderData, knownContexts));
            }

            return rows;
        }
    }
}
