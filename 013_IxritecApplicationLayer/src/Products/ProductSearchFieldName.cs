/*
 * Product fields a search text can be matched against.
 */
namespace Ixritec.ApplicationLayer.Products
{
	public enum ProductSearchFieldName
	{
		Id,
		Name,
		LongName,
		PLUNumber,
		Barcode,
		CustomerProductCode,
		Note,
		ReservedText1,
		ReservedText2
	}
}
