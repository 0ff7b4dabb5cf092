namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// The GroupScale and ConditionScale are roughly the same, because in the multiplicated campaign, they are both 
    /// exist, in single campaign they would have the same values, everything is inside the condition scale
    /// </summary>
    public class CampaignConditionGroupScale
    {
        internal CampaignConditionGroupScale(Ixritec.BusinessLayer.Campaigns.CampaignConditionGroupScale conditionGroupScale, Ixritec.BusinessLayer.Campaigns.CampaignGroupScale getCampaignGroupScale)
        {
            BuyQuantity = conditionGroupScale.Quantity;
            BuyUnitName = conditionGroupScale.UnitName;

            // The group scale must be non-null. Any null coming from the positional lookup in
            // GetScalesAsync would throw here.
            GetQuantity = getCampaignGroupScale.Quantity;
            GetUnitName = getCampaignGroupScale.UnitName;
        }

        public int BuyQuantity { get; }
        public string BuyUnitName { get; }
        public int GetQuantity { get; }
        public string GetUnitName { get; }

        public override bool Equals(object obj)
        {
            bool equals = false;

            CampaignConditionGroupScale other = obj as CampaignConditionGroupScale;
            if (other != null)
            {
                // Equality uses BuyQuantity only; unit names and GetQuantity are ignored, and
                // GetHashCode is not overridden.
                equals = this.BuyQuantity == other.BuyQuantity;
            }

            return equals;
        }
    }
}
