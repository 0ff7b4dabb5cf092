using System.Threading.Tasks;
using BlShelfLevelComplianceMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.ShelfLevelComplianceMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    /// <summary>
    /// Represents presentation shelf level compliance monitoring question.
    /// </summary>
    public class ShelfLevelComplianceMonitoringQuestion : MonitoringQuestion
    {
        /// <summary>
        /// The same instance that the base class holds, kept with its specific type.
        /// </summary>
        readonly BlShelfLevelComplianceMonitoringQuestion _shelfLevelComplianceMonitoringQuestion;

        /// <summary>
        /// Constructor for paring BL shelf level compliance monitoring question to AL shelf level compliance monitoring question
        /// </summary>
        /// <param name="distributionMonitoringQuestion">BL shelf level compliance monitoring question</param>
        internal ShelfLevelComplianceMonitoringQuestion(BlShelfLevelComplianceMonitoringQuestion distributionMonitoringQuestion)
            : base(distributionMonitoringQuestion)
        {
            // The parameter is named distributionMonitoringQuestion, but it is the shelf level
            // compliance question.
            _shelfLevelComplianceMonitoringQuestion = distributionMonitoringQuestion;
        }

        /// <summary>
        /// Gets information whether positive value is positive
        /// </summary>
        public bool PositiveValue { get { return _shelfLevelComplianceMonitoringQuestion.PositiveValue; } }

        /// <summary>
        /// Gets monitoring question sortability
        /// </summary>
        public override bool IsSortable { get { return true; } }

        /// <summary>
        /// Gets referenced BL presentation shelf level compliance monitoring question
        /// </summary>
        internal BlShelfLevelComplianceMonitoringQuestion BlShelfLevelComplianceMonitoringQuestion { get { return _shelfLevelComplianceMonitoringQuestion; } }

        /// <summary>
        /// Any non-null answer counts as answered, whatever its value.
        /// </summary>
        internal override async Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            var answer = await product.GetAnswerAsync(this);
            return answer != null;
        }
    }
}
