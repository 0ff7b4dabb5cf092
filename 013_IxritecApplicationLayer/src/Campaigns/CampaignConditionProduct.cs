using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Products;
using Product = Ixritec.ApplicationLayer.Products.Product;

namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// The product which is given impicitly into condition group. It lacks of a lot of properties available, but for clarity and transparency, there are properties
    /// copied from the BL product. They could be private but helpful to check the difference from the original product with debug.
    /// </summary>
    public class CampaignConditionProduct : Product, ICampaignConditionItem
    {
        private readonly EditableOrderDraft _editableOrderDraft;
        private readonly Ixritec.BusinessLayer.Campaigns.CampaignConditionProduct _campaignConditionProduct;
        private readonly CampaignType _campaignType;

        internal CampaignConditionProduct(EditableOrderDraft editableOrderDraft, Ixritec.BusinessLayer.Campaigns.CampaignConditionProduct campaignConditionProduct, string unitName, CampaignType campaignType) : base(campaignConditionProduct)
        {
            _editableOrderDraft = editableOrderDraft;
            _campaignConditionProduct = campaignConditionProduct;
            _campaignType = campaignType;
            // The unit name is kept only for multiplicated campaigns; for single campaigns it is
            // null, matching MinimalQuantity.
            UnitNameForMinimalQuantity = IsMultiplicatedCampaign() ? unitName : null;
        }
        
        public string CampaignConditionProductInternalId => CampaignProduct.GetInternalId(_campaignConditionProduct?.CampaignConditionGroupInternalId, ProductInternalId);

        /// <summary>
        /// The main MinimalQuantity for the product. This is useful for condition products of the multiplicated campaigns, for the single campaign
        /// the property is null.
        /// </summary>
        public int? MinimalQuantity
        {
            get
            {
                return IsMultiplicatedCampaign() ? _campaignConditionProduct.MinimalQuantity : default(int?);
            }
        }

        /// <summary>
        /// For detailed description see on the AL CampaignConditionGroup.MinimalQuantity.
        /// </summary>
        public string UnitNameForMinimalQuantity { get; }

        /// <summary>
        /// The idea to find out if the condition would be internal or external, or we could say. If the campaign detail could be open from an order with condition products only the order dependent conditions
        /// should be given on the list.
        /// </summary>
        public bool IsFromOrder => _editableOrderDraft != null;

        /// <summary>
        /// Represents if this condition product could be ordered into the condition product list of the order, or not.
        /// </summary>
        public bool IsOrderable => _campaignConditionProduct.IsOrderable;

        public async Task<decimal> GetBasePriceAsync()
        {
            // The campaign product price is the fallback when there is no order draft or no
            // wholesaler.
            decimal result = _campaignConditionProduct.Price;

            if (_editableOrderDraft != null)
            {
                Customers.Customer customer = await _editableOrderDraft.GetCustomerAsync();
                Customers.Customer wholesaler = await _editableOrderDraft.GetWholesalerAsync();
                SalesTeams.SalesTeam salesTeam = await _editableOrderDraft.GetSalesTeamAsync();
                DateTime? pricingDate = await _editableOrderDraft.GetPricingDateAsync();

                // A missing customer or salesTeam is passed as null, which the base price lookup
                // accepts.
                if (wholesaler != null)
                {
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        // The price depends on customer, wholesaler, sales team and pricing date;
                        // a null pricing date is passed through as it is.
                        result = _campaignConditionProduct.GetBasePrice(customer?.BlCustomer, wholesaler.BlCustomer, pricingDate, salesTeam?.BlSalesTeam);
                    });
                }
            }

            return result;
        }

        protected bool IsMultiplicatedCampaign()
        {
            return _campaignType == CampaignType.Multiplicated;
        }
    }
}
