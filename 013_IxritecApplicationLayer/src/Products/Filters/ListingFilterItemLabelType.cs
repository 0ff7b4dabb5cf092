/*
 * Listing filter labels; position 1 is ListedProductsOnly, where the monitoring version has
 * NotListedProducts.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
	public enum ListingFilterItemLabelType
	{
		AllListedProducts,
		ListedProductsOnly,
		ListingName,
		NotSpecified,
	}
}
