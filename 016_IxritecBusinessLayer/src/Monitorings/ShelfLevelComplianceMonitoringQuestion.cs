/*
 * Describes a shelf-level compliance question of a monitoring. Yes/no answers are stored as
 * "1"/"0" text and category scores as text with four decimals. On construction it reads from the
 * monitoring definition row whether the answer is given by scanner. It builds its mutual questions
 * only when they are first asked for. GetSortingField turns the stored answers into an SQL
 * ordering fragment for the product list.
 */
using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class ShelfLevelComplianceMonitoringQuestion : MonitoringQuestion
    {
        private const string PositiveValueMacro = "%positiveValue%";

        private const string AnswerByScannerStatement = @"
         select MonitoringDefRow.MTDR_AnswerByScanner as AnswerByScanner
         from MonitoringDefRow
         where MonitoringDefRow.MTD_ID = @monitoring_id
           and MonitoringDefRow.MTDR_ID = @monitoringRow_id";

        /// <summary>
        /// There are two sort keys on each product's answer, with the manual Answer taken before
        /// AutomaticAnswer. Products with no answer sort after answered ones, and then products
        /// whose answer, cast to an integer, equals the positive value come first.
        /// </summary>
        private const string SortingStatementByPositiveValueForAnswer = @"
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

        private readonly Lazy<MonitoringQuestionDependencyCollection> _mutualQuestions;

        public bool AnswerByScanner { get; private set; }

        internal ShelfLevelComplianceMonitoringQuestion(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId)
        {
            // This runs a query during construction, so a current database context must exist
            // whenever this question is created.
            var database = DatabaseContext.Current.Database;
            AnswerByScanner = database.ExecuteScalar<bool>(AnswerByScannerStatement, true, new DbIntParameter("monitoring_id", monitoringId), new DbIntParameter("monitoringRow_id", monitoringRowId));
            // Deferred so that the dependency collection, which receives this instance, is built
            // only on the first read of MutualQuestions.
            _mutualQuestions = new Lazy<MonitoringQuestionDependencyCollection>(() => new MonitoringQuestionDependencyCollection(monitoringId, this));
        }

        public override MonitoringQuestionDataType DataType => MonitoringQuestionDataType.ShelfLevelCompliance;

        public bool? StringToAnswer(string rawString)
        {
            bool? result = null;
            // Blank text gives null; only exactly "1" is true, and any other text is false.
            if (!string.IsNullOrWhiteSpace(rawString))
                result = rawString.Equals("1");

            return result;
        }

        public MonitoringQuestionDependencyCollection MutualQuestions => _mutualQuestions.Value;

        internal string AnswerToString(bool? rawAnswer)
        {
            string result = null;
            if (rawAnswer != null)
                result = rawAnswer.Value.Equals(true) ? "1" : "0";

            return result;
        }

        internal decimal? StringToCategoryAnswer(string rawString)
        {
            decimal? result = null;
            // The invariant culture expects a dot as the decimal separator; text that is not a
            // number makes Parse throw.
            if (!string.IsNullOrWhiteSpace(rawString))
                result = decimal.Parse(rawString, CultureInfo.InvariantCulture);

            return result;
        }

        internal string CategoryAnswerToString(decimal? rawAnswer)
        {
            string result = null;
            if (rawAnswer != null)
                result = rawAnswer.Value.ToString("0.0000", CultureInfo.InvariantCulture);

            return result;
        }

        public string GetSortingField()
        {
            // Fills both macros in the fragment. For example, question id 12 with PositiveValue
            // true gives "QuestionID =12" and "= 1", so answers of 1 sort first.
            return SortingStatementByPositiveValueForAnswer.Replace("%questionId%", MonitoringQuestionInternalId.ToString()).Replace(PositiveValueMacro, AnswerToString(PositiveValue));
        }
    }
}
