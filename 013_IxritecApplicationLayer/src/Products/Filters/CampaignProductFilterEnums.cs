/*
 * Campaign filter choice and available-items reset status for products; members match the
 * monitoring namespace versions, yet they are distinct types.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Logging;
using Ixritec.ApplicationLayer.Products.Configurations;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
	public enum CampaignFilterType
	{
		All,
		Campaign,
	}

	internal enum CampaignProductFilterAvailableItemsResetStatus
	{
		NotChanged,
		Changed,
		ChangedToEmpty,
		ChangedFromEmpty,
	}
}
