/*
 * Provides a yes/no filter that, when set to true, applies the given out-of-stock question to the
 * builder with true as the wanted answer.
 */
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.BusinessLayer.Monitorings;
using System.Linq;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class HistoricalMonitoringProductOutOfStockIsFilter : HistoricalMonitoringProductLogicalFilter
    {
        private readonly Questions.OutOfStockMonitoringQuestion _monitoringQuestion;


        internal HistoricalMonitoringProductOutOfStockIsFilter(Questions.OutOfStockMonitoringQuestion monitoringQuestion)
            : base(HistoricalMonitoringProductFilterType.OutOfStockIs, filter => ExecuteSetFilter(filter, monitoringQuestion))
        {
            _monitoringQuestion = monitoringQuestion;
        }


        public Questions.OutOfStockMonitoringQuestion MonitoringQuestion => _monitoringQuestion;


        /// <summary>
        /// Always true, because the logical base always offers both true and false.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();


        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, Questions.OutOfStockMonitoringQuestion monitoringQuestion)
        {
            // Casts to the business-layer out-of-stock question, which throws InvalidCastException
            // on any other type, and passes AnswerBeforeAnswerFromDigitalMerchandising as the
            // answer preference and true as the wanted answer.
            filter.FilterProductsWithAnswer((Ixritec.BusinessLayer.Monitorings.OutOfStockMonitoringQuestion)monitoringQuestion.BlMonitoringQuestion, PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising, true);
            return Task.FromResult(0);
        }
    }
}
