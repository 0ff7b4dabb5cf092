/*
 * Kinds of monitoring question, valued 0 to 3 in declaration order.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum MonitoringQuestionType
    {
        Question,
        ProductInfo,
        HistoricalAnswerInfo,
        Action
    }
}
