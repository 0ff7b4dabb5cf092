/*
 * Tile field for a customer, named by its role, such as bill-to name or customer address, with an
 * optional label. A null customer makes the field empty.
 */
using System;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    public class OrderTileCustomerInfoField : OrderTileFieldBase
    {
        public OrderTileCustomerInfoField(OrderTileCustomerInfoFieldName name, ICustomerInfo value, String label = null)
            : base(OrderTileFieldType.CustomerInfo, label)
        {
            Name = name;
            Value = value;
        }

        public OrderTileCustomerInfoFieldName Name { get; }

        public ICustomerInfo Value { get; }

        public override bool IsEmpty => Value == null;

        /// <summary>
        /// Only the CustomerAddress name reports the Customer context, so it is the only one that
        /// can be hidden once the customer is known.
        /// </summary>
        internal override FinalOrderKnownContext? Context => Name == OrderTileCustomerInfoFieldName.CustomerAddress ? FinalOrderKnownContext.Customer : (FinalOrderKnownContext?)null;
    }
}
