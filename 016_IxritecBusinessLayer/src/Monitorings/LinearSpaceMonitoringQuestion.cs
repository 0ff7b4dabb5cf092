/*
 * Linear-space monitoring question that converts answers between nullable decimals and
 * invariant-culture strings, and builds a SQL sort expression over the stored answer for this
 * question. Parsing and formatting both use the invariant culture, so "12.5" always means twelve
 * and a half.
 */
using System.Globalization;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class LinearSpaceMonitoringQuestion : MonitoringQuestion
    {
        internal LinearSpaceMonitoringQuestion(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }

        public override MonitoringQuestionDataType DataType
        {
            get { return MonitoringQuestionDataType.LinearSpace; }
        }

        /// <summary>
        /// Null, empty or whitespace input yields null; non-numeric text makes decimal.Parse throw.
        /// </summary>
        public decimal? StringToAnswer(string rawString)
        {
            decimal? result = null;
            if (!string.IsNullOrWhiteSpace(rawString))
            {
                result = decimal.Parse(rawString, CultureInfo.InvariantCulture);
            }
            return result;
        }

        /// <summary>
        /// Always formats with four decimals: 12.5 becomes "12.5000", and null stays null.
        /// </summary>
        internal string AnswerToString(decimal? answer)
        {
            string result = null;
            if (answer != null)
            {
                result = answer.Value.ToString("0.0000", CultureInfo.InvariantCulture);
            }
            return result;
        }

        /// <summary>
        /// Returns two sort keys. The first is 1 when the product has neither a manual nor an
        /// automatic answer and 0 otherwise, which keeps unanswered products together. The second
        /// is the numeric answer. The enclosing query must have
        /// TemporaryMonitoringAvailableProducts and Product in scope.
        /// </summary>
        public string GetSortingField()
        {
            return @"
          (case when (
         (select cast(coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) as numeric)
            from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
           where TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
             and TmpMonitoringAnswerRows.QuestionID =%questionId%
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID) is NULL) THEN 1 ELSE 0 END),
         (select cast(coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) as numeric)
            from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
           where TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
             and TmpMonitoringAnswerRows.QuestionID =%questionId%
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID)".Replace("%questionId%", MonitoringQuestionInternalId.ToString());
        }
    }
}
