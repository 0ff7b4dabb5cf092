/*
 * Key combining an integer payment item type with the item's internal id; both are public and
 * settable after construction.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys
{
    public struct PaymentItemPrimaryKey
    {
        public PaymentItemPrimaryKey(int paymentItemType, int paymentItemInternalId) : this()
        {
            PaymentItemType = paymentItemType;
            PaymentItemInternalId = paymentItemInternalId;
        }

        public int PaymentItemType { get; set; }

        public int PaymentItemInternalId { get; set; }
    }
}
