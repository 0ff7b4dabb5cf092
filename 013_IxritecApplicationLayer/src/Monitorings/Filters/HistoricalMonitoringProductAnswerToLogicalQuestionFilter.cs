/*
 * Provides a single-choice filter that narrows historical monitoring products by the answer to one
 * question, with Yes, No, Unanswered and NotSpecified as its options. The constructor gives the
 * base class the fixed option list, an activity test and a lambda that captures the question. When
 * the base SetFilter runs with an active value, that lambda calls ExecuteSetFilter. Yes and No go
 * through SetMonitoringAnswerToLogicalQuestionFilter, which picks the business-layer question type
 * from DataType, while Unanswered calls the builder directly.
 */
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.BusinessLayer.Monitorings;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using blQuestions = Ixritec.BusinessLayer.Monitorings.DistributionMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class HistoricalMonitoringProductAnswerToLogicalQuestionFilter : HistoricalMonitoringProductOneFromManyFilter<FilterAnswerToLogicalQuestionOption>
    {
        private readonly Questions.MonitoringQuestion _monitoringQuestion;


        internal HistoricalMonitoringProductAnswerToLogicalQuestionFilter(
            Questions.MonitoringQuestion monitoringQuestion)
            : base(
                  HistoricalMonitoringProductFilterType.AnswerToLogicalQuestion,
                  FilterAvailableValues,
                  GetIsActive,
                  (filterBuilder, filterOption) => ExecuteSetFilter(filterBuilder, filterOption, monitoringQuestion))
        {
            _monitoringQuestion = monitoringQuestion;
        }


        public string Label => _monitoringQuestion.Text;


        /// <summary>
        /// Always true here, because the base receives the four-item list from
        /// FilterAvailableValues.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// Builds a new list on every read, but the constructor reads it only once and the base
        /// keeps that instance.
        /// </summary>
        private static IEnumerable<FilterAnswerToLogicalQuestionOption> FilterAvailableValues =>
            new List<FilterAnswerToLogicalQuestionOption> {
                FilterAnswerToLogicalQuestionOption.Yes, FilterAnswerToLogicalQuestionOption.No,
                FilterAnswerToLogicalQuestionOption.Unanswered,
                FilterAnswerToLogicalQuestionOption.NotSpecified };


        private static bool GetIsActive(
            FilterAnswerToLogicalQuestionOption answerToLogicalQuestionOption)
        {
            // NotSpecified is the only inactive option, so selecting it makes the base SetFilter
            // skip this filter and return false.
            return answerToLogicalQuestionOption != FilterAnswerToLogicalQuestionOption.NotSpecified;
        }


        private static Task ExecuteSetFilter(
            MonitoringProductCollectionFilterBuilder filter,
            FilterAnswerToLogicalQuestionOption answerToLogicalQuestionOption,
            Questions.MonitoringQuestion monitoringQuestion)
        {
            // NotSpecified has no case and adds nothing; the base SetFilter does not reach it
            // anyway, because that option is inactive.
            switch (answerToLogicalQuestionOption)
            {
                case FilterAnswerToLogicalQuestionOption.Yes:
                    SetMonitoringAnswerToLogicalQuestionFilter(filter, monitoringQuestion, true);
                    break;
                case FilterAnswerToLogicalQuestionOption.No:
                    SetMonitoringAnswerToLogicalQuestionFilter(filter, monitoringQuestion, false);
                    break;
                case FilterAnswerToLogicalQuestionOption.Unanswered:
                    // Unanswered passes false and the untyped business question to
                    // FilterMonitoringProductsWhereAnswerIs, bypassing the typed overloads below.
                    filter.FilterMonitoringProductsWhereAnswerIs(false, monitoringQuestion.BlMonitoringQuestion);
                    break;
            }

            // The work is synchronous, so a completed task is enough to satisfy the asynchronous
            // callback signature.
            return Task.FromResult(0);
        }

        #region SetFilter

        private static void SetMonitoringAnswerToLogicalQuestionFilter(
            MonitoringProductCollectionFilterBuilder filter,
            Questions.MonitoringQuestion question, bool answer)
        {
            // Each branch casts BlMonitoringQuestion to the business type that matches DataType,
            // so the matching builder overload is chosen; if the object is of another type, the
            // cast throws InvalidCastException.
            switch (question.DataType)
            {
                case MonitoringQuestionDataType.Distribution:
                    filter.FilterMonitoringProductsWithParticularAnswerToQuestion(
                        (blQuestions)question.BlMonitoringQuestion, answer);
                    break;
                case MonitoringQuestionDataType.OutOfStock:
                    filter.FilterMonitoringProductsWithParticularAnswerToQuestion(
                        (Ixritec.BusinessLayer.Monitorings.OutOfStockMonitoringQuestion)question.BlMonitoringQuestion, answer);
                    break;
                case MonitoringQuestionDataType.Logical:
                    filter.FilterMonitoringProductsWithParticularAnswerToQuestion((Ixritec.BusinessLayer.Monitorings.LogicalMonitoringQuestion)question.BlMonitoringQuestion, answer);
                    break;
                case MonitoringQuestionDataType.ShelfLevelCompliance:
                    filter.FilterMonitoringProductsWithParticularAnswerToQuestion((Ixritec.BusinessLayer.Monitorings.ShelfLevelComplianceMonitoringQuestion)question.BlMonitoringQuestion, answer);
                    break;
                // Any other DataType throws NotSupportedException, with the type's name as the
                // message.
                default:
                    throw new System.NotSupportedException(question.DataType.ToString());
            }
        }

        #endregion
    }
}
