/*
 * Basic product sort orders: name, id and sequence number, each ascending then descending,
 * matching the first six of ListedProductSorting.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products
{
	public enum ProductSorting
	{
		ProductNameAscending,
		ProductNameDescending,

		ProductIdAscending,
		ProductIdDescending,

		ProductSequenceNumberAscending,
		ProductSequenceNumberDescending,
	}
}
