namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// An item of the campaign condition list: a condition group or one of its products.
    /// </summary>
    public interface ICampaignConditionItem
    {
    }
}
