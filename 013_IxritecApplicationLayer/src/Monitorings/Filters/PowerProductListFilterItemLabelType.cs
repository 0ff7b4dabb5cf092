/*
 * Label kinds for power product list filter items: all, power products only, a named list, or
 * unspecified.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Monitorings.Configurations;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public enum PowerProductListFilterItemLabelType
	{
		AllPowerProducts,
		PowerProductsOnly,
		PowerProductListName,
		NotSpecified,
	}
}
