/*
 * Order item failure reasons; values 0 to 8 are implicit, then 10 to 13 are set explicitly.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum OrderItemValidationFailure
    {
        MandatoryFieldHasNoValue,
        CantAddOnlyListedProducts,
        CantAddProductsWithoutMinimalUnit,
        AvailableComboProductQtyForCustomerWasExceeded,
        AvailableComboProductQtyForActivityWasExceeded,
        CustomValidation,
        QuantityReturnableDoesNotMeetRequirements,
        DeliveryScheduleDateInThePastIsNotAllowed,
        DeliveryScheduleDateBeyondDeliveryDaysForCustomer,
        /// <summary>
        /// No member takes 9, so MissingChangeReason is 10, not 9.
        /// </summary>
        MissingChangeReason = 10,
        CantAddProductsInNotDefaultUom = 11,
        ProductQuotaWasExceeded = 12,
        OrderMoreToNextPackaging = 13
    }
}
