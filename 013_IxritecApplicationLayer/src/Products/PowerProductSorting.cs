/*
 * Sort orders for power products in ascending and descending pairs, ascending on even numbers;
 * matches ListedProductSorting without the listing valid-from pair.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products
{
	public enum PowerProductSorting
	{
		ProductNameAscending,
		ProductNameDescending,

		ProductIdAscending,
		ProductIdDescending,

		ProductSequenceNumberAscending,
		ProductSequenceNumberDescending,

		ProductListingSequenceNumberAscending,
		ProductListingSequenceNumberDescending,

		ProductPowerSequenceNumberAscending,
		ProductPowerSequenceNumberDescending,
	}
}
