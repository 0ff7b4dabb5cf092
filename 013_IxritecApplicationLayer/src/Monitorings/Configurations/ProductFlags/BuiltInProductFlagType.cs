
/*
 * Enumerates the thirteen built-in product flags, from listing and campaign periods to stock,
 * discontinued, highlighted and new-in-listing states.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
	public enum BuiltInProductFlagType
	{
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
	}
}
