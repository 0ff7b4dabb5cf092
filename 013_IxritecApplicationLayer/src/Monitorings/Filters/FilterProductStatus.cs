/*
 * Product status filter choices, with All as the zero default.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public enum FilterProductStatus
	{
		All,
		InMonitoring,
		ProductList,
		Added,
		Additional,
	}
}
