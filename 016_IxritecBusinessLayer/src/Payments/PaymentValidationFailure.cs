/*
 * Reasons a payment fails validation: a missing method, item and total amount limits, a missing
 * signature or contact name, check number rules, a missing bank name or photo, an overspent
 * budget, and a day limit. Values are implicit and start at 0.
 */
namespace Ixritec.BusinessLayer.Payments
{
    public enum PaymentValidationFailure
    {
        PaymentMethodHasNoValue,
        OneOrMorePaymentItemHigherThanMaxValue,
        ContactSignatureOrContactNameIsMandatory,
        CheckNumberIsMandatory,
        CheckNumberHasBeenAlreadyUsed,
        CheckNumberLengthIsNotBetweenMinValueAndMaxValue,
        ValuePaidInPaymentIsLowerThanMinValueOrHigherThanMaxValue,
        OverspentBudget,
        PaymentDayLimitExceeded,
        CheckBankNameIsMandatory,
        CheckPhotoIsMandatory
    }
}
