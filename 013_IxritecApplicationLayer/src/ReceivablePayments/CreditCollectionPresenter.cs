/*
 * A collection presenter of credits that also carries a total supplied by the caller; the total is
 * not recomputed from the list.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class CreditCollectionPresenter : CollectionPresenter<Credit>
    {
        private readonly decimal _sumCredit;


        public decimal SumCredit => _sumCredit;

        internal CreditCollectionPresenter(List<Credit> sourceCollection, decimal sumCredit) : base(sourceCollection)
        {
            _sumCredit = sumCredit;
        }
    }
}
