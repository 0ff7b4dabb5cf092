/*
 * Models a monitoring question answered by picking one item from a codelist. The options are built
 * once from the codelist that ClId points to and then kept in a field. StringToAnswer and
 * AnswerToString convert between an option and its integer id written as text. GetSortingField
 * returns a SQL sort expression for product rows based on this question's answer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class OneFromManyMonitoringQuestion : MonitoringQuestion
    {
        /// <summary>
        /// GetSortingField swaps %questionId% for the question id. The first expression gives 1
        /// when the row's GuID, question and product have neither Answer nor AutomaticAnswer, and 0
        /// otherwise, so unanswered rows group apart before the answer value itself is compared.
        /// </summary>
        private const string SortingStatementForAnswer =
            @"
          (case when (
         (select coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer)
            from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
           where TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
             and TmpMonitoringAnswerRows.QuestionID =%questionId%
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID) is NULL) THEN 1 ELSE 0 END),
         (select coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer)
            from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
           where TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
             and TmpMonitoringAnswerRows.QuestionID =%questionId%
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID)";

        private IEnumerable<OneFromManyMonitoringQuestionOption> _listOneFromManyMonitoringQuestionOption;

        internal OneFromManyMonitoringQuestion(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }

        public IEnumerable<OneFromManyMonitoringQuestionOption> QuestionOptions
        {
            get
            {
                // Loading happens at most once and only when a codelist id is set. Without ClId
                // the getter falls through to an empty list.
                if (ClId.HasValue && _listOneFromManyMonitoringQuestionOption == null)
                {
                    var codelistItems = new CodelistItemCollection(ClId.Value);
                    codelistItems.LoadItems();
                    // Items whose Value is null are skipped. The query is deferred, so each
                    // enumeration builds new option objects from the loaded items instead of
                    // reusing the same instances.
                    _listOneFromManyMonitoringQuestionOption = codelistItems.Where(x => x.Value != null)
                        .Select(x => new OneFromManyMonitoringQuestionOption()
                        {
                            MonitoringQuestionOptionInternalId = x.CodelistItemInternalId,
                            Value = x.Value
                        });
                }

                // When no codelist is set, an empty list is stored here, so callers never receive
                // null.
                return _listOneFromManyMonitoringQuestionOption ??
                       (_listOneFromManyMonitoringQuestionOption =
                           new List<OneFromManyMonitoringQuestionOption>());
            }
        }

        public override MonitoringQuestionDataType DataType
        {
            get { return MonitoringQuestionDataType.OneFromMany; }
        }

        public OneFromManyMonitoringQuestionOption StringToAnswer(string rawString)
        {
            OneFromManyMonitoringQuestionOption result = null;
            // Blank text, text that is not an integer, and an id that matches no option all give
            // null. For example, "12" returns the option whose internal id is 12 if one exists.
            if (!string.IsNullOrWhiteSpace(rawString))
            {
                int questionOptionId;
                if (int.TryParse(rawString, out questionOptionId))
                {
                    result =
                        QuestionOptions.FirstOrDefault(x => x.MonitoringQuestionOptionInternalId == questionOptionId);
                }
            }

            return result;
        }

        internal string AnswerToString(OneFromManyMonitoringQuestionOption rawAnswer)
        {
            string result = null;
            if (rawAnswer != null)
            {
                // The id is written with the invariant culture, so 12 becomes "12", which
                // StringToAnswer parses back to the same option.
                result =
                    rawAnswer.MonitoringQuestionOptionInternalId.ToString(CultureInfo.InvariantCulture);
            }

            return result;
        }

        internal virtual string GetSortingField()
        {
            // Both occurrences of the placeholder are replaced, so the two subqueries look up the
            // same question.
            return SortingStatementForAnswer.Replace("%questionId%", MonitoringQuestionInternalId.ToString());
        }
    }
}
