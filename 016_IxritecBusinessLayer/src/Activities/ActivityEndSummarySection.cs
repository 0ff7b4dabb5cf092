/*
 * Pairs a summary section type, fixed at construction, with a visibility flag that callers can
 * change.
 */
namespace Ixritec.BusinessLayer.Activities
{
	public class ActivityEndSummarySection
	{
		internal ActivityEndSummarySection(ActivityEndSummarySectionType sectionType, bool isVisible)
		{
			Type = sectionType;
			IsVisible = isVisible;
		}

		public ActivityEndSummarySectionType Type { get; }

		public bool IsVisible { get; set; }
	}
}
