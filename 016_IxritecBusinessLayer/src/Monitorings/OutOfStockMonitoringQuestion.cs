/*
 * Models an out-of-stock question whose answers are stored as the text "1" or "0", plus decimal
 * category answers stored with four decimals. The constructor reads the scanner flag from the
 * database immediately, while the mutual-question collection is built on first use.
 * GetSortingField fills the question id and the positive value into an SQL fragment that orders
 * products by their temporary answers.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using System;
using System.Globalization;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class OutOfStockMonitoringQuestion : MonitoringQuestion
    {
        private const string PositiveValueMacro = "%positiveValue%";

        /// <summary>
        /// Two sort keys. The first puts products with no answer after answered ones, where an
        /// answer is the manual Answer or else AutomaticAnswer in the temporary rows for the
        /// current GuID. The second puts answers whose integer value equals %positiveValue% before
        /// all others.
        /// </summary>
        private const string SortingStatementForAnswer = @"
          (case when (
         (select coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer)
            from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
           where TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
             and TmpMonitoringAnswerRows.QuestionID =%questionId%
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID) is NULL) THEN 1 ELSE 0 END), 
          (case when (cast(
         (select coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer)
            from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
           where TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
             and TmpMonitoringAnswerRows.QuestionID =%questionId%
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID) as integer) = %positiveValue%) THEN 0 else 1 END) ";

        /// <summary>
        /// Built lazily, so the dependency collection, which receives this instance, is created
        /// only when MutualQuestions is first read.
        /// </summary>
        private readonly Lazy<MonitoringQuestionDependencyCollection> _mutualQuestions;

        internal OutOfStockMonitoringQuestion(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId)
        {
            _mutualQuestions =
                new Lazy<MonitoringQuestionDependencyCollection>(
                    () => new MonitoringQuestionDependencyCollection(monitoringId, this));

            // Each construction runs one scalar query keyed by the monitoring id and row id.
            AnswerByScanner = DatabaseContext.Current.Database.ExecuteScalar<bool>(AnswerByScannerStatement, true,
                new DbIntParameter("monitoring_id", monitoringId),
                new DbIntParameter("monitoringRow_id", monitoringRowId));
        }

        public override MonitoringQuestionDataType DataType
        {
            get { return MonitoringQuestionDataType.OutOfStock; }
        }

        public bool? StringToAnswer(string rawString)
        {
            bool? result = null;
            // Uses the same rule as the historical loader: "1" gives true, other non-blank text
            // gives false, and blank gives null.
            if (!string.IsNullOrWhiteSpace(rawString)) result = rawString.Equals("1");

            return result;
        }

        public MonitoringQuestionDependencyCollection MutualQuestions
        {
            get { return _mutualQuestions.Value; }
        }

        public bool AnswerByScanner { get; private set; }

        internal string AnswerToString(bool? rawAnswer)
        {
            string result = null;
            // The inverse of StringToAnswer: true becomes "1", false becomes "0", and null stays
            // null, so values round-trip.
            if (rawAnswer.HasValue) result = rawAnswer.Value.Equals(true) ? "1" : "0";

            return result;
        }

        internal decimal? StringToCategoryAnswer(string rawString)
        {
            decimal? result = null;
            // Uses invariant culture, so "12.5" parses with a dot separator. Text that is not a
            // number throws instead of returning null.
            if (!string.IsNullOrWhiteSpace(rawString))
                result = decimal.Parse(rawString, CultureInfo.InvariantCulture);

            return result;
        }

        internal string CategoryAnswerToString(decimal? rawAnswer)
        {
            string result = null;
            // Always writes four decimals in invariant culture. For example, 3.5 becomes "3.5000"
            // and 2.123456 becomes "2.1235".
            if (rawAnswer.HasValue) result = rawAnswer.Value.ToString("0.0000", CultureInfo.InvariantCulture);

            return result;
        }

        public string GetSortingField()
        {
            // Both occurrences of each macro are replaced. For example, question id 42 with
            // PositiveValue true yields "QuestionID =42" and "= 1".
            return SortingStatementForAnswer
                .Replace("%questionId%", MonitoringQuestionInternalId.ToString())
                .Replace(PositiveValueMacro, AnswerToString(PositiveValue));
        }
    }
}
