/*
 * Public cash movement view that exposes its desk and a validation result.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public interface IReceivableCashMovement
    {
        CashDesk CashDesk { get; }
        ReceivableCashMovementValidation Validate();
    }
}
