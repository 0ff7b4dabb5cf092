/*
 * Logical question that wraps its business-layer counterpart and exposes its positive value, and
 * that object, to internal callers.
 */
using System.Threading.Tasks;
using BL = Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    public class LogicalMonitoringQuestion : MonitoringQuestion
    {
        private readonly BL.LogicalMonitoringQuestion _logicalMonitoringQuestion;

        internal LogicalMonitoringQuestion(BL.LogicalMonitoringQuestion logicalMonitoringQuestion)
            : base(logicalMonitoringQuestion)
        {
            _logicalMonitoringQuestion = logicalMonitoringQuestion;
        }

        /// <summary>
        /// This is read straight from the business-layer question on every access.
        /// </summary>
        public bool PositiveValue
        {
            get { return _logicalMonitoringQuestion.PositiveValue; }
        }

        internal BL.LogicalMonitoringQuestion BlLogicalMonitoringQuestion
        {
            get { return _logicalMonitoringQuestion; }
        }

        public override bool IsSortable
        {
            get { return true; }
        }

        internal override async Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            var answer = await product.GetAnswerAsync(this);
            // The product is unanswered when its stored answer has no value; any value, positive
            // or not, counts as answered.
            return answer.HasValue;
        }
    }
}
