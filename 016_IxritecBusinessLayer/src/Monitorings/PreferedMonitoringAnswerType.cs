/*
 * Which answer source to use: only one kind, or one preferred before the other.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum PreferedMonitoringAnswerType
    {
        OnlyAnswer,
        OnlyAnswerFromDigitalMerchandising,
        AnswerBeforeAnswerFromDigitalMerchandising,
        AnswerFromDigitalMerchandisingBeforeAnswer
    }
}
