/*
 * Static column kinds; unlike MonitoringQuestionStaticColumnType there is no Question, so
 * ProductInfo is 0.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
	public enum StaticColumnType
	{
		ProductInfo,
		HistoricalAnswerInfo,
	}
}
