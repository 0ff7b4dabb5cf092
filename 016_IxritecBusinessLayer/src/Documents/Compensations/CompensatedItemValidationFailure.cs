/*
 * Reasons a compensated item fails validation: quantity below batch totals, missing batch numbers
 * or best-before dates, nested batch failures, custom checks, unit mismatch.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public enum CompensatedItemValidationFailure
    {
        QuantityIsLowerThanBatchesQuantity,
        BatchNumbersAreNotSpecified,
        BestBeforeDatesAreNotSpecified,
        OneOrMoreCompensationItemBatchValidationsFailed,
        CustomValidation,
        TakenProductIsInDifferentThanMinimalUom,
    }
}
