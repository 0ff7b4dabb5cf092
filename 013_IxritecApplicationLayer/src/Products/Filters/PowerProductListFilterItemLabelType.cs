/*
 * Power product list filter labels, matching the monitoring namespace enum member for member.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
	public enum PowerProductListFilterItemLabelType
	{
		AllPowerProducts,
		PowerProductsOnly,
		PowerProductListName,
		NotSpecified,
	}
}
