/*
 * Decimal-valued question that exposes digit count, decimal places, a read-only flag and allowed
 * ranges taken from the wrapped business-layer question. It is sortable. It reports a product as
 * answered when that product's answer for it has a value.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure;
using BL = Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    public class DecimalMonitoringQuestion : MonitoringQuestion
    {
        private readonly BL.DecimalMonitoringQuestion _decimalMonitoringQuestion;

        internal DecimalMonitoringQuestion(BL.DecimalMonitoringQuestion decimalMonitoringQuestion) 
            : base(decimalMonitoringQuestion)
        {
            _decimalMonitoringQuestion = decimalMonitoringQuestion;
        }

        public int NumberOfDigits
        {
            get { return _decimalMonitoringQuestion.NumberOfDigits; }
        }

        public int NumberOfDecimalPlaces
        {
            get { return _decimalMonitoringQuestion.NumberOfDecimalPlaces; }
        }

        public bool IsReadOnly
        {
            get { return _decimalMonitoringQuestion.IsReadOnly; }
        }

        public System.Collections.Generic.IEnumerable<Range<decimal>> AllowedRanges
        {
            // Each read builds a new list, converting every business-layer range to Range<decimal>
            // and wrapping the list in a presenter; nothing is cached between reads.
            get { return new CollectionPresenter<Range<decimal>>(_decimalMonitoringQuestion.AllowedRanges.Select(x=> new Range<decimal>(x)).ToList()); }
        }

        public override bool IsSortable
        {
            get { return true; }
        }

        internal BL.DecimalMonitoringQuestion BlDecimalMonitoringQuestion
        {
            get { return _decimalMonitoringQuestion; }
        }

        internal override async Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            // An answer without a value counts as unanswered.
            var answer = await product.GetAnswerAsync(this);
            return answer.HasValue;
        }
    }
}
