/*
 * Question status filter: answered, partly answered or not answered.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public enum FilterQuestionStatus
	{
		Answered,
		PartiallyAnswered,
		NotAnswered,
	}
}
