/*
 * Represents a monitoring question whose answer is a date. The answer is stored as an
 * eight-character yyyyMMdd string: AnswerToString writes that string and StringToAnswer reads it
 * back. GetSortingField puts this question's id into an SQL fragment so that query results can be
 * ordered by its answer.
 */
using System;
using System.Data.Common;

namespace Ixritec.BusinessLayer.Monitorings
{
  public class DateMonitoringQuestion : MonitoringQuestion
  {
    /// <summary>
    /// Produces two sort keys. The first is 1 when both the manual and automatic answers are null,
    /// so unanswered rows sort after answered ones in ascending order. The second is the answer
    /// text, which in yyyyMMdd sorts in date order. The enclosing query must supply
    /// TemporaryMonitoringAvailableProducts and Product.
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

    internal DateMonitoringQuestion(int monitoringId, int monitoringRowId) :
      base(monitoringId, monitoringRowId)
    {
    }

    public override MonitoringQuestionDataType DataType { get => MonitoringQuestionDataType.Date; }

    public DateTime? StringToAnswer(string rawString)
    {
      DateTime? result = null;
      // Null, empty or whitespace input gives null. Any other text that is not exactly yyyyMMdd
      // makes ParseExact throw FormatException.
      if (!string.IsNullOrWhiteSpace(rawString))
      {
        result = DateTime.ParseExact(rawString, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
      }

      return result;
    }

    /// <summary>
    /// Превращает значение в строку, сохраняемую в соответсвующем поле базы данных
    /// </summary>
    /// <param name="rawAnswer">Необработанное значение</param>
    /// <returns>Строка, записываемая в базу данных</returns>
    internal string AnswerToString(DateTime? rawAnswer)
    {
      string result = null;
      if (rawAnswer != null)
      {
        string tmpYear = rawAnswer.Value.Year.ToString();
        string tmpMonth = rawAnswer.Value.Month.ToString();
        // Pads the month and day to two digits, so month 3 and day 7 become "03" and "07".
        if (rawAnswer.Value.Month < 10)
        {
          tmpMonth = "0" + rawAnswer.Value.Month.ToString();
        }

        string tmpDay = rawAnswer.Value.Day.ToString();
        if (rawAnswer.Value.Day < 10)
        {
          tmpDay = "0" + rawAnswer.Value.Day.ToString();
        }

        result = tmpYear + tmpMonth + tmpDay;
      }

      return result;
    }

    internal virtual string GetSortingField()
    {
      // Replace substitutes both %questionId% placeholders.
      return SortingStatementForAnswer.Replace("%questionId%", this.MonitoringQuestionInternalId.ToString());
    }
  }
}
