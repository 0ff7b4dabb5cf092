/*
 * Holds the historical compensation items that belong to one final compensation and keeps a
 * running sum of their values without VAT. Internal callers add items, and Value reflects every
 * item added so far.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Compensations;

namespace Ixritec.ApplicationLayer.Payments
{
    public class HistoricalPaymentFinalCompensation
    {
        private readonly FinalCompensation _finalCompensation;
        private readonly List<HistoricalPaymentCompensationItem> _historicalPaymentCompensationItems;
        /// <summary>
        /// Starts at the decimal default of 0 and grows only through
        /// AddHistoricalPaymentCompensationItem.
        /// </summary>
        private decimal _value;

        internal HistoricalPaymentFinalCompensation(FinalCompensation finalCompensation)
        {
            _finalCompensation = finalCompensation;
            _historicalPaymentCompensationItems = new List<HistoricalPaymentCompensationItem>();
        }

        public FinalCompensation FinalCompensation => _finalCompensation;

        public CollectionPresenter<HistoricalPaymentCompensationItem> CompensationItems =>
            new CollectionPresenter<HistoricalPaymentCompensationItem>(_historicalPaymentCompensationItems);

        public decimal Value => _value;

        internal void AddHistoricalPaymentCompensationItem(
            HistoricalPaymentCompensationItem historicalPaymentCompensationItem)
        {
            _historicalPaymentCompensationItems.Add(historicalPaymentCompensationItem);
            // Adding the same item twice counts its value twice, because the list has no duplicate
            // check.
            _value += historicalPaymentCompensationItem.Value;
        }
    }
}
