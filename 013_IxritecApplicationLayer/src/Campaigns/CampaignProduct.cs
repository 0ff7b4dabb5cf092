/*
 * Presents a business-layer campaign product as an application-layer Product, optionally tied to a
 * product group and an order draft. Most properties read straight from the wrapped campaign
 * product. The async methods do their business-layer reads inside CustomTaskScheduler work.
 * GetBasePriceAsync starts from the product's own price and, in an order with a wholesaler,
 * replaces it with a lookup for the draft's customer, wholesaler, sales team and pricing date.
 * GetDiscountDefinitionsAsync loads the product's discount definitions and maps each to an
 * application-layer type chosen by mode and discount type.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Discounts;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class CampaignProduct : Product, ICampaignProductItem
    {
        /// <summary>
        /// Null when the product is shown outside an order; both IsFromOrder and the order-specific
        /// branch of GetBasePriceAsync depend on it.
        /// </summary>
        private readonly EditableOrderDraft _editableOrderDraft;
        private readonly BusinessLayer.Campaigns.CampaignProduct _campaignProduct;
        /// <summary>
        /// May be null, in which case the internal id uses the NULL prefix.
        /// </summary>
        private readonly BusinessLayer.Campaigns.CampaignProductGroup _campaignProductGroup;

        internal CampaignProduct(EditableOrderDraft editableOrderDraft, BusinessLayer.Campaigns.CampaignProductGroup campaignProductGroup, BusinessLayer.Campaigns.CampaignProduct campaignProduct) : base(campaignProduct)
        {
            _editableOrderDraft = editableOrderDraft;
            _campaignProductGroup = campaignProductGroup;
            _campaignProduct = campaignProduct;
        }

        public string CampaignProductInternalId
        {
            // Keys the product by group as well, so the same product in two groups gets two
            // distinct ids.
            get { return GetInternalId(_campaignProductGroup?.CampaignProductGroupInternalId, ProductInternalId); }
        }

        /// <summary>
        /// These attributes mark a limit of 14 digits with 4 decimal places; the same pair sits on
        /// each decimal field below.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? RecommendedPrice
        {
            get { return _campaignProduct.RecommendedPrice; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? CampaignProductDecimalField1
        {
            get { return _campaignProduct.CampaignProductDecimalField1; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? CampaignProductDecimalField2
        {
            get { return _campaignProduct.CampaignProductDecimalField2; }
        }

        public string CampaignProductTextField1
        {
            get { return _campaignProduct.CampaignProductTextField1; }
        }

        public string CampaignProductTextField2
        {
            get { return _campaignProduct.CampaignProductTextField2; }
        }

        public int? CampaignProductIntegerField1
        {
            get { return _campaignProduct.CampaignProductIntegerField1; }
        }

        public int? CampaignProductIntegerField2
        {
            get { return _campaignProduct.CampaignProductIntegerField2; }
        }

        public string CampaignProductNote
        {
            get { return _campaignProduct.CampaignProductNote; }
        }

        public bool IsFromOrder
        {
            // True only when the product was built with an order draft.
            get { return _editableOrderDraft != null; }
        }

        public bool IsOrderable
        {
            get { return _campaignProduct.IsOrderable; }
        }

        public async Task<decimal> GetBasePriceAsync()
        {
            // The product's own price is what is returned outside an order or when the draft has
            // no wholesaler.
            decimal price = _campaignProduct.Price;

            if (_editableOrderDraft != null)
            {
                // All four draft values are awaited in turn before the wholesaler check, so they
                // are fetched even when the wholesaler turns out to be null.
                var customer = await _editableOrderDraft.GetCustomerAsync();
                var wholesaler = await _editableOrderDraft.GetWholesalerAsync();
                var salesTeam = await _editableOrderDraft.GetSalesTeamAsync();
                var pricingDate = await _editableOrderDraft.GetPricingDateAsync();

                if (wholesaler != null)
                {
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        // A missing customer or sales team is passed as null, which the base
                        // price lookup accepts.
                        price = _campaignProduct.GetBasePrice(customer?.BlCustomer, wholesaler.BlCustomer, pricingDate,
                            salesTeam?.BlSalesTeam);
                    });
                }
            }

            return price;
        }

        public async Task<string> GetCampaignProductTextField1LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Each label getter reads a static label from the business-layer type inside
                // scheduled work; nothing is cached here, so every call reads again.
                label = BusinessLayer.Campaigns.CampaignProduct.CampaignProductTextField1Label;
            });

            return label;
        }

        public async Task<string> GetCampaignProductTextField2LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Campaigns.CampaignProduct.CampaignProductTextField2Label;
            });

            return label;
        }

        public async Task<string> GetCampaignProductIntegerField1LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Campaigns.CampaignProduct.CampaignProductIntegerField1Label;
            });

            return label;
        }

        public async Task<string> GetCampaignProductIntegerField2LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Campaigns.CampaignProduct.CampaignProductIntegerField2Label;
            });

            return label;
        }

        public async Task<string> GetCampaignProductDecimalField1LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Campaigns.CampaignProduct.CampaignProductDecimalField1Label;
            });

            return label;
        }

        public async Task<string> GetCampaignProductDecimalField2LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Campaigns.CampaignProduct.CampaignProductDecimalField2Label;
            });

            return label;
        }

        public async Task<CollectionPresenter<DiscountDefinition>> GetDiscountDefinitionsAsync()
        {
            CollectionPresenter<DiscountDefinition> retVal = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var blDiscountDefinitions = _campaignProduct.DiscountDefinitions;
                // The definitions are loaded before they are enumerated, and each one is converted
                // in load order.
                blDiscountDefinitions.LoadItems();

                var discountDefinitions = new System.Collections.Generic.List<DiscountDefinition>();

                foreach (BusinessLayer.Discounts.DiscountDefinition blDiscountDefinition in blDiscountDefinitions)
                {
                    discountDefinitions.Add(GetDiscountDefinition(blDiscountDefinition));
                }

                // A product with no definitions still gets a presenter, holding an empty list.
                retVal = new CollectionPresenter<DiscountDefinition>(discountDefinitions);
            });

            return retVal;
        }

        /// <summary>
        /// A group of 7 with product 42 gives "7_42"; no group gives "NULL_42".
        /// </summary>
        internal static string GetInternalId(int? groupInternalId, int productInternalId)
        {
            return groupInternalId != null ? $"{groupInternalId.Value}_{productInternalId}" :
                $"NULL_{productInternalId}";
        }

        /// <summary>
        /// Manual definitions split first on whether they have a set of allowed values, then on
        /// type; every other mode is treated as automatic. In each branch, percentage and value
        /// types get their own wrapper, and any remaining type becomes special price. The
        /// definition is cast to the matching business-layer subtype, and a runtime type that
        /// differs throws InvalidCastException.
        /// </summary>
        private DiscountDefinition GetDiscountDefinition(BusinessLayer.Discounts.DiscountDefinition discountDefinition)
        {
            DiscountDefinition discountDefinitionRetVal;

            switch (discountDefinition.Mode)
            {
                case BusinessLayer.Discounts.DiscountMode.Manual:
                    if (discountDefinition.HasSetOfAllowedValues)
                    {
                        if (discountDefinition.Type == BusinessLayer.Documents.Orders.DiscountType.PercentageDiscount)
                        {
                            discountDefinitionRetVal = new ManualPercentageDiscountDefinitionWithRestrictedValue((BusinessLayer.Discounts.ManualPercentageDiscountDefinitionWithRestrictedValue)discountDefinition);
                        }
                        else if (discountDefinition.Type == BusinessLayer.Documents.Orders.DiscountType.ValueDiscount)
                        {
                            discountDefinitionRetVal = new ManualValueDiscountDefinitionWithRestrictedValue((BusinessLayer.Discounts.ManualValueDiscountDefinitionWithRestrictedValue)discountDefinition);
                        }
                        else
                        {
                            discountDefinitionRetVal = new ManualSpecialPriceDiscountDefinitionWithRestrictedValue((BusinessLayer.Discounts.ManualSpecialPriceDiscountDefinitionWithRestrictedValue)discountDefinition);
                        }
                    }
                    else
                    {
                        if (discountDefinition.Type == BusinessLayer.Documents.Orders.DiscountType.PercentageDiscount)
                        {
                            discountDefinitionRetVal = new ManualPercentageDiscountDefinition((BusinessLayer.Discounts.ManualPercentageDiscountDefinition)discountDefinition);
                        }
                        else if (discountDefinition.Type == BusinessLayer.Documents.Orders.DiscountType.ValueDiscount)
                        {
                            discountDefinitionRetVal = new ManualValueDiscountDefinition((BusinessLayer.Discounts.ManualValueDiscountDefinition)discountDefinition);
                        }
                        else
                        {
                            discountDefinitionRetVal = new ManualSpecialPriceDiscountDefinition((BusinessLayer.Discounts.ManualSpecialPriceDiscountDefinition)discountDefinition);
                        }
                    }

                    break;
                // Every mode other than Manual lands here, and an allowed-value set plays no part
                // in the choice.
                default:
                    if (discountDefinition.Type == BusinessLayer.Documents.Orders.DiscountType.PercentageDiscount)
                    {
                        discountDefinitionRetVal = new AutomaticPercentageDiscountDefinition((BusinessLayer.Discounts.AutomaticPercentageDiscountDefinition)discountDefinition);
                    }
                    else if (discountDefinition.Type == BusinessLayer.Documents.Orders.DiscountType.ValueDiscount)
                    {
                        discountDefinitionRetVal = new AutomaticValueDiscountDefinition((BusinessLayer.Discounts.AutomaticValueDiscountDefinition)discountDefinition);
                    }
                    else
                    {
                        discountDefinitionRetVal = new AutomaticSpecialPriceDiscountDefinition((BusinessLayer.Discounts.AutomaticSpecialPriceDiscountDefinition)discountDefinition);
                    }

                    break;
            }

            return discountDefinitionRetVal;
        }
    }
}
