/*
 * Models a price question whose answers are stored as decimal text with four decimals. Format
 * rules (digits, decimal places, allowed ranges) come from an AnswerFormatRepository that is built
 * lazily from AnswerFormat and can be swapped by SetAnswerFormat. The scanner flag is read from
 * the database in the constructor. GetSortingField supplies an SQL fragment that orders products
 * by their temporary answer.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class PriceMonitoringQuestion : MonitoringQuestion
    {
        /// <summary>
        /// Two sort keys: rows without a manual or automatic answer for this question come last,
        /// and the rest are ordered by the answer cast to numeric. This constant is internal, so
        /// other classes can reuse it.
        /// </summary>
        internal const string SortingStatementNumericForAnswer = @"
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
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID)";

        /// <summary>
        /// A single key that orders by the numeric answer without first separating unanswered rows.
        /// </summary>
        private const string SortingStatementNumeric = @"
         (select cast(coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) as numeric)
            from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
           where TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
             and TmpMonitoringAnswerRows.QuestionID =%questionId%
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID)";

        private const string AnswerByScannerStatement = @"
         select MonitoringDefRow.MTDR_AnswerByScanner as AnswerByScanner
         from MonitoringDefRow
         where MonitoringDefRow.MTD_ID = @monitoring_id
           and MonitoringDefRow.MTDR_ID = @monitoringRow_id";

        /// <summary>
        /// Not readonly, because SetAnswerFormat replaces it with a new lazy instance.
        /// </summary>
        private Lazy<AnswerFormatRepository> _answerFormatRepository;

        internal PriceMonitoringQuestion(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId)
        {
            // AnswerFormat is read only when a format property or check is first used, and here
            // parsing starts at index 0.
            _answerFormatRepository =
                new Lazy<AnswerFormatRepository>(
                    () => new AnswerFormatRepository(AnswerFormat, 0, 14, 4, 1024));

            // Runs one scalar query for each constructed question.
            AnswerByScanner = DatabaseContext.Current.Database.ExecuteScalar<bool>(AnswerByScannerStatement, true,
                new DbIntParameter("monitoring_id", monitoringId),
                new DbIntParameter("monitoringRow_id", monitoringRowId));
        }

        public bool AnswerByScanner { get; private set; }

        public override MonitoringQuestionDataType DataType
        {
            get { return MonitoringQuestionDataType.Price; }
        }

        /// <summary>
        /// Reading this property, or the two below it, creates the repository on first access.
        /// </summary>
        public int NumberOfDigits
        {
            get { return _answerFormatRepository.Value.NumberOfDigits; }
        }

        public int NumberOfDecimalPlaces
        {
            get { return _answerFormatRepository.Value.NumberOfDecimalPlaces; }
        }

        public IEnumerable<Range<decimal>> AllowedRanges
        {
            get { return _answerFormatRepository.Value.AllowedRanges; }
        }

        public decimal? StringToAnswer(string rawString)
        {
            decimal? result = null;
            if (!string.IsNullOrWhiteSpace(rawString))
                result = decimal.Parse(rawString, CultureInfo.InvariantCulture);

            return result;
        }

        public bool IsReadOnly
        {
            get { return IsQuestionReadOnly; }
        }

        internal string AnswerToString(decimal? rawAnswer)
        {
            string result = null;
            // Always writes four decimals in invariant culture. For example, 9.99 becomes "9.9900"
            // and 1.23456 becomes "1.2346".
            if (rawAnswer.HasValue) result = rawAnswer.Value.ToString("0.0000", CultureInfo.InvariantCulture);

            return result;
        }

        /// <summary>
        /// Virtual so derived questions can return their own fragment. Both %questionId%
        /// occurrences are replaced, so id 7 yields "QuestionID =7" twice.
        /// </summary>
        internal virtual string GetSortingField()
        {
            return SortingStatementNumericForAnswer.Replace("%questionId%", MonitoringQuestionInternalId.ToString());
        }

        /// <summary>
        /// These three checks forward to the current repository, so after SetAnswerFormat they use
        /// the new format.
        /// </summary>
        internal bool HasAnswerValidRange(decimal? value)
        {
            return _answerFormatRepository.Value.HasAnswerValidRange(value);
        }

        internal bool HasValidDecimalPlaces(decimal? value)
        {
            return _answerFormatRepository.Value.HasValidDecimalPlaces(value);
        }

        internal bool HasValidNumbeOfDigits(decimal? value)
        {
            return _answerFormatRepository.Value.HasValidNumbeOfDigits(value);
        }

        internal void SetAnswerFormat(string answerFormat, int startIndexSplit)
        {
            // The new format string and start index are parsed only on the next property read or
            // check. Values read earlier are not recalculated.
            _answerFormatRepository =
                new Lazy<AnswerFormatRepository>(
                    () => new AnswerFormatRepository(answerFormat, startIndexSplit, 14, 4, 1024));
        }
    }
}
