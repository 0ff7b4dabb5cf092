/*
 * Answer-completeness states for a monitoring product, from all answered to none answered, valued
 * 0 to 5.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum MonitoringProductAnswerStatus
    {
        AllAnsweredQuestions,
        AtLeastOneAnsweredQuestion,
        AtLeastOneNotAnsweredQuestion,
        PartiallyAnsweredQuestions,
        NoAnsweredQuestions,
        WithoutPartiallyAnsweredQuestions
    }
}
