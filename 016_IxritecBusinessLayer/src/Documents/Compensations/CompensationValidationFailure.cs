/*
 * Reasons a whole compensation fails validation: nested item or compensated-item failures, missing
 * fields or signature, a past delivery date, budget overspend, or a blocked payer.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public enum CompensationValidationFailure
    {
        OneOrMoreCompensationItemValidationsFailed,
        OneOrMoreCompensatedItemValidationsFailed,
        MandatoryFieldHasNoValue,
        SignatureIsMandatory,
        DeliveryDateInThePastIsNotAllowed,
        CustomValidation,
        OverspentBudget,
        PayerWithCompensationBlock,
    }
}
