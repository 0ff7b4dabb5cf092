/*
 * Label kinds for listing filter items: all listed, not listed, a named listing, or unspecified.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public enum ListingFilterItemLabelType
	{
		AllListedProducts,
		NotListedProducts,
		ListingName,
		NotSpecified,
	}
}
