using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Monitorings.Configurations;
using Ixritec.ApplicationLayer.Products.Entries;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Monitorings.Configurations.Exceptions;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	/// <summary>
	/// NotSpecified is last, so AllPowerProducts is 0 and is the default.
	/// </summary>
	public enum PowerProductListFilterItemLabelType
	{
		AllPowerProducts,
		PowerProductsOnly,
		PowerProductListName,
		NotSpecified,
	}
}
