namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
	/// <summary>
	/// The enum contains all the available build in order product information types
	/// <br/> The application just initializes a value of this type. It later uses the value to get a display name from a configuration service
	/// <br/> The arrangement of the items is meaningful for building a list of preinstalled information definitions and therefore must correspond with the similar enumeration in App when defining the preinstalled information definitions in server-side SQL
	/// </summary>
	public enum BuildInOrderProductInformationType
	{
		/// <summary>
		/// Values follow declaration order and must match the server-side preinstalled information
		/// definitions. Keep the member names as they stand, and add new types only at the end.
		/// </summary>
		ProductRealId,
		WholesalerProductCode,
		CustomerProductCode,
		MinimalUnitBarcode,
		DefautUnitBarcode
	}
}
