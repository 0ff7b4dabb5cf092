/*
 * Static column kinds: question, product info or historical answer info.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	public enum MonitoringQuestionStaticColumnType
	{
		Question,
		ProductInfo,
		HistoricalAnswerInfo,
	}
}
