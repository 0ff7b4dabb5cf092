/*
 * Internal cash movement contract: the desk and direction are read-only, while the sum, the text
 * fields and the optional decimal and integer fields can be set.
 */
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    internal interface ICashMovement
    {
        CashDesk CashDesk { get; }
        CashFlowDirection CashFlowDirection { get; }
        decimal Sum { get; set; }
        string Description { get; set; }
        string Note { get; set; }
        string TextField { get; set; }
        decimal? DecimalField { get; set; }
        int? IntegerField { get; set; }
    }
}
