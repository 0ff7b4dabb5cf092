/*
 * Collects the historical final compensations that share one compensation type codelist item and
 * totals them. Internal builders add compensations one at a time, and callers read the type, a
 * presenter over the list and the summed value.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Payments
{
    public class HistoricalPaymentCompensationTypeGroup
    {
        private readonly CodelistItem _compensationType;
        private readonly List<HistoricalPaymentFinalCompensation> _historicalPaymentFinalCompensations;
        private decimal? _value;

        internal HistoricalPaymentCompensationTypeGroup(CodelistItem codelistItem)
        {
            _compensationType = codelistItem;
            _historicalPaymentFinalCompensations = new List<HistoricalPaymentFinalCompensation>();
        }

        /// <summary>
        /// The total is cached on the first read. Compensations added afterwards through
        /// AddHistoricalPaymentFinalCompensation do not change the cached value. With no
        /// compensations the first read caches 0, not null.
        /// </summary>
        public decimal? Value => _value ?? (_value = _historicalPaymentFinalCompensations.Sum(x => x.Value));

        public CodelistItem CompensationType => _compensationType;

        /// <summary>
        /// Each read creates a new presenter over the same underlying list.
        /// </summary>
        public CollectionPresenter<HistoricalPaymentFinalCompensation> FinalCompensations =>
            new CollectionPresenter<HistoricalPaymentFinalCompensation>(_historicalPaymentFinalCompensations);

        internal void AddHistoricalPaymentFinalCompensation(
            HistoricalPaymentFinalCompensation historicalPaymentFinalCompensation)
        {
            _historicalPaymentFinalCompensations.Add(historicalPaymentFinalCompensation);
        }
    }
}
