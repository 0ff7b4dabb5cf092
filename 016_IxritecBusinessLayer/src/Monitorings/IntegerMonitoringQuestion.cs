/*
 * Represents a question answered with a whole number. The constructor queries the database for
 * whether the answer comes from a scanner, and a lazily created AnswerFormatRepository supplies
 * the digit limit, the allowed ranges and both validation checks. StringToAnswer and
 * AnswerToString convert between user text and the stored nullable integer. GetSortingField yields
 * an SQL ordering fragment for this question's answers.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using System;
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Monitorings
{
  /// <summary>
  /// Represent a monitoring question that have an interger answer
  /// </summary>
  public class IntegerMonitoringQuestion : MonitoringQuestion
  {
      #region Fields
      /// <summary>
      /// There are two sort keys. The first is 1 when the product has neither Answer nor
      /// AutomaticAnswer and 0 otherwise, so in ascending order answered products come before
      /// unanswered ones. The second is the integer value itself, where coalesce prefers Answer
      /// over AutomaticAnswer. The %questionId% placeholders must be replaced by text before the
      /// fragment is used.
      /// </summary>
      internal const string SortingStatementIntegerForAnswer = @"
         (case when(
         (select cast(coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) as integer)
            from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
           where TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
             and TmpMonitoringAnswerRows.QuestionID =%questionId%
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID) is NULL) THEN 1 ELSE 0 END),
         (select cast(coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) as integer)
            from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
           where TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
             and TmpMonitoringAnswerRows.QuestionID =%questionId%
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID)";

      /// <summary>
      /// A single sort key with only the value, so where null answers land is left to the database.
      /// </summary>
      private const string SortingStatementInteger = @"
         (select cast(coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) as integer)
            from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
           where TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
             and TmpMonitoringAnswerRows.QuestionID =%questionId%
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID)";

      private readonly Lazy<AnswerFormatRepository> _answerFormatRepository;
      #endregion

      #region Constructors

      internal IntegerMonitoringQuestion(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
      {
          // The repository is built on first use and then shared by NumberOfDigits, AllowedRanges
          // and both validation methods.
          _answerFormatRepository =
              new Lazy<AnswerFormatRepository>(
                  () => new AnswerFormatRepository(AnswerFormat, 0, 9, 0, 1024));

          // Every instance runs one query here, so DatabaseContext.Current must have a database
          // when the question is created.
          var database = DatabaseContext.Current.Database;
          AnswerByScanner = database.ExecuteScalar<bool>(
              AnswerByScannerStatement, true,
              new DbIntParameter("monitoring_id", monitoringId),
              new DbIntParameter("monitoringRow_id", monitoringRowId));
      }

      #endregion

      #region Properties

      public bool AnswerByScanner
      {
          get;
          private set;
      }

      public override MonitoringQuestionDataType DataType => MonitoringQuestionDataType.Integer;

      /// <summary>
      /// The maximum number of digits that can be used.
      /// </summary>
        public int NumberOfDigits => _answerFormatRepository.Value.NumberOfDigits;

        public IEnumerable<Range<decimal>> AllowedRanges => _answerFormatRepository.Value.AllowedRanges;

        #endregion

        /// <summary>
        /// Convert a user input to the corresponding integer answer.
        /// </summary>
        /// <param name="rawString">the string value to convert</param>
        /// <returns></returns>
        public int? StringToAnswer(string rawString)
        {
            // Null or whitespace gives null. Any other text goes through int.Parse, which throws
            // on non-numeric text or values outside int range. Example: "42" gives 42 and "" gives
            // null. No digit or range check happens here.
            int? result = null;
            if (!string.IsNullOrWhiteSpace(rawString))
            {
                result = int.Parse(rawString);
            }
            return result;
        }

        /// <summary>
        /// Convert the stored answer to a user-friendly string.
        /// </summary>
        /// <param name="rawAnswer">Stored answer</param>
        /// <returns></returns>
        internal string AnswerToString(int? rawAnswer)
        {
            string answerString = null;
            // Null stays null. Example: 7 becomes "7".
            if (rawAnswer.HasValue)
            {
                answerString = rawAnswer.Value.ToString();
            }
            return answerString;
        }

        #region Internal methods

        internal virtual string GetSortingField()
        {
            // Both placeholders get the question id as literal text. Example: id 15 gives
            // "QuestionID =15".
            return SortingStatementIntegerForAnswer.Replace("%questionId%", MonitoringQuestionInternalId.ToString());
        }
        internal bool HasAnswerValidRange(decimal? value)
        {
            // Takes a decimal so callers can check a value against the ranges independently of
            // StringToAnswer.
            return _answerFormatRepository.Value.HasAnswerValidRange(value);
        }
        internal bool HasValidNumbeOfDigits(decimal? value)
        {
            return _answerFormatRepository.Value.HasValidNumbeOfDigits(value);
        }
      #endregion
  }
}
