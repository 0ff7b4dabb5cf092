/*
 * Two reasons a monitoring answer can fail validation.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum MonitoringAnswerValidationFailure
    {
        MonitoringMustHaveAllProductsAnswered,
        OneOrMoreQuestionValidationsFailed
    }
}
