/*
 * Filters monitoring products by the answer to one yes/no style question, offering Yes, No,
 * Unanswered and NotSpecified. The constructor captures the question in a lambda, so the static
 * apply step can reach it when the base filter invokes it. For Yes or No, the question's data type
 * selects a strongly typed overload on the filter builder; Unanswered uses a separate builder
 * call; NotSpecified adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.BusinessLayer.Monitorings;
using DistributionMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.DistributionMonitoringQuestion;
using LogicalMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.LogicalMonitoringQuestion;
using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;
using OutOfStockMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.OutOfStockMonitoringQuestion;
using ShelfLevelComplianceMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.ShelfLevelComplianceMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class EditableMonitoringProductAnswerToLogicalQuestionFilter : EditableMonitoringProductOneFromManyFilter<FilterAnswerToLogicalQuestionOption>
    {
        /// <summary>
        /// Kept only so that Label can show the question text; filtering uses the captured
        /// constructor argument.
        /// </summary>
        private readonly MonitoringQuestion _question;

        internal EditableMonitoringProductAnswerToLogicalQuestionFilter(MonitoringQuestion monitoringQuestion)
            : base(EditableMonitoringProductFilterType.AnswerToLogicalQuestion, FilterAvailableValues, GetIsActive, (filterBuilder, filterOption) => ExecuteSetFilter(filterBuilder, filterOption, monitoringQuestion))
        {
            _question = monitoringQuestion;
        }

        public string Label { get => _question.Text; }

        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// A new list is returned on each read, with NotSpecified placed last.
        /// </summary>
        private static IEnumerable<FilterAnswerToLogicalQuestionOption> FilterAvailableValues    
        {
            get => new List<FilterAnswerToLogicalQuestionOption>
            {
                FilterAnswerToLogicalQuestionOption.Yes,
                FilterAnswerToLogicalQuestionOption.No,
                FilterAnswerToLogicalQuestionOption.Unanswered,
                FilterAnswerToLogicalQuestionOption.NotSpecified
            };
        }

        private static bool GetIsActive(FilterAnswerToLogicalQuestionOption answerToLogicalQuestionOption)
        {
            // NotSpecified is the "no restriction" choice, so every other option activates the
            // filter.
            return answerToLogicalQuestionOption != FilterAnswerToLogicalQuestionOption.NotSpecified;
        }

        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter,
            FilterAnswerToLogicalQuestionOption answerToLogicalQuestionOption, MonitoringQuestion monitoringQuestion)
        {
            // NotSpecified hits no case and adds no condition to the builder.
            switch (answerToLogicalQuestionOption)
            {
                case FilterAnswerToLogicalQuestionOption.Yes:
                    SetMonitoringAnswerToLogicalQuestionFilter(filter, monitoringQuestion, true);
                    break;
                case FilterAnswerToLogicalQuestionOption.No:
                    SetMonitoringAnswerToLogicalQuestionFilter(filter, monitoringQuestion, false);
                    break;
                case FilterAnswerToLogicalQuestionOption.Unanswered:
                    // Unanswered goes through a different builder method than Yes and No, passing
                    // false and the business question.
                    filter.FilterMonitoringProductsWhereAnswerIs(false, monitoringQuestion.BlMonitoringQuestion);
                    break;
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// The business question is cast to the concrete type matching DataType, so that the right
        /// overload is chosen at compile time. A mismatch between DataType and the actual object
        /// would throw InvalidCastException.
        /// </summary>
        private static void SetMonitoringAnswerToLogicalQuestionFilter(MonitoringProductCollectionFilterBuilder filter, MonitoringQuestion question, bool answer)
        {
            switch (question.DataType)
            {
                case MonitoringQuestionDataType.Distribution:
                    filter.FilterMonitoringProductsWithParticularAnswerToQuestion((DistributionMonitoringQuestion)question.BlMonitoringQuestion, answer);
                    break;
                case MonitoringQuestionDataType.OutOfStock:
                    filter.FilterMonitoringProductsWithParticularAnswerToQuestion((OutOfStockMonitoringQuestion)question.BlMonitoringQuestion, answer);
                    break;
                case MonitoringQuestionDataType.Logical:
                    filter.FilterMonitoringProductsWithParticularAnswerToQuestion((LogicalMonitoringQuestion)question.BlMonitoringQuestion, answer);
                    break;
                case MonitoringQuestionDataType.ShelfLevelCompliance:
                    filter.FilterMonitoringProductsWithParticularAnswerToQuestion((ShelfLevelComplianceMonitoringQuestion)question.BlMonitoringQuestion, answer);
                    break;
                // Any other data type, such as a one-from-many question, throws
                // NotSupportedException carrying the type name.
                default:
                    throw new NotSupportedException(question.DataType.ToString());
            }
        }
    }
}
