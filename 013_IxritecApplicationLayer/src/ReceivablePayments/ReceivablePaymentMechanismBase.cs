/*
 * Contract for allocating available funds to payment items, reporting each changed item through
 * the callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.ReceivablePayments;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    internal abstract class ReceivablePaymentMechanismBase
    {
        internal abstract Task UpdatePaidSumOfPaymentItems(IEnumerable<ReceivablePaymentItem> pamentItems,
            IEnumerable<Credit> credits, IEnumerable<IReceivableCashMovement> cashDesksMovements, Action<ReceivablePaymentItem> paymentItemChanged);
    }
}
