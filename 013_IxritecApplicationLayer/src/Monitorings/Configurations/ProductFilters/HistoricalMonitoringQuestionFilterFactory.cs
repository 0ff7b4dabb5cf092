/*
 * Factory that builds the historical variants of monitoring product filters for logical questions,
 * one-from-many questions and text static columns.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
    class HistoricalMonitoringQuestionFilterFactory : IMonitoringQuestionFilterFactory<HistoricalMonitoringProductFilter>
    {
        public HistoricalMonitoringProductFilter CreateLogicalQuestionFilter(MonitoringQuestion question)
        {
            return new HistoricalMonitoringProductAnswerToLogicalQuestionFilter(question);
        }

        public HistoricalMonitoringProductFilter CreateOneFromManyQuestionFilter(OneFromManyMonitoringQuestion oneFromManyMonitoringQuestion,
            List<OneFromManyMonitoringQuestionOption> options)
        {
            return new HistoricalMonitoringProductAnswerToOneFromManyQuestionFilter(oneFromManyMonitoringQuestion, options);
        }

        /// <summary>
        /// Text static columns reuse the one-from-many answer filter, with codelist items in place
        /// of question options.
        /// </summary>
        public HistoricalMonitoringProductFilter CreateTextStaticColumnFilter(ProductInfoTextStaticColumn textStaticColumn,
            List<CodelistItem> codelistItems)
        {
            return new HistoricalMonitoringProductAnswerToOneFromManyQuestionFilter(textStaticColumn, codelistItems);
        }
    }
}
