/*
 * Decimal monitoring question that converts between stored answer strings and decimal values and
 * builds a SQL fragment for sorting products by their answer. Construction reads the scanner flag
 * from the database once. Digit count, decimal places, allowed ranges and the three validation
 * checks all go through one lazily built AnswerFormatRepository. SetAnswerFormat can replace that
 * repository, after which all of them use the new format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class DecimalMonitoringQuestion : MonitoringQuestion
   {
      private Lazy<AnswerFormatRepository> _answerFormatRepository;

      internal DecimalMonitoringQuestion(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
      {
         // Nothing is parsed here: AnswerFormat is read only when a format property or check first
         // touches Value.
         _answerFormatRepository = new Lazy<AnswerFormatRepository>(() => new AnswerFormatRepository(AnswerFormat, 0, 14, 4, 1024));
         var db = DatabaseContext.Current.Database;
         // A current DatabaseContext is required at construction, and the flag read here is stored
         // once rather than queried again on each access.
         AnswerByScanner = db.ExecuteScalar<bool>(AnswerByScannerStatement, true,
                                                  new DbIntParameter("monitoring_id", monitoringId),
                                                  new DbIntParameter("monitoringRow_id", monitoringRowId));
      }
      public bool AnswerByScanner { get; private set; }
      public override MonitoringQuestionDataType DataType => MonitoringQuestionDataType.Decimal;
      public int NumberOfDigits => _answerFormatRepository.Value.NumberOfDigits;
      public int NumberOfDecimalPlaces => _answerFormatRepository.Value.NumberOfDecimalPlaces;
      public IEnumerable<Range<decimal>> AllowedRanges => _answerFormatRepository.Value.AllowedRanges;
      public decimal? StringToAnswer(string rawString)
      {
         decimal? rawAnswer = null;
         // Null, empty or whitespace input yields null; otherwise invariant parsing applies, so
         // "3.5" gives 3.5 and non-numeric text throws FormatException.
         if (!string.IsNullOrWhiteSpace(rawString))
         {
            rawAnswer = decimal.Parse(rawString, CultureInfo.InvariantCulture);
         }
         return rawAnswer;
      }
      public bool IsReadOnly => IsQuestionReadOnly;
      internal string AnswerToString(decimal? rawAnswer)
      {
         string answerString = null;
         if (rawAnswer != null)
         {
            // Keeps at most four decimals and drops trailing zeros: 12.50 gives "12.5", 3.14159
            // rounds to "3.1416", and 0 gives "0".
            answerString = rawAnswer.Value.ToString("0.####", CultureInfo.InvariantCulture);
         }
         return answerString;
      }
      /// <summary>
      /// The first sort key is 1 when the product has neither an answer nor an automatic answer and
      /// 0 otherwise, so ascending order puts unanswered products last. The second key is the
      /// numeric value, taking Answer before AutomaticAnswer.
      /// </summary>
      internal const string SortingStatementNumericForAnswer =
         @"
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
      private const string SortingStatementNumeric =
         @"
         (select cast(coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) as numeric)
            from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
           where TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
             and TmpMonitoringAnswerRows.QuestionID =%questionId%
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID)";

      internal virtual string GetSortingField()
      {
         // Every %questionId% placeholder receives this question's internal id; for id 42, each
         // becomes "=42".
         return SortingStatementNumericForAnswer.Replace("%questionId%", MonitoringQuestionInternalId.ToString());
      }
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
         // Swaps in a new lazy repository built from the given format and split index. Reads made
         // afterwards use the new format even if the old one was already evaluated.
         _answerFormatRepository = new Lazy<AnswerFormatRepository>(() =>
            new AnswerFormatRepository(answerFormat, startIndexSplit, 14, 4, 1024));
      }
    }
}
