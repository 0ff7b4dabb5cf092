namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
	/// <summary>
	/// The enum contains all the available strategies of a listing filter item labelling
	/// <br/> The application just initializes a value of this type. It later uses the value to get a display name from a configuration service
	/// <br/> The arrangement of the items is meaningful for building a list of preinstalled definition and therefore must correspond with the similar enumeration in App when defining the preinstalled definitions in server-side SQL
	/// </summary>
	public enum ListingFilterItemLabelType
	{
		/// <summary>
		/// Values follow declaration order and must match the server-side preinstalled definitions.
		/// NotSpecified is last, so the default value 0 is AllListedProducts.
		/// </summary>
		AllListedProducts,
		ListedProductsOnly,
		ListingName,
        NotSpecified
    }
}
