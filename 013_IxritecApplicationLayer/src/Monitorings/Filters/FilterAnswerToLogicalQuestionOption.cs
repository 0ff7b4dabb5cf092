
/*
 * Filter choices for a logical answer; NotSpecified is the zero default.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public enum FilterAnswerToLogicalQuestionOption
	{
		NotSpecified,
		Yes,
		No,
		Unanswered,
	}
}
