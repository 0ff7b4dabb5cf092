/*
 * Keeps the payment items of one receivable payment, keyed by the internal id of the open item
 * each one pays, so an item is found and removed by its open item rather than by reference. Unlike
 * the cash movement collection, it writes nothing to the temporary repository. Items live only in
 * memory until EditableReceivablePayment.Save inserts them.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class EditableReceivablePaymentItemCollection : KeyCollection<int, EditableReceivablePaymentItem>
    {
        internal EditableReceivablePaymentItemCollection()
        {
        }

        public EditableReceivablePaymentItem GetPaymentItem(int openItemInternalId)
        {
            return GetObjectWithKey(openItemInternalId);
        }

        public EditableReceivablePaymentItem GetPaymentItemAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public EditableReceivablePaymentItem AddPaymentItem(OpenItem openItem, decimal sum)
        {
            var paymentItem = new EditableReceivablePaymentItem
            {
                OpenItem = openItem,
                Sum = sum
            };
            AddItem(openItem.OpenItemInternalId, paymentItem);
            return paymentItem;
        }

        public void RemovePaymentItem(EditableReceivablePaymentItem receivablePaymentItem)
        {
            RemoveItem(receivablePaymentItem.OpenItem.OpenItemInternalId);
        }
    }
}
