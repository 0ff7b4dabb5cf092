/*
 * Represents a distribution question of a monitoring. Its yes/no answers are stored as the strings
 * "1" and "0", and its category answers as decimals written with four places. The constructor
 * reads from the database straight away whether answers came from scanning, but the dependent
 * questions are loaded only on first access. GetSortingField fills an SQL ordering fragment with
 * this question's id and its positive value.
 */
using System;
using System.Globalization;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Distributon question.
    /// </summary>
    public class DistributionMonitoringQuestion : MonitoringQuestion
    {
        /// <summary>
        /// Built on the first read of MutualQuestions from the monitoring id and this question, so
        /// the constructor does no work for it.
        /// </summary>
        private readonly Lazy<MonitoringQuestionDependencyCollection> _mutualQuestions;
        private const string PositiveValueMacro = "%positiveValue%";

        /// <summary>
        /// Two ORDER BY keys evaluated per product against the temporary answer rows, where a
        /// manual Answer takes precedence over AutomaticAnswer. The first key puts answered
        /// products before unanswered ones. The second puts answers equal to the positive value
        /// before all others. GetSortingField fills in %questionId% and %positiveValue%.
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

        internal DistributionMonitoringQuestion(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId)
        {
            // Runs one scalar query per instance, filtered by both the monitoring id and the row
            // id; nothing in this class refreshes the value later.
            AnswerByScanner = DatabaseContext.Current.Database.ExecuteScalar<bool>(
               AnswerByScannerStatement,
               true,
               new DbIntParameter("monitoring_id", monitoringId),
               new DbIntParameter("monitoringRow_id", monitoringRowId));
            _mutualQuestions = new Lazy<MonitoringQuestionDependencyCollection>(() =>
            {
                return new MonitoringQuestionDependencyCollection(monitoringId, this);
            });
        }

        /// <summary>
        /// Ответы получены сканированием
        /// </summary>
        public bool AnswerByScanner { get; private set; }

        /// <summary>
        /// Индеофикация таблиц результатов для ответа
        /// </summary>
        public override MonitoringQuestionDataType DataType => MonitoringQuestionDataType.Distribution;

        /// <summary>
        /// Преобразование строкового описания в ответ
        /// </summary>
        public bool? StringToAnswer(string rawString)
        {
            bool? result = null;

            if (!string.IsNullOrWhiteSpace(rawString))
            {
                // Only the exact string "1" gives true, so any other non-blank text such as "0",
                // "yes" or " 1" gives false; null or blank input gives null.
                result = rawString.Equals("1");
            }

            return result;
        }

        /// <summary>
        /// Список зависимых вопросов
        /// </summary>
        public MonitoringQuestionDependencyCollection MutualQuestions => _mutualQuestions.Value;

        /// <summary>
        /// Преобразование ответа в строковый формат
        /// </summary>
        internal string AnswerToString(bool? rawAnswer)
        {
            string result = null;

            if (rawAnswer != null)
            {
                // Inverse of StringToAnswer: true becomes "1", false becomes "0" and null stays
                // null.
                result = rawAnswer.Value.Equals(true) ? "1" : "0";
            }

            return result;
        }

        /// <summary>
        /// Преобразование строкового описания в ответ
        /// </summary>
        internal decimal? StringToCategoryAnswer(string rawString)
        {
            decimal? result = null;

            if (!string.IsNullOrWhiteSpace(rawString))
            {
                // Parses with invariant culture, so '.' is the decimal separator; non-numeric text
                // throws a FormatException.
                result = decimal.Parse(rawString, CultureInfo.InvariantCulture);
            }

            return result;
        }

        /// <summary>
        /// Преобразование ответа в строковый формат
        /// </summary>
        internal string CategoryAnswerToString(decimal? rawAnswer)
        {
            string result = null;

            if (rawAnswer != null)
            {
                // Always writes four decimals in invariant culture: 12.5 becomes "12.5000" and
                // 1.23456 becomes "1.2346".
                result = rawAnswer.Value.ToString("0.0000", CultureInfo.InvariantCulture);
            }

            return result;
        }

        /// <summary>
        /// Получить значение для сортировки
        /// </summary>
        public string GetSortingField()
        {
            // The positive value goes through AnswerToString, so true is written into the SQL as 1
            // and compared with the answer cast to integer.
            return SortingStatementByPositiveValueForAnswer.Replace("%questionId%", MonitoringQuestionInternalId.ToString())
                .Replace(PositiveValueMacro, AnswerToString(PositiveValue));
        }
    }
}
