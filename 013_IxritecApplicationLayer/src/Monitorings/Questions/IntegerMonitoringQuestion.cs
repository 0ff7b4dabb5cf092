/*
 * Integer question that exposes digit count and allowed ranges from its business-layer question.
 * It is sortable and overrides CanContainPhotoFragment to return true.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure;
using BL = Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    public class IntegerMonitoringQuestion : MonitoringQuestion
    {
        private readonly BL.IntegerMonitoringQuestion _integerMonitoringQuestion;

        internal IntegerMonitoringQuestion(BL.IntegerMonitoringQuestion integerMonitoringQuestion) 
            : base(integerMonitoringQuestion)
        {
            _integerMonitoringQuestion = integerMonitoringQuestion;
        }

        public int NumberOfDigits
        {
            get { return _integerMonitoringQuestion.NumberOfDigits; }
        }

        public System.Collections.Generic.IEnumerable<Range<decimal>> AllowedRanges
        {
            // The ranges are exposed as decimal ranges even though the question holds integers;
            // each read converts them and copies them into a new presenter.
            get { return new CollectionPresenter<Range<decimal>>(_integerMonitoringQuestion.AllowedRanges.Select(x=> new Range<decimal>(x)).ToList()); }
        }

        internal BL.IntegerMonitoringQuestion BlIntegerMonitoringQuestion
        {
            get { return _integerMonitoringQuestion; }
        }

        public override bool IsSortable
        {
            get { return true; }
        }
        
        public override bool CanContainPhotoFragment
        {
            get { return true; }
        }

        internal override async Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            var answer = await product.GetAnswerAsync(this);
            // A product is answered when its answer for this question has a value.
            return answer.HasValue;
        }
    }
}
