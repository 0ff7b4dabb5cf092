/*
 * Order-level validation failures; values 0 to 2 are implicit, and no member takes 3.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum OrderValidationFailure
    {
        OneOrMoreOrderItemValidationsFailed,
        OneOrMoreOneTimePartnerValidationsFailed,
        MandatoryFieldHasNoValue,
        DeliveryDateInThePastIsNotAllowed = 4,
        DeliveryDateBeyondDeliveryDaysForCustomer = 5,
        CustomValidation = 6,
        /// <summary>
        /// After CustomValidation = 6 the rest count on implicitly, so DeliveryDayShouldBeSet is 7
        /// and DiscountBudgtNotAllocatedForTerritory is 19.
        /// </summary>
        DeliveryDayShouldBeSet,
        OverspentBudgetOnCommitment,
        OverspentBudgetOnDiscounts,
        DisallowToCreateOrderForCustomerWithCreditBlock,
        EmptyPayer,
        PayerWithOrderBlock,
        DisallowDeliveryDateForNonWorkingDaysAndWeekends,
        MoreCampaignProductsThanPossible,
        ZeroCampaignProducts,
        MaximalUsageOfCampaignHasBeenReached,
        DisallowEmptyPONumberForCustomersWithMandatoryPONumber,
        SpendingBudgedNotAllowedForSecondaryTerritoryUser,
        DiscountBudgtNotAllocatedForTerritory
    }
}
