/*
 * Hierarchy choices numbered 0 to 13 by position, with None set apart at 999.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
	public enum MonitoringHierarchyType
	{
		Category,
		Brand,
		Codelist1,
		Codelist2,
		Codelist3,
		Codelist4,
		Codelist5,
		Codelist6,
		Codelist7,
		Codelist8,
		Codelist9,
		Codelist10,
		Codelist11,
		Codelist12,
		None = 999,
	}
}
