/*
 * Date-valued monitoring question that wraps its business-layer counterpart, exposes it to
 * internal callers and is always sortable.
 */
using System.Threading.Tasks;
using BL = Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    public class DateMonitoringQuestion : MonitoringQuestion
    {
        private readonly BL.DateMonitoringQuestion _dateMonitoringQuestion;

        internal DateMonitoringQuestion(BL.DateMonitoringQuestion dateMonitoringQuestion) 
            : base(dateMonitoringQuestion)
        {
            _dateMonitoringQuestion = dateMonitoringQuestion;
        }

        internal BL.DateMonitoringQuestion BlDateMonitoringQuestion
        {
            get { return _dateMonitoringQuestion; }
        }

        public override bool IsSortable
        {
            get { return true; }
        }

        /// <summary>
        /// A product counts as answered when its stored answer for this question has a value; a
        /// null answer means unanswered.
        /// </summary>
        internal override async Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            var answer = await product.GetAnswerAsync(this);
            return answer.HasValue;
        }
    }
}
