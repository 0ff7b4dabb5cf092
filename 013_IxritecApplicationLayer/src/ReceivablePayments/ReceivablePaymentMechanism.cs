/*
 * Spreads the money available for a payment across the payment items. The total is the sum of the
 * cash desk movements plus the unpaid remainder of each credit. Items are filled greedily in order
 * of due date, then smallest remaining balance, then InternalId. Each item gets the lesser of its
 * remaining balance and what is left, so later items may get zero. For example, with 150 available
 * and remainders of 100 and 80 in that order, the items get 100 and 50. The callback fires only
 * for items whose sum changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.ReceivablePayments;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    internal class ReceivablePaymentMechanism : ReceivablePaymentMechanismBase
    {
        internal override async Task UpdatePaidSumOfPaymentItems(IEnumerable<ReceivablePaymentItem> pamentItems,
            IEnumerable<Credit> credits, IEnumerable<IReceivableCashMovement> cashDesksMovements, Action<ReceivablePaymentItem> paymentItemChanged)
        {
            // The movements are the business layer's: its cash and cheque movements are both its
            // EditableCashMovement, which carries the Sum.
            var cashDeskMovements = cashDesksMovements.Cast<BusinessLayer.ReceivablePayments.EditableCashMovement>();
            // Cast throws InvalidCastException if any movement is not that business-layer type.
            decimal amount = cashDeskMovements.Sum(x => x.Sum);
            decimal credit = 0;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Each credit contributes SumOverall - SumPaid, its unused part, computed on the
                // custom scheduler.
                credit = credits.Sum(x => x.SumOverall - x.SumPaid);				
            });

            amount += credit;

            // The InternalId tie-break makes the order deterministic when due date and remaining
            // balance are equal.
            foreach (var paymentItem in pamentItems.OrderBy(x => x.Receivable.DueDate)
                                                   .ThenBy(x => x.Receivable.SumOverall - x.Receivable.SumPaid)
                                                   .ThenBy(x => x.Receivable.InternalId))
            {
                decimal itemSum = paymentItem.Receivable.SumOverall - paymentItem.Receivable.SumPaid;
                // The allocation is capped by the item's remaining balance; once amount reaches
                // zero, every further item gets zero.
                decimal newSumPaid = amount > itemSum ? itemSum : amount;
                // An unchanged item is neither rewritten nor reported, so the callback sees only
                // real changes.
                if (newSumPaid != paymentItem.SumPaid)
                {
                    paymentItem.SumPaid = newSumPaid;
                    paymentItemChanged(paymentItem);
                }

                // Deducting the allocated part keeps amount from going below zero while balances
                // are non-negative.
                amount -= newSumPaid;
            }
        }
    }
}
