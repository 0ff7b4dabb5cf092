/*
 * Sort orders for listed products in ascending and descending pairs, ascending on even numbers:
 * name, id, sequence number, listing and power sequence numbers, and listing valid-from date.
 */
using Ixritec.ApplicationLayer.Core;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products
{
	public enum ListedProductSorting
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

		ProductListingValidFromAscending,
		ProductListingValidFromDescending,
	}
}
