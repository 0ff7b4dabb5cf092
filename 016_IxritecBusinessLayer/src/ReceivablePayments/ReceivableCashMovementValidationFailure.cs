/*
 * Only failure code: custom cash movement validation.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public enum ReceivableCashMovementValidationFailure
    {
        CustomValidation
    }
}
