/*
 * Reasons an order item fails validation: mandatory fields, listing and unit rules, combo quantity
 * limits, delivery schedule dates, change reasons, quotas and packaging.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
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
        AvailableComboProductQtyForCustomerGroupWasExceeded,
        MissingChangeReason,
        CantAddProductsInNotDefaultUom,
        ProductQuotaWasExceeded,
        /// <summary>
        /// Last member, value 13; inserting a member earlier would shift every later value.
        /// </summary>
        OrderMoreToNextPackaging,
    }
}
