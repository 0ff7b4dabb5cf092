/*
 * Wraps a business-layer option for how a new order draft is filled from an existing order, and
 * gives it a display text and a string identifier. Both values are worked out again on each read.
 * A built-in option is identified by its data type, which picks a text from the injected
 * formatter. A custom option supplies its own text and Id.
 */
using System;
using Ixritec.ApplicationLayer.Documents.Orders.Data;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderCopyOption
    {
        private readonly IOrderCopyOptionFormatter _orderCopyOptionFormatter;

        /// <summary>
        /// Internal, so only this assembly creates instances; the formatter is used only by Text,
        /// and only for built-in options.
        /// </summary>
        internal OrderCopyOption(
            OrderDraftInitializationOption orderDraftInitializationOption,
            IOrderCopyOptionFormatter orderCopyOptionFormatter)
        {
            _orderCopyOptionFormatter = orderCopyOptionFormatter;
            BlOrderDraftInitializationOption = orderDraftInitializationOption;
        }

        internal OrderDraftInitializationOption BlOrderDraftInitializationOption { get; }

        public string Text => BlInitializationOptionToString();

        public string OrderCopyOptionInternalId => GetInternalId();

        /// <summary>
        /// The prefixes keep the two kinds apart: a built-in option of type All yields
        /// "BuiltIn_All", and a custom option with Id 7 yields "Custom_7". A non-built-in option
        /// that is not a CustomOrderDraftInitializationOption makes the cast throw
        /// InvalidCastException.
        /// </summary>
        private string GetInternalId()
        {
            if (BlOrderDraftInitializationOption.IsBuiltIn)
            {
                var orderDraftInitializationDataType =
                    ((BuildInOrderDraftInitializationOption)BlOrderDraftInitializationOption)
                    .OrderDraftInitializationDataType;

                return $"BuiltIn_{orderDraftInitializationDataType}";
            }

            return $"Custom_{((CustomOrderDraftInitializationOption)BlOrderDraftInitializationOption).Id}" ;
        }

        private string BlInitializationOptionToString()
        {
            if (BlOrderDraftInitializationOption.IsBuiltIn)
            {
                OrderDraftInitializationDataType orderDraftInitializationDataType =
                    ((BuildInOrderDraftInitializationOption)BlOrderDraftInitializationOption)
                    .OrderDraftInitializationDataType;
                switch (orderDraftInitializationDataType)
                {
                    case OrderDraftInitializationDataType.All:
                        return _orderCopyOptionFormatter.WithDiscounts;
                    case OrderDraftInitializationDataType.AllWithoutDiscounts:
                        return _orderCopyOptionFormatter.WithoutDiscounts;
                    case OrderDraftInitializationDataType.RowsOnlyWithDiscounts:
                        return _orderCopyOptionFormatter.RowsOnlyWithDiscounts;
                    case OrderDraftInitializationDataType.RowsOnlyWithoutDiscounts:
                        return _orderCopyOptionFormatter.RowsOnlyWithoutDiscounts;
                    // Any enum value other than the four mapped ones makes Text throw instead of
                    // returning a text.
                    default:
                        throw new InvalidOperationException(
                            $"Unknown OrderDraftInitializationDataType: {orderDraftInitializationDataType}");
                }
            }
            
            return ((CustomOrderDraftInitializationOption) BlOrderDraftInitializationOption).Text;
        }
    }
}
