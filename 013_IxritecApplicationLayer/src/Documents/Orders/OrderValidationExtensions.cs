using System;
using System.Collections.Generic;
using System.Linq;
using BlOrderValidation = Ixritec.BusinessLayer.Documents.Orders.OrderValidation;
using BlOrderCustomValidationNavigationActionType = Ixritec.BusinessLayer.Documents.Orders.OrderCustomValidationNavigationActionType;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Reads the failures of a business-layer order validation as results of one failure
    /// enumeration of this layer.
    /// </summary>
    internal static class OrderValidationExtensions
    {
        /// <summary>
        /// Only the failures whose name T declares are returned, converted to T by name.
        /// </summary>
        internal static List<OrderValidationResult<T>> GetAllValidationResultForType<T>(this BlOrderValidation orderValidation)
        {
            return orderValidation.FailedValidations
                .Where(x => Enum.IsDefined(typeof(T), x.Identification.ToString()))
                .Select(x => new OrderValidationResult<T>(x.Type, (Enum)x.Identification, x.CustomValidationText, x.CustomValidationId, x.Campaign,
                    GetCustomValidationNavigationActionType(x.CustomValidationNavigationActionType)))
                .ToList();
        }

        /// <summary>
        /// Same mapping as EditableOrderDraft uses: header overview and header discounts go to the
        /// order header, rows to the rows, anything else to None.
        /// </summary>
        private static OrderCustomValidationNavigationActionType GetCustomValidationNavigationActionType(BlOrderCustomValidationNavigationActionType blCustomValidationNavigationActionType)
        {
            switch (blCustomValidationNavigationActionType)
            {
                case BlOrderCustomValidationNavigationActionType.OrderHeaderOverview:
                case BlOrderCustomValidationNavigationActionType.OrderHeaderDiscounts:
                    return OrderCustomValidationNavigationActionType.OrderHeader;
                case BlOrderCustomValidationNavigationActionType.OrderRows:
                    return OrderCustomValidationNavigationActionType.OrderRows;
                default:
                    return OrderCustomValidationNavigationActionType.None;
            }
        }
    }
}
