using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using BlReadOnlyOrderItem = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// A stored order item of a final order, shown read-only. Items created without the order's
    /// configuration (payments) have no fields.
    /// </summary>
    public class ReadOnlyOrderItem
    {
        private readonly OrderConfiguration _orderConfiguration;

        private protected ReadOnlyOrderItem(BlReadOnlyOrderItem readOnlyOrderItem, OrderConfiguration orderConfiguration)
        {
            BlIReadOnlyOrderItem = readOnlyOrderItem;
            _orderConfiguration = orderConfiguration;
        }

        internal static ReadOnlyOrderItem Create(BlReadOnlyOrderItem readOnlyOrderItem)
        {
            return new ReadOnlyOrderItem(readOnlyOrderItem, null);
        }

        internal static ReadOnlyOrderItem Create(BlReadOnlyOrderItem readOnlyOrderItem, Order order, OrderConfiguration orderConfiguration)
        {
            return new ReadOnlyOrderItem(readOnlyOrderItem, orderConfiguration);
        }

        public static string VATLabel => BlReadOnlyOrderItem.VATLabel;

        public static string VAT2Label => BlReadOnlyOrderItem.VAT2Label;

        public static string VAT3Label => BlReadOnlyOrderItem.VAT3Label;

        internal BlReadOnlyOrderItem BlIReadOnlyOrderItem { get; }

        internal BusinessLayer.Products.Product Product => BlIReadOnlyOrderItem.Product;

        internal BusinessLayer.GeneralInfo.GenInfoCollection GenInfoCollection => BlIReadOnlyOrderItem.GenInfoCollection;

        public decimal Quantity => BlIReadOnlyOrderItem.Quantity;

        /// <summary>
        /// The stored item carries no rejected quantity, so a read-only item is never of the
        /// rejected type.
        /// </summary>
        public OrderItemTypeValue ItemType => new OrderItemTypeValue(BlIReadOnlyOrderItem.Type, null, false);

        /// <summary>
        /// The item fields as the order type's configuration lays them out.
        /// </summary>
        public Task<FieldsPresenter> GetAvailableOrderItemFieldsAsync()
        {
            return _orderConfiguration.GetAvailableOrderItemFieldsAsync(this);
        }
    }
}
