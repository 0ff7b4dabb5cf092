namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// An item of the campaign product list: a product group or one of its products.
    /// </summary>
    public interface ICampaignProductItem
    {
    }
}
