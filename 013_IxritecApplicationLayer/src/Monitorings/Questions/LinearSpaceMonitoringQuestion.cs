/*
 * Linear-space question that wraps its business-layer counterpart and is sortable. It treats a
 * product as answered when the product's answer for it has a value.
 */
using System.Threading.Tasks;
using BL = Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    public class LinearSpaceMonitoringQuestion : MonitoringQuestion
    {
        private readonly BL.LinearSpaceMonitoringQuestion _linearSpaceMonitoringQuestion;

        internal LinearSpaceMonitoringQuestion(BL.LinearSpaceMonitoringQuestion monitoringQuestion)
            : base(monitoringQuestion)
        {
            _linearSpaceMonitoringQuestion = monitoringQuestion;
        }

        /// <summary>
        /// Lets other application-layer classes reach the wrapped business object directly.
        /// </summary>
        internal BL.LinearSpaceMonitoringQuestion BlLinearSpaceMonitoringQuestion
        {
            get { return _linearSpaceMonitoringQuestion; }
        }

        public override bool IsSortable
        {
            get { return true; }
        }

        internal override async Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            var answer = await product.GetAnswerAsync(this);
            return answer.HasValue;
        }
    }
}
