
/*
 * Supplies the user-facing texts for rapid order taking. Most members are error messages for an
 * input value that is empty, unreadable, not found, in the wrong format or not allowed; the header
 * of the upload result is the one exception.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    public interface IRapidOrderTakingMessageFormatter
    {
        /// <summary>
        /// The product messages cover an empty product, an unreadable id, an unknown product, and a
        /// product that is already in the order.
        /// </summary>
        string ProductEmptyErrorMessage { get; }

        string ProductIdReadErrorMessage { get; }

        string ProductNotFoundErrorMessage { get; }

        string ProductAlreadyInOrderErrorMessage { get; }

        string UnitEmptyErrorMessage { get; }

        string UnitReadErrorMessage { get; }

        string UnitNotFoundErrorMessage { get; }

        /// <summary>
        /// Used when the scanned product barcode does not belong to the chosen unit.
        /// </summary>
        string ProductBarcodeDoesNotMatchUnitErrorMessage { get; }

        string QuantityEmptyErrorMessage { get; }

        string QuantityReadErrorMessage { get; }

        /// <summary>
        /// The manual discount messages cover equal priorities, a missing discount, an exceeded
        /// limit, a value that is not allowed, and a bad format.
        /// </summary>
        string ManualDiscountsWithSamePriorityErrorMessage { get; }

        string NoManualDiscountErrorMessage { get; }

        string ManualDiscountLimitExceededErrorMessage { get; }

        string ManualDiscountValueIsNotAllowedErrorMessage { get; }

        string ManualDiscountIncorrectFormatErrorMessage { get; }

        /// <summary>
        /// This is the header text for the upload result and is not an error message.
        /// </summary>
        string UploadResultHeaderString { get; }

        string WholesalerIdReadErrorMessage { get; }

        string WholesalerNotFoundErrorMessage { get; }

        /// <summary>
        /// The delivery date messages cover a date in the past and a date that cannot be parsed.
        /// </summary>
        string DeliveryDateFromPastErrorMessage { get;  }

        string DeliveryDateFormatErrorMessage { get; }

        string DeliveryRemarkReadErrorMessage { get; }

        string BillToIdReadErrorMessage { get; }

        string BillToNotFoundErrorMessage { get; }

        string ShipToIdReadErrorMessage { get; }

        string ShipToNotFoundErrorMessage { get; }

        string PayerIdReadErrorMessage { get; }

        string PayerNotFoundErrorMessage { get; }

        string CustomerPONumberReadErrorMessage { get; }

        string TextReservedReadErrorMessage { get; }

        string IntegerReservedReadErrorMessage { get; }

        string DecimalReservedReadErrorMessage { get; }

        string NoteReadErrorMessage { get; }

        /// <summary>
        /// Used when the list of notification recipients is not in the expected format.
        /// </summary>
        string NotificationRecipientsFormatErrorMessage { get; }
    }
}
