/*
 * Option kinds in a many-from-many filter: empty or with a value.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public enum MonitoringProductManyFromManyFilterOptionType
	{
		Empty,
		WithValue,
	}
}
