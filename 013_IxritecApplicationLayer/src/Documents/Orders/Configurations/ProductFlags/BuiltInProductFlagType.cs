namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
	/// <summary>
	/// The enum contains all the available build-in order product flag types
	/// <br/> The application just initializes a value of this type. It later uses the value to get a display name from a configuration service
	/// <br/> The arrangement of the items is meaningful for building a list of preinstalled flag definitions and therefore must correspond with the similar enumeration in App when defining the preinstalled flag definitions in server-side SQL
	/// </summary>
	public enum BuiltInProductFlagType
	{
		/// <summary>
		/// Values follow declaration order and must match the server-side preinstalled flag
		/// definitions. Append new public flags only before the internal section.
		/// </summary>
		ListedAtCustomer,
		ListedAtWholesaler,
		CampaignProductPlanningPeriod,
		CampaignProductWholesalerBuyingPeriod,
		CampaignProductInStorePeriod,
		CampaignProductAnyPeriod,
		PowerProduct,
		NewProduct,
		PromoProduct,
		OutOfStock,
		Discontinued,
		Highlighted,
		NewInListing,
		
		// Internal Built-in flags
		CampaignConditionProductWizardAllowed
	}
}
