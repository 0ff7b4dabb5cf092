namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
	/// <summary>
	/// The enum contains all the available build in order product additional info types
	/// <br/> The application just initializes a value of this type. It later uses the value to get a display name from a configuration service
	/// <br/> The arrangement of the items is meaningful for building a list of preinstalled additional info definitions and therefore must correspond with the similar enumeration in App when defining the preinstalled additional info definitions in server-side SQL
	/// </summary>
	public enum BuildInOrderProductAdditionalInfoType
	{
		/// <summary>
		/// Values follow declaration order and must match the server-side preinstalled additional
		/// info definitions. The reserved second slots and DirectWarehouseProductAvailability sit
		/// in their current positions, so add new types only at the end.
		/// </summary>
		WholesalerListingRecommendedRetailPrice,
		CustomerListingRecommendedRetailPrice,
		ProductAvailability,
        ProductTextReserved,
        ProductTextReserved2,
		ProductIntegerReserved,
        ProductIntegerReserved2,
		ProductDecimalReserved,
        ProductDecimalReserved2,
		HistoricalOrderedQuantities,
        DirectWarehouseProductAvailability
	}
}
