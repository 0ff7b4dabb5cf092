/*
 * Creates editable product filters from monitoring questions and static columns through the
 * IMonitoringQuestionFilterFactory interface. Each method just wraps its arguments in a new filter
 * object.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
    class EditableMonitoringQuestionFilterFactory : IMonitoringQuestionFilterFactory<EditableMonitoringProductFilter>
    {
        public EditableMonitoringProductFilter CreateLogicalQuestionFilter(MonitoringQuestion question)
        {
            return new EditableMonitoringProductAnswerToLogicalQuestionFilter(question);
        }

        public EditableMonitoringProductFilter CreateOneFromManyQuestionFilter(OneFromManyMonitoringQuestion oneFromManyMonitoringQuestion, List<OneFromManyMonitoringQuestionOption> options)
        {
            return new EditableMonitoringProductAnswerToOneFromManyQuestionFilter(oneFromManyMonitoringQuestion, options);
        }

        public EditableMonitoringProductFilter CreateTextStaticColumnFilter(ProductInfoTextStaticColumn textStaticColumn, List<CodelistItem> codelistItems)
        {
            // A text static column and its codelist items are represented by the same
            // one-from-many answer filter class used for one-from-many questions, reached through
            // a different constructor.
            return new EditableMonitoringProductAnswerToOneFromManyQuestionFilter(textStaticColumn, codelistItems);
        }
    }
}
