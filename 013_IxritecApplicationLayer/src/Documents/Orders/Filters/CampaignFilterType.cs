/*
 * Two campaign filter modes: every item, or campaign items only.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
	public enum CampaignFilterType
	{
		All,
		Campaign
	}
}
