/*
 * Models a yes/no monitoring question: it reads whether the row's answer comes from a scanner,
 * converts between nullable booleans and the strings "1" and "0", and builds an SQL ordering
 * fragment from its own question id and positive value. The constructor queries MonitoringDefRow
 * at once, while the mutual question collection is built lazily on first read. AnswerToString is
 * shared by callers and by GetSortingField, which writes the positive value into the SQL as "1" or
 * "0".
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class LogicalMonitoringQuestion : MonitoringQuestion
   {
      /// <summary>
      /// Two sort keys for an outer query that must expose TemporaryMonitoringAvailableProducts and
      /// Product. The first key is 1 when neither Answer nor AutomaticAnswer is set, so unanswered
      /// products sort after answered ones. The second key is 0 when the answer cast to integer
      /// equals the positive value, so matching answers come first.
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
      private const string AnswerByScannerStatement = @"
         select MonitoringDefRow.MTDR_AnswerByScanner as AnswerByScanner
         from MonitoringDefRow
         where MonitoringDefRow.MTD_ID = @monitoring_id
           and MonitoringDefRow.MTDR_ID = @monitoringRow_id";

      /// <summary>
      /// Lazy, so the dependency collection is built only when MutualQuestions is first read, after
      /// construction has finished.
      /// </summary>
      private readonly Lazy<MonitoringQuestionDependencyCollection> _mutualQuestions;

      internal LogicalMonitoringQuestion(int monitoringId, int monitoringRowId)
         : base(monitoringId, monitoringRowId)
      {
         var database = DatabaseContext.Current.Database;

         // The query runs in the constructor, so building a question needs a current database
         // context.
         AnswerByScanner = database.ExecuteScalar<bool>(
            AnswerByScannerStatement, true,
            new DbIntParameter("monitoring_id", monitoringId),
            new DbIntParameter("monitoringRow_id", monitoringRowId)
             );

         _mutualQuestions = new Lazy<MonitoringQuestionDependencyCollection>(() => new MonitoringQuestionDependencyCollection(monitoringId, this));
      }

      public bool AnswerByScanner { get; private set; }

      public override MonitoringQuestionDataType DataType => MonitoringQuestionDataType.Logical;

      private const string PositiveValueMacro = "%positiveValue%";

      /// <summary>
      /// An empty, null or whitespace string gives null. Only the exact string "1" gives true, so
      /// "0", " 1" or "true" all give false.
      /// </summary>
      public bool? StringToAnswer(string rawString)
      {
         bool? result = null;

         if (!string.IsNullOrWhiteSpace(rawString))
         {
            result = rawString.Equals("1");
         }

         return result;
      }

      public MonitoringQuestionDependencyCollection MutualQuestions => _mutualQuestions.Value;

      /// <summary>
      /// This is the inverse of StringToAnswer: true gives "1", false gives "0", and null stays
      /// null.
      /// </summary>
      internal string AnswerToString(bool? rawAnswer)
      {
         string result = null;

         if (rawAnswer.HasValue)
         {
            result = rawAnswer.Value.Equals(true) ? "1" : "0";
         }

         return result;
      }

      /// <summary>
      /// With question id 7 and a positive value of true, both %questionId% markers become 7 and
      /// %positiveValue% becomes 1.
      /// </summary>
      internal virtual string GetSortingField()
      {
         return SortingStatementByPositiveValueForAnswer.Replace(
            "%questionId%", MonitoringQuestionInternalId.ToString()).Replace(PositiveValueMacro, AnswerToString(PositiveValue));
      }
   }
}
