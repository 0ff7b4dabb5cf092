/*
 * Which receivables to show for a customer, with All as 0.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public enum ReceivableDisplayType
    {
        All,
        CustomerReceivables,
        CustomerIsPayer,
        CustomerDefaultPayer,
        SoldTo
    }
}
