/*
 * Filter choices for checked products: all, only checked, or only unchecked.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public enum FilterCheckedProductOption
	{
		All,
		CheckedProducts,
		NotCheckedProducts,
	}
}
