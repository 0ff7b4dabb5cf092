/*
 * Batch validation failure for a compensation item; its one member has value 0.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public enum CompensationItemBatchesValidationFailure
    {
        QuantityIsLowerThanBatchesQuantity
    }
}
