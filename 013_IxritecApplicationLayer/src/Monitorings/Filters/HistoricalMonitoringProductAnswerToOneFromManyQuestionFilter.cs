/*
 * Provides a multi-select filter over the answers to a single-choice question, or over the
 * codelist values of a product-info text column. Each constructor wraps the given options as
 * MonitoringProductManyFromManyFilterOption entries, appends one Empty entry and passes the base a
 * lambda bound to its question. When the base SetFilter runs with a non-empty selection, the
 * matching ExecuteSetFilter overload splits the selection into business-layer values plus an empty
 * flag. It then hands both to the builder.
 */
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns;
using Ixritec.BusinessLayer.Monitorings;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class HistoricalMonitoringProductAnswerToOneFromManyQuestionFilter : HistoricalMonitoringProductManyFromManyFilter<MonitoringProductManyFromManyFilterOption>
    {
        private readonly Questions.MonitoringQuestion _monitoringQuestion;


        /// <summary>
        /// Question variant: the options come from the question's own options, and the selection is
        /// applied as a question-answer filter.
        /// </summary>
        internal HistoricalMonitoringProductAnswerToOneFromManyQuestionFilter(Questions.OneFromManyMonitoringQuestion oneFromManyQuestion,
            IEnumerable<Questions.OneFromManyMonitoringQuestionOption> availableValues) :
            base(HistoricalMonitoringProductFilterType.AnswerToOneFromManyQuestion, GetAvailableValues(availableValues),
                (filterBuilder, filterOptions) => ExecuteSetFilter(filterBuilder, filterOptions, oneFromManyQuestion))
        {
            _monitoringQuestion = oneFromManyQuestion;
        }

        /// <summary>
        /// Static-column variant: the options are codelist items, and the selection is applied
        /// through the builder's text static column filter.
        /// </summary>
        internal HistoricalMonitoringProductAnswerToOneFromManyQuestionFilter(ProductInfoTextStaticColumn monitoringQuestion,
            IEnumerable<Codelists.CodelistItem> availableValues) :
            base(HistoricalMonitoringProductFilterType.AnswerToOneFromManyQuestion, GetAvailableValues(availableValues),
                (filterBuilder, filterOptions) => ExecuteSetFilter(filterBuilder, filterOptions, monitoringQuestion))
        {
            _monitoringQuestion = monitoringQuestion;
        }


        public string Label => _monitoringQuestion.Text;


        /// <summary>
        /// Always true, because GetAvailableValues always appends the Empty entry, even when no
        /// options are passed in.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();


        #region Constructor Helpers

        /// <summary>
        /// Keeps the input order and adds the Empty entry last; for three options the result has
        /// four entries, and the fourth has InternalId -1.
        /// </summary>
        private static IEnumerable<MonitoringProductManyFromManyFilterOption> GetAvailableValues(
            IEnumerable<Questions.OneFromManyMonitoringQuestionOption> availableValues)
        {
            var valueList = new List<MonitoringProductManyFromManyFilterOption>();

            foreach (var questionOption in availableValues)
            {
                valueList.Add(new MonitoringProductManyFromManyFilterOption(questionOption));
            }
            valueList.Add(new MonitoringProductManyFromManyFilterOption());

            return valueList;
        }

        private static IEnumerable<MonitoringProductManyFromManyFilterOption> GetAvailableValues(
            IEnumerable<Codelists.CodelistItem> availableValues)
        {
            var valueList = new List<MonitoringProductManyFromManyFilterOption>();

            foreach (var questionOption in availableValues)
            {
                valueList.Add(new MonitoringProductManyFromManyFilterOption(questionOption));
            }
            valueList.Add(new MonitoringProductManyFromManyFilterOption());

            return valueList;
        }

        #endregion

        #region SetFilter

        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter,
            IEnumerable<MonitoringProductManyFromManyFilterOption> filterOptions, Questions.OneFromManyMonitoringQuestion question)
        {
            var selectedQuestionOptions = new List<Ixritec.BusinessLayer.Monitorings.OneFromManyMonitoringQuestionOption>();
            // Stays null when Empty is not among the selected entries and becomes false when it
            // is; the builder receives whichever value results.
            bool? emptyWasSelected = null;

            foreach (var value in filterOptions)
            {
                if (value.Type == MonitoringProductManyFromManyFilterOptionType.Empty)
                {
                    emptyWasSelected = false;
                }
                else
                {
                    selectedQuestionOptions.Add(value.QuestionOption.BlOneFromManyMonitoringQuestionOption);
                }
            }
            // The question and the list are passed even when the list is empty, which is the case
            // when only Empty was selected.
            filter.FilterMonitoringProductsWithParticularAnswerToQuestion(question.BlOneFromManyMonitoringQuestion,
                selectedQuestionOptions, emptyWasSelected);
            return Task.FromResult(0);
        }

        /// <summary>
        /// Works like the question overload, but reads each entry's CodelistItem and applies the
        /// selection to the text static column.
        /// </summary>
        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter,
            IEnumerable<MonitoringProductManyFromManyFilterOption> filterOptions, ProductInfoTextStaticColumn question)
        {
            var selectedQuestionOptions = new List<BusinessLayer.Codelists.CodelistItem>();
            bool? emptyWasSelected = null;

            foreach (var value in filterOptions)
            {
                if (value.Type == MonitoringProductManyFromManyFilterOptionType.Empty)
                {
                    emptyWasSelected = false;
                }
                else
                {
                    selectedQuestionOptions.Add(value.CodelistItem.BlCodelistItem);
                }
            }
            filter.FilterMonitoringProductsWithParticularAnswerToTextStaticColumn(question.BlTextStaticColumn,
                selectedQuestionOptions, emptyWasSelected);
            return Task.FromResult(0);
        }

        #endregion
    }
}
