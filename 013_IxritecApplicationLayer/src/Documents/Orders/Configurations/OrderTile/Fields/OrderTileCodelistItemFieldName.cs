namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
	/// <summary>
	/// The arrangement of the items is meaningful for building a list of preinstalled field definitions and therefore must correspond with the similar enumeration in App when defining the preinstalled field definitions in server-side SQL
	/// </summary>
	public enum OrderTileCodelistItemFieldName
	{
		/// <summary>
		/// Values follow declaration order and must match the server-side definitions. OrderType is
		/// 0 and Codelist1 is 1, so a codelist number is not its value.
		/// </summary>
		OrderType,
		Codelist1,
		Codelist2,
		Codelist3,
		Codelist4,
		Codelist5,
		Codelist6
	}
}
