/*
 * Reasons a compensation item can fail validation, covering warehouse quantity, batches,
 * best-before dates, custom checks, budget and units.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public enum CompensationItemValidationFailure
    {
        QuantityIsGreaterThanAvailableQuantityInWarehouse,
        BatchNumbersAreNotSpecified,
        BestBeforeDatesAreNotSpecified,
        CustomValidation,
        OverspentBudget,
        GivenProductIsInDifferentThanDefaultUnit,
    }
}
