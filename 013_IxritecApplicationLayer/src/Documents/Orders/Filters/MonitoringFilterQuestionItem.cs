/*
 * Pairs one question of a historical monitoring answer with the yes/no answer chosen for
 * filtering. The three constructors accept only logical, out-of-stock and distribution questions,
 * the three data types MonitoringProductFilter switches on. Each stores the question under the
 * common MonitoringQuestion type. Answer is settable and is read when the filter is applied.
 */
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Monitorings.Questions;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    public class MonitoringFilterQuestionItem
    {
        private readonly MonitoringQuestion _monitoringQuestion;
        private readonly HistoricalMonitoringAnswer _monitoringAnswer;

        /// <summary>
        /// Separate overloads mean only these three question kinds can be wrapped, and these are
        /// the kinds the product filter casts back to.
        /// </summary>
        internal MonitoringFilterQuestionItem(HistoricalMonitoringAnswer monitoringAnswer, LogicalMonitoringQuestion logicalMonitoringQuestion)
        {
            _monitoringQuestion = logicalMonitoringQuestion;
            _monitoringAnswer = monitoringAnswer;
        }

        internal MonitoringFilterQuestionItem(HistoricalMonitoringAnswer monitoringAnswer, OutOfStockMonitoringQuestion outOfStockMonitoringQuestion)
        {
            _monitoringQuestion = outOfStockMonitoringQuestion;
            _monitoringAnswer = monitoringAnswer;
        }

        internal MonitoringFilterQuestionItem(HistoricalMonitoringAnswer monitoringAnswer, DistributionMonitoringQuestion distributionMonitoringQuestion)
        {
            _monitoringQuestion = distributionMonitoringQuestion;
            _monitoringAnswer = monitoringAnswer;
        }

        /// <summary>
        /// Nullable because it is taken as is from the wrapped answer.
        /// </summary>
        public int? HistoricalMonitoringAnswerInternalId
        {
            get { return _monitoringAnswer.MonitoringAnswerInternalId; }
        }

        public string MonitoringName
        {
            get { return _monitoringAnswer.MonitoringDefinition.Name; }
        }

        public MonitoringQuestion MonitoringQuestion
        {
            get { return _monitoringQuestion; }
        }

        /// <summary>
        /// MonitoringProductFilter converts Yes to true, No to false, and any other value to null
        /// before filtering.
        /// </summary>
        public MonitoringBoolAnswer Answer { get; set; }

        internal HistoricalMonitoringAnswer HistoricalMonitoringAnswer
        {
            get { return _monitoringAnswer; }
        }
    }
}
