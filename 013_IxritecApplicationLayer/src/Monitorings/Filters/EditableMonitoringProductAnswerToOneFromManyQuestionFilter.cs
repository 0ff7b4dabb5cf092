/*
 * Filters monitoring products where the answer is any of several selected values. It works either
 * for a one-from-many question, whose options come from the question, or for a product info text
 * static column, whose values come from a codelist. Each constructor turns the source values into
 * filter options, appends one extra empty option, and captures its question in the apply lambda.
 * When applied, the selected options are split into business values and a flag for the empty
 * choice, then passed to the builder method that matches the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns;
using Ixritec.BusinessLayer.Monitorings;
using OneFromManyMonitoringQuestionOption = Ixritec.ApplicationLayer.Monitorings.Questions.OneFromManyMonitoringQuestionOption;
using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;
using OneFromManyMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.OneFromManyMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class EditableMonitoringProductAnswerToOneFromManyQuestionFilter : EditableMonitoringProductManyFromManyFilter<MonitoringProductManyFromManyFilterOption>
    {
        /// <summary>
        /// Used only for Label; the apply lambdas keep their own typed reference to the question.
        /// </summary>
        private readonly MonitoringQuestion _question;

        internal EditableMonitoringProductAnswerToOneFromManyQuestionFilter(OneFromManyMonitoringQuestion oneFromManyQuestion, IEnumerable<OneFromManyMonitoringQuestionOption> availableValues)
            : base(EditableMonitoringProductFilterType.AnswerToOneFromManyQuestion, GetAvailableValues(availableValues), (filterBuilder, filterOptions) => ExecuteSetFilter(filterBuilder, filterOptions, oneFromManyQuestion))
        {
            _question = oneFromManyQuestion;
        }

        internal EditableMonitoringProductAnswerToOneFromManyQuestionFilter(ProductInfoTextStaticColumn monitoringQuestion, IEnumerable<CodelistItem> availableValues)
            : base(EditableMonitoringProductFilterType.AnswerToOneFromManyQuestion, GetAvailableValues(availableValues), (filterBuilder, filterOptions) => ExecuteSetFilter(filterBuilder, filterOptions, monitoringQuestion))
        {
            _question = monitoringQuestion;
        }

        public string Label { get => _question.Text; }

        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// For example, three question options become four filter options: the three wrapped
        /// options followed by a parameterless one for the empty choice.
        /// </summary>
        private static IEnumerable<MonitoringProductManyFromManyFilterOption> GetAvailableValues(IEnumerable<OneFromManyMonitoringQuestionOption> availableValues)
        {
            List<MonitoringProductManyFromManyFilterOption> filterOptions = new List<MonitoringProductManyFromManyFilterOption>();
            foreach (OneFromManyMonitoringQuestionOption availableValue in availableValues)
            {
                filterOptions.Add(new MonitoringProductManyFromManyFilterOption(availableValue));
            }
            // The option added last, built without arguments, stands for "not specified"; it is
            // appended even when the source list is empty.
            filterOptions.Add(new MonitoringProductManyFromManyFilterOption());
            return filterOptions;
        }

        /// <summary>
        /// This mirrors the question overload, but wraps codelist items instead of question
        /// options.
        /// </summary>
        private static IEnumerable<MonitoringProductManyFromManyFilterOption> GetAvailableValues(IEnumerable<CodelistItem> availableValues)
        {
            List<MonitoringProductManyFromManyFilterOption> filterOptions = new List<MonitoringProductManyFromManyFilterOption>();
            foreach (CodelistItem availableValue in availableValues)
            {
                filterOptions.Add(new MonitoringProductManyFromManyFilterOption(availableValue));
            }
            filterOptions.Add(new MonitoringProductManyFromManyFilterOption());
            return filterOptions;
        }

        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter,
            IEnumerable<MonitoringProductManyFromManyFilterOption> filterOptions, OneFromManyMonitoringQuestion question)
        {
            List<BusinessLayer.Monitorings.OneFromManyMonitoringQuestionOption> questionOptions = new List<BusinessLayer.Monitorings.OneFromManyMonitoringQuestionOption>();
            // The flag stays null unless an option whose Type is Empty is selected, in which case
            // it becomes false.
            bool? notSpecified = null;
            foreach (MonitoringProductManyFromManyFilterOption filterOption in  filterOptions)
            {
                // For example, selecting A, B and the empty option sends [A, B] with false.
                // Selecting nothing sends an empty list with null.
                if (filterOption.Type == MonitoringProductManyFromManyFilterOptionType.Empty)
                {
                    notSpecified = false;
                }
                else
                {
                    // Non-empty options are expected to carry a QuestionOption; from it, the
                    // business-layer option is taken.
                    questionOptions.Add(filterOption.QuestionOption.BlOneFromManyMonitoringQuestionOption);
                }
            }
            filter.FilterMonitoringProductsWithParticularAnswerToQuestion(question.BlOneFromManyMonitoringQuestion, questionOptions, notSpecified);
            return Task.FromResult(0);
        }

        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter,
            IEnumerable<MonitoringProductManyFromManyFilterOption> filterOptions, ProductInfoTextStaticColumn question)
        {
            List<BusinessLayer.Codelists.CodelistItem> questionOptions = new List<BusinessLayer.Codelists.CodelistItem>();
            // The same rule applies as in the question variant: null unless the empty option is
            // selected, then false.
            bool? notSpecified = null;
            foreach (MonitoringProductManyFromManyFilterOption filterOption in filterOptions)
            {
                if (filterOption.Type == MonitoringProductManyFromManyFilterOptionType.Empty)
                {
                    notSpecified = false;
                }
                else
                {
                    // In this variant, non-empty options carry a CodelistItem, and its
                    // business-layer item is collected.
                    questionOptions.Add(filterOption.CodelistItem.BlCodelistItem);
                }
            }
            filter.FilterMonitoringProductsWithParticularAnswerToTextStaticColumn(question.BlTextStaticColumn, questionOptions, notSpecified);
            return Task.FromResult(0);
        }
    }
}
