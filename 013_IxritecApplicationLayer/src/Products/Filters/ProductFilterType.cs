/*
 * Product list filter types: hierarchies, highlighted, new, twelve codelists, listing, power
 * products, campaign, combo products and returnables, numbered 0 to 20.
 */
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Core.JsonConfiguration.Converters;

namespace Ixritec.ApplicationLayer.Products.Filters
{
	public enum ProductFilterType
	{
		CategoryHierarchy,
		BrandHierarchy,
		Highlighted,
		NewProduct,
		Codelist1,
		Codelist2,
		Codelist3,
		Codelist4,
		Codelist5,
		Codelist6,
		Codelist7,
		Codelist8,
		Codelist9,
		Codelist10,
		Codelist11,
		Codelist12,
		CustomerListing,
		PowerProducts,
		Campaign,
		ComboProduct,
		Returnables,
	}
}
