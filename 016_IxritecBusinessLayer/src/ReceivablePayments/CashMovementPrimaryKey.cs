/*
 * Identifies a cash movement by two ints, its own internal id and its cash desk's internal id;
 * outside the assembly both are read-only.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public struct CashMovementPrimaryKey
    {
        public CashMovementPrimaryKey(int cashMovementInternalId, int cashDeskInternalId) : this()
        {
            CashMovementInternalId = cashMovementInternalId;
            CashDeskInternalId = cashDeskInternalId;
        }

        public int CashMovementInternalId { get; internal set; }
        public int CashDeskInternalId { get; internal set; }
    }
}
