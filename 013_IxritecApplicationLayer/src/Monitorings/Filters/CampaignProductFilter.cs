/*
 * Declares the campaign filter choice and the possible results of resetting its available items,
 * including changes to or from empty.
 */
using Ixritec.ApplicationLayer.Core.Logging;
using Ixritec.ApplicationLayer.Monitorings.Configurations;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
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
