/*
 * One open item paid in a receivable payment, with the amount applied to it; only the collection
 * sets OpenItem, while Sum stays publicly editable.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class EditableReceivablePaymentItem : IReceivablePaymentItem
    {
        internal EditableReceivablePaymentItem()
        {
        }

        public OpenItem OpenItem { get; internal set; }

        public decimal Sum { get; set; }
    }
}
