/*
 * Declares an abstract campaign product bound to an editable order draft, adding only a read-only
 * flag that each subclass must define; everything else is inherited from the base campaign
 * product.
 */
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <include file='docs/CampaignOrderProduct.xml' path='CampaignOrderProduct/class[@name="CampaignOrderProduct"]/comments/*' />
    public abstract class CampaignOrderProduct : CampaignProduct
    {
        #region Свойства
        /// <include file='docs/CampaignOrderProduct.xml' path='CampaignOrderProduct/property[@name="IsReadOnly"]/summary/*' />
        public abstract bool IsReadOnly { get; }
        #endregion

        #region Конструкторы

        /// <summary>
        /// The constructor is internal, so only types in this assembly can derive. The draft, group
        /// and product go to the base unchanged.
        /// </summary>
        internal CampaignOrderProduct(EditableOrderDraft editableOrderDraft, BusinessLayer.Campaigns.CampaignProductGroup campaignProductGroup, BusinessLayer.Campaigns.CampaignProduct campaignProduct) :
            base(editableOrderDraft, campaignProductGroup, campaignProduct)
        {
        }

        #endregion
    }
}
