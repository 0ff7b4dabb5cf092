/*
 * Pairs receivable-only payment items with their total, which the caller supplies.
 * GetHistoricalReceivablePaymentItemCollectionAsync accumulates that total over exactly the items
 * it adds, so the two agree.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    using System.Collections.Generic;
    using Core.Presenters;

    public class HistoricalReceivablePaymentItemCollectionPresenter : CollectionPresenter<HistoricalReceivablePaymentItemOfTypeReceivable>
    {
        #region Fields

        private readonly decimal _sumReceivables;

        #endregion

        #region Constructors

        internal HistoricalReceivablePaymentItemCollectionPresenter(List<HistoricalReceivablePaymentItemOfTypeReceivable> sourceCollection, decimal sumReceivables)
            : base(sourceCollection)
        {
            _sumReceivables = sumReceivables;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the stored total; it is not recomputed if the underlying list changes.
        /// </summary>
        public decimal Sum
        {
            get { return _sumReceivables; }
        }

        #endregion
    }
}
