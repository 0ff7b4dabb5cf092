/*
 * Immutable copy of a business-layer group scale's quantity and unit name, taken once at
 * construction.
 */
namespace Ixritec.ApplicationLayer.Campaigns
{
    public class CampaignGroupScale
    {
        internal CampaignGroupScale(Ixritec.BusinessLayer.Campaigns.CampaignGroupScale campaignGroupScale)
        {
            Quantity = campaignGroupScale.Quantity;
            UnitName = campaignGroupScale.UnitName;
        }

        public int Quantity { get; }
        public string UnitName { get; }
    }
}
