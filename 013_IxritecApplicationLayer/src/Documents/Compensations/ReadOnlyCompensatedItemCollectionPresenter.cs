/*
 * Adds two totals to a collection presenter of compensated items. Both are supplied by the caller
 * at construction and are never recalculated from the items, so they match the list only if the
 * caller computed them from it.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class ReadOnlyCompensatedItemCollectionPresenter : CollectionPresenter<ReadOnlyCompensatedItem>
    {
        private readonly decimal _sumTotalValue;
        private readonly decimal _sumTotalValueWithoutVAT;

        /// <summary>
        /// The list goes to the base presenter; the totals are stored as given and stay fixed for
        /// the presenter's lifetime.
        /// </summary>
        internal ReadOnlyCompensatedItemCollectionPresenter(List<ReadOnlyCompensatedItem> sourceCollection, decimal sumTotalValue, decimal sumTotalValueWithoutVAT) : base(sourceCollection)
        {
            _sumTotalValue = sumTotalValue;
            _sumTotalValueWithoutVAT = sumTotalValueWithoutVAT;
        }

        public decimal SumTotalValue
        {
            get
            {
                return _sumTotalValue;
            }
        }

        public decimal SumTotalValueWithoutVAT
        {
            get
            {
                return _sumTotalValueWithoutVAT;
            }
        }
    }
}
