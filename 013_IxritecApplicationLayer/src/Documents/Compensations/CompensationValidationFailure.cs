/*
 * Document-level compensation failures: values 0 to 2 are implicit and no member takes 3, so
 * DeliveryDateInThePastIsNotAllowed is 4, CustomValidation 5, OverspentBudget 6 and
 * PayerWithCompensationBlock 7.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public enum CompensationValidationFailure
    {
        OneOrMoreCompensationItemValidationsFailed,
        OneOrMoreCompensatedItemValidationsFailed,
        MandatoryFieldHasNoValue,
        DeliveryDateInThePastIsNotAllowed = 4,
        CustomValidation = 5,
        OverspentBudget,
        PayerWithCompensationBlock
    }
}
