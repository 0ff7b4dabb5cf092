/*
 * Reasons a compensation item fails validation: quantity above warehouse stock or below batch
 * totals, missing batch data, nested batch failures, custom checks, non-default unit.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public enum CompensationItemValidationFailure
    {
        QuantityIsGreaterThanAvailableQuantityInWarehouse,
        QuantityIsLowerThanBatchesQuantity,
        BatchNumbersAreNotSpecified,
        BestBeforeDatesAreNotSpecified,
        OneOrMoreCompensationItemBatchValidationsFailed,
        CustomValidation,
        GivenProductIsInDifferentThanDefaultUnit,
    }
}
