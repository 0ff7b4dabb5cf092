/*
 * Coarse age descriptions of the last audit, from never to today.
 */
namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
	public enum LasPerformedPosAuditDescription
	{
		Never,
		YearsAgo,
		YearAgo,
		MonthsAgo,
		MonthAgo,
		DaysAgo,
		DayAgo,
		Today
	}
}
