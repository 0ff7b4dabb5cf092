/*
 * Reasons a compensated item can fail validation, numbered from 0 in the order declared.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public enum CompensatedItemValidationFailure
    {
        BatchNumbersAreNotSpecified,
        BestBeforeDatesAreNotSpecified,
        CustomValidation,
        OverspentBudget,
        TakenProductIsInDifferentThanMinimumUnit,
    }
}
