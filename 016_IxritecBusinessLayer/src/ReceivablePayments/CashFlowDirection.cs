/*
 * Direction of a cash movement: in (0) or out (1).
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public enum CashFlowDirection
    {
        CashIn,
        CashOut
    }
}
