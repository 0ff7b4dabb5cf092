/*
 * Represents a facings question whose answers are whole numbers. On construction it queries the
 * database once to learn whether the answer is taken by scanner. It converts answers between
 * nullable integers and their text form, and it builds an SQL sort expression for card grids. That
 * expression uses the entered answer, or the automatic answer when none was entered, taken from
 * the temporary answer rows for the same GuID, question and product.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class FacingsMonitoringQuestion : MonitoringQuestion
   {
      internal FacingsMonitoringQuestion(int monitoringId, int monitoringRowId)
         : base(monitoringId, monitoringRowId)
      {
         // The row is identified by both the monitoring id and the row id. The value is read once
         // here, so AnswerByScanner does not follow later database changes.
         AnswerByScanner = DatabaseContext.Current.Database.ExecuteScalar<bool>(
            AnswerByScannerStatement,
            true,
            new DbIntParameter("monitoring_id", monitoringId),
            new DbIntParameter("monitoringRow_id", monitoringRowId));
      }

      /// <summary>
      /// Type of the data of the question (in this case the value is MonitoringQuestionDataType.Facings)
      /// </summary>
      public override MonitoringQuestionDataType DataType => MonitoringQuestionDataType.Facings;

      public bool AnswerByScanner { get; private set; }

      public int? StringToAnswer(string rawString)
      {
         int? answer = default(int?);

         // Null or blank text gives a null answer. Any other text must be an integer, so "12"
         // gives 12 while "abc" makes int.Parse throw.
         if (string.IsNullOrWhiteSpace(rawString) == false)
         {
            answer = int.Parse(rawString);
         }

         return answer;
      }

      internal string AnswerToString(int? rawAnswer)
      {
         string answer = null;

         // A null answer becomes null text rather than an empty string, which is the reverse of
         // StringToAnswer.
         if (rawAnswer != null)
         {
            answer = rawAnswer.Value.ToString();
         }

         return answer;
      }

      /// <summary>
      /// The statement to sort on card grids with the facings
      /// </summary>
      public string GetSortingField()
      {
         // The CASE term is 1 when the product has no answer and 0 otherwise, so unanswered
         // products are grouped apart from answered ones. The second term then orders by the
         // numeric answer. %questionId% is replaced textually with this question's internal id.
         return @"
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
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID)".Replace("%questionId%", MonitoringQuestionInternalId.ToString());
      }
   }
}
