/*
 * Immutable record of one answer change on a monitoring question. It holds the answer string
 * before and after the change, and is readable only inside the assembly.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
   public class AnswerChangedData
   {
      internal AnswerChangedData(MonitoringQuestion question, string previousAnswerString, string answerString)
      {
         Question = question;
         PreviousAnswerString = previousAnswerString;
         AnswerString = answerString;
      }
      internal MonitoringQuestion Question { get; }
      internal string PreviousAnswerString { get; }
      internal string AnswerString { get; }
   }
}
