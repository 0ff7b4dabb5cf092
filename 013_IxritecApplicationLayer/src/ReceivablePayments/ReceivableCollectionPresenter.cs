/*
 * Extends the collection presenter with totals for the receivables it lists. The three sums are
 * supplied by the creator and are not computed from the list here.
 */
using Ixritec.ApplicationLayer.Core.Presenters;

using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class ReceivableCollectionPresenter : CollectionPresenter<Receivable>
    {
        private readonly decimal _sumOverall;
        private readonly decimal _sumPaid;
        private readonly decimal _sumOverDue;


        internal ReceivableCollectionPresenter(List<Receivable> sourceCollection, decimal sumOverall, decimal sumPaid, decimal sumOverDue)
            : base(sourceCollection)
        {
            _sumOverall = sumOverall;
            _sumPaid = sumPaid;
            _sumOverDue = sumOverDue;
        }

        public decimal SumOverall => _sumOverall;

        public decimal SumPaid => _sumPaid;

        public decimal SumOverDue => _sumOverDue;
    }
}
