/*
 * Internal receivable payment with a read-only customer, a settable customer id and a read-only
 * sum.
 */
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    internal interface IReceivablePayment
    {
        Customer Customer { get; }
        int CustomerInternalId { get; set; }
        decimal Sum { get; }
    }
}
