/*
 * Abstract base for application-layer payment items. It holds the business-layer item privately
 * and exposes only its Sum, with the business sign kept, so credit items can be negative.
 */
using BlReceivablePayments = Ixritec.BusinessLayer.ReceivablePayments;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    using Core.Attributes;

    public abstract class HistoricalReceivablePaymentItem
    {
        #region Fields

        private readonly BlReceivablePayments.HistoricalReceivablePaymentItem _historicalReceivablePaymentItem;
        #endregion

        #region Constructors

        internal HistoricalReceivablePaymentItem(BlReceivablePayments.HistoricalReceivablePaymentItem historicalReceivablePaymentItem)
        {
            _historicalReceivablePaymentItem = historicalReceivablePaymentItem;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Read through unchanged, sign included. Where a positive amount is needed,
        /// GetPaidSumAsync takes the absolute value of the same business Sum.
        /// </summary>
        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal Sum => _historicalReceivablePaymentItem.Sum;

        #endregion
    }
}
