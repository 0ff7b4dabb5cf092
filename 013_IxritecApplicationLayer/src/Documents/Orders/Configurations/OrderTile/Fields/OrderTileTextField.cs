/*
 * Tile field for a named text value with an optional label, which maps the customer name and phone
 * names to the Customer context.
 */
using System;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    public class OrderTileTextField : OrderTileFieldBase
    {
        public OrderTileTextField(OrderTileTextFieldName name, String value, String label = null)
            : base(OrderTileFieldType.Text, label)
        {
            Name = name;
            Value = value;
        }

        public OrderTileTextFieldName Name { get; }

        public String Value { get; }

        /// <summary>
        /// Whitespace counts as empty too; for example, a value of "  " is empty and is dropped
        /// when the field is set to hide if empty.
        /// </summary>
        public override bool IsEmpty => String.IsNullOrWhiteSpace(Value);

        /// <summary>
        /// The four customer names, the phone and the mobile report the Customer context, so
        /// OrderTileFieldDefinition drops them when HideInContext is set and the customer is known.
        /// Every other name returns null.
        /// </summary>
        internal override FinalOrderKnownContext? Context
        {
            get
            {
                switch (Name)
                {
                    case OrderTileTextFieldName.CustomerName:
                    case OrderTileTextFieldName.CustomerName2:
                    case OrderTileTextFieldName.CustomerName3:
                    case OrderTileTextFieldName.CustomerName4:
                    case OrderTileTextFieldName.CustomerPhone:
                    case OrderTileTextFieldName.CustomerMobile:
                        return FinalOrderKnownContext.Customer;
                }

                return null;
            }
        }
    }
}
