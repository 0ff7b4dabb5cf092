/*
 * Photo question that wraps a business-layer image question and reports itself as not sortable.
 */
using System.Threading.Tasks;
using BL = Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    public class ImageMonitoringQuestion : MonitoringQuestion
    {
        private readonly BL.ImageMonitoringQuestion _imageMonitoringQuestion;

        internal ImageMonitoringQuestion(BL.ImageMonitoringQuestion imageMonitoringQuestion)
            : base(imageMonitoringQuestion)
        {
            _imageMonitoringQuestion = imageMonitoringQuestion;
        }

        internal BL.ImageMonitoringQuestion BlImageMonitoringQuestion
        {
            get { return _imageMonitoringQuestion; }
        }

        public override bool IsSortable
        {
            get { return false; }
        }

        internal override async Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            var answer = await product.GetAnswerAsync(this);
            // Here "answered" means GetAnswerAsync returned anything other than null, instead of
            // the HasValue test that the other question types use.
            return answer != null;
        }
    }
}
