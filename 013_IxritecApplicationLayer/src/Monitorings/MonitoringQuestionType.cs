/*
 * Question kinds: the static column kinds plus Action, numbered 3.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	public enum MonitoringQuestionType
	{
		Question,
		ProductInfo,
		HistoricalAnswerInfo,
		Action,
	}
}
