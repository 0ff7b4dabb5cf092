/*
 * A cash-type historical cash movement that adds no members of its own to the base class.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class HistoricalCashMovementOfTypeCash : HistoricalCashMovement
    {
        /// <summary>
        /// Being internal, only this assembly can create these; both ids pass unchanged to the base
        /// constructor.
        /// </summary>
        internal HistoricalCashMovementOfTypeCash(int cashDeskInternalId, int cashMovementInternalId) : base(cashDeskInternalId, cashMovementInternalId)
        {
        }
    }
}
