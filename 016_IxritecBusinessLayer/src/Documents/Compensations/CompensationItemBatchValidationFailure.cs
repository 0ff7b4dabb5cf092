/*
 * The only failure for a compensation item batch: a mandatory field has no value.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public enum CompensationItemBatchValidationFailure
    {
        MandatoryFieldHasNoValue,
    }
}
