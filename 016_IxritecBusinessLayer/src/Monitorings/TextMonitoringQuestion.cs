/*
 * Defines a monitoring question whose answers are free text, stored and read back without
 * conversion, along with an SQL sort fragment that orders products by the answer given to this
 * question.
 */
using System;

namespace Ixritec.BusinessLayer.Monitorings
{
  public class TextMonitoringQuestion : MonitoringQuestion
  {
    /// <summary>
    /// Sorts products with no answer last in ascending order, then by the answer text, and a
    /// manually entered Answer takes precedence over AutomaticAnswer. The fragment refers to
    /// TemporaryMonitoringAvailableProducts and Product, so the outer query must provide those
    /// aliases.
    /// </summary>
    private const string SortingStatementForAnswer = @"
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


    internal TextMonitoringQuestion(int monitoringId, int monitoringRowId)
        : base(monitoringId, monitoringRowId)
    {
    }

    public override MonitoringQuestionDataType DataType
    {
      get { return MonitoringQuestionDataType.Text; }
    }

    /// <summary>
    /// Text needs no conversion, so both directions return the input as is, null included.
    /// </summary>
    public string StringToAnswer(string rawString)
    {
      return rawString;
    }

    internal string AnswerToString(string rawAnswer)
    {
      return rawAnswer;
    }

    internal virtual string GetSortingField()
    {
      // Both placeholders are replaced with this question's id; for example, id 7 yields
      // QuestionID =7 in each subquery.
      return SortingStatementForAnswer.Replace("%questionId%", MonitoringQuestionInternalId.ToString());
    }
  }
}
