/*
 * A collection presenter over BudgetSpending rows that also carries two caller-supplied totals.
 * The sums are stored exactly as given and never recomputed from the list, so they match the rows
 * only if the caller derived them from the same collection.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Budgets
{
    public class BudgetSpendingCollectionPresenter : CollectionPresenter<BudgetSpending>
    {
        private readonly decimal _sumOverSpend;
        private readonly decimal _sumAmount;

        public BudgetSpendingCollectionPresenter(List<BudgetSpending> sourceCollection, decimal sumOverSpend,
            decimal sumAmount)
            : base(sourceCollection)
        {
            _sumOverSpend = sumOverSpend;
            _sumAmount = sumAmount;
        }

        public decimal SumOverSpend
        {
            get { return _sumOverSpend; }
        }

        public decimal SumAmount
        {
            get { return _sumAmount; }
        }
    }
}
