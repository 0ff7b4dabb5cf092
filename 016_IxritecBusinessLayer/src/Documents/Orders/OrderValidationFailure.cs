/*
 * Reasons a whole order fails validation: nested item or one-time partner failures, header fields,
 * signature, delivery date rules, payer and credit blocks, PO number, campaign limits and budgets.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    public enum OrderValidationFailure
    {
        OneOrMoreOrderItemValidationsFailed,
        OneOrMoreOneTimePartnerValidationsFailed,
        MandatoryFieldHasNoValue,
        SignatureIsMandatory,
        DeliveryDateInThePastIsNotAllowed,
        DeliveryDateBeyondDeliveryDaysForCustomer,
        CustomValidation,
        OverspentBudget,
        /// <summary>
        /// The explicit 10 leaves 8 and 9 unnamed; the members after it continue implicitly from 11
        /// up to 20 for NoCampaignIsInBudget.
        /// </summary>
        DisallowToCreateOrderForCustomerWithCreditBlock = 10,
        EmptyPayer,
        PayerWithOrderBlock,
        DisallowDeliveryDateForNonWorkingDaysAndWeekends,
        MoreCampaignProductsThanPossible,
        ZeroCampaignProducts,
        MaximalUsageOfCampaignHasBeenReached,
        DisallowEmptyPONumberForCustomersWithMandatoryPONumber,
        SpendingBudgedNotAllowedForSecondaryTerritoryUser,
        DiscountBudgtNotAllocatedForTerritory,
        NoCampaignIsInBudget,
    }
}
