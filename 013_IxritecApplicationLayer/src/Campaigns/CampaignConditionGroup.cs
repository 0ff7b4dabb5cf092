using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Campaigns.Data.Filters;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Infrastructure.Exceptions;

namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// Condition group represents the condition part of both campaign types. The condition group collects all the condition products which are given
    /// into the group and it holds a scale where the UnitName is coming from there.
    /// </summary>
    public class CampaignConditionGroup : ICampaignConditionItem
    {
        private readonly Ixritec.BusinessLayer.Campaigns.Campaign _campaign;
        private readonly EditableOrderDraft _editableOrderDraft;
        private readonly Ixritec.BusinessLayer.Campaigns.CampaignConditionGroup _blCampaignConditionGroup;

        private CollectionPresenter<CampaignConditionGroupScale> _scales;

        // NOTE: this pattern is good that was used here. This is how the AL --> BL communication could be done. These two properties are actually
        // PassedValued between AL and BL.
        protected CampaignProductSortingBuilder SortingBuilder;

        protected Ixritec.BusinessLayer.Campaigns.CampaignConditionProductCollectionFilterBuilder FilterBuilder;

        /// <summary>
        /// This event is raised if the Products have changed, and someone needs to re-request them.
        /// </summary>
        public event EventHandler GroupProductsChanged;
        
        protected CampaignConditionGroup(Ixritec.BusinessLayer.Campaigns.Campaign campaign, EditableOrderDraft editableOrderDraft, Ixritec.BusinessLayer.Campaigns.CampaignConditionGroup campaignConditionGroup)
        {
            _campaign = campaign;
            _editableOrderDraft = editableOrderDraft;
            _blCampaignConditionGroup = campaignConditionGroup;
            // Every group starts sorted by product name ascending until SetFiltersAndSortings
            // replaces the builder.
            SortingBuilder = new CampaignProductSortingBuilder();

            SortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
            FilterBuilder = new Ixritec.BusinessLayer.Campaigns.CampaignConditionProductCollectionFilterBuilder();

            // Multiplicated campaigns take the group's unit name and fall back to the collection's
            // unit name when it is null. Single campaigns read the first scale's unit name, which
            // loads the scales during construction.
            UnitName = IsMultiplicatedCampaign(campaign) ? campaignConditionGroup.UnitName ?? campaign.CampaignConditionGroups.UnitName : GetScaleUnitName(campaignConditionGroup);
        }

        public int CampaignConditionGroupInternalId => _blCampaignConditionGroup.CampaignConditionGroupInternalId;

        public string Name => _blCampaignConditionGroup.Name;

        /// <summary>
        /// Only would be correct for multiplicated campaigns, condition group scales of the single campaign, does not have this property.
        /// </summary>
        public int? MinimalQuantity
        {
            get
            {
                // Single campaigns always return null here, even when the business object holds a
                // value.
                return this.IsMultiplicatedCampaign() ? _blCampaignConditionGroup.MinimalQuantity : default(int?);
            }
        }

        public string UnitName { get; }

        internal Ixritec.BusinessLayer.Campaigns.CampaignConditionGroup BlCampaignConditionGroup => _blCampaignConditionGroup;

        public async Task<CollectionPresenter<CampaignConditionProduct>> GetCampaignConditionProductsAsync()
        {
            CollectionPresenter<CampaignConditionProduct> result = null;

            // Loading runs through CustomTaskScheduler, and the result is assigned inside the
            // callback and read only after the await.
            await CustomTaskScheduler.Schedule(() =>
            {
                List<CampaignConditionProduct> campaignConditionProducts = new List<CampaignConditionProduct>();

                CampaignConditionProductCollection campaignConditionProductCollection = _blCampaignConditionGroup.CampaignConditionProducts;

                // A null FilterBuilder, as set by SetFiltersAndSortings, is replaced by an empty
                // builder, so the collection loads unfiltered.
                CampaignConditionProductCollectionFilterBuilder filterBuilder = FilterBuilder ?? new CampaignConditionProductCollectionFilterBuilder();

                campaignConditionProductCollection.LoadItems(filterBuilder, SortingBuilder);

                foreach (Ixritec.BusinessLayer.Campaigns.CampaignConditionProduct blCampaignConditionProduct in campaignConditionProductCollection)
                {
                    // Each wrapper gets this group's UnitName, which CampaignConditionProduct
                    // keeps only for multiplicated campaigns.
                    campaignConditionProducts.Add(new CampaignConditionProduct(_editableOrderDraft, blCampaignConditionProduct, UnitName, (Ixritec.ApplicationLayer.Campaigns.CampaignType)_campaign.Type));
                }

                result = new CollectionPresenter<CampaignConditionProduct>(campaignConditionProducts);
            });

            return result;
        }

        /// <summary>
        /// Returns the condition group scales paired with the scales of the scale campaign group. Only single campaigns have
        /// scales here; for multiplicated campaigns the returned collection is empty.
        /// 
        /// NOTE: This is an equivalent of BCCampaignConditionGroup.php->getScales, which returns the condition scales and getScaleCampaignGroup. The 
        /// latter is actually separated into GetScaleCampaignGroup.
        /// </summary>
        public async Task<CollectionPresenter<CampaignConditionGroupScale>> GetScalesAsync()
        {
            // Cached after the first call, so later calls never reload. Multiplicated campaigns
            // keep the empty collection.
            if (_scales == null)
            {
                _scales = new CollectionPresenter<CampaignConditionGroupScale>(new List<CampaignConditionGroupScale>());
                if (!this.IsMultiplicatedCampaign())
                {
                    List<CampaignConditionGroupScale> scales = new List<CampaignConditionGroupScale>();

                    await CustomTaskScheduler.Schedule(() =>
                    {
                        Ixritec.BusinessLayer.Campaigns.CampaignGroupScaleCollection campaignGroupScaleCollection = _blCampaignConditionGroup.ScaleCampaignGroup.Scales;
                        Ixritec.BusinessLayer.Campaigns.CampaignConditionGroupScaleCollection campaignConditionGroupScaleCollection = this.BlCampaignConditionGroup.Scales;
                        
                        campaignGroupScaleCollection.LoadItems();
                        campaignConditionGroupScaleCollection.LoadItems();

                        int i = 0;
                        // Condition scales are paired with group scales by position, so both
                        // collections must load in the same order.
                        foreach (Ixritec.BusinessLayer.Campaigns.CampaignConditionGroupScale blCampaignConditionGroupScale in campaignConditionGroupScaleCollection)
                        {
                            scales.Add(new CampaignConditionGroupScale(blCampaignConditionGroupScale, campaignGroupScaleCollection.GetCampaignGroupScaleAtIndex(i)));
                            i++;
                        }
                    });

                    _scales = new CollectionPresenter<CampaignConditionGroupScale>(scales);
                }
            }

            return _scales;
        }

        /// <summary>
        /// The getScaleCampaignGroup is only returned by this method, for single campaigns, associated with the condition group scales.
        /// </summary>
        public async Task<CampaignProductGroup> GetScaleCampaignGroupAsync()
        {
            CampaignProductGroup result = null;

            if (!this.IsMultiplicatedCampaign())
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    Ixritec.BusinessLayer.Campaigns.CampaignProductGroup blGetScaleCampaignGroup = _blCampaignConditionGroup.ScaleCampaignGroup;
                    result = CampaignProductGroup.Create(_campaign, _editableOrderDraft, blGetScaleCampaignGroup);
                });
            }

            return result;
        }

        internal void SetFiltersAndSortings(Ixritec.BusinessLayer.Campaigns.CampaignConditionProductCollectionFilterBuilder filterBuilder, CampaignProductSortingBuilder sortingBuilder, bool withChangedEvents)
        {
            // Only the reference is stored, so later changes to the shared builders also affect
            // this group.
            FilterBuilder = filterBuilder;
            SortingBuilder = sortingBuilder;

            // Pass false during initial creation so no change event fires before anyone holds the
            // group.
            if (withChangedEvents)
            {
                RaiseProductsChangedEvents();
            }
        }

        /// <summary>
        /// The base method for creating
        /// </summary>
        [SchedulerInvocationRequired]
        internal static CampaignConditionGroup Create(Ixritec.BusinessLayer.Campaigns.Campaign campaign, EditableOrderDraft editableOrderDraft, Ixritec.BusinessLayer.Campaigns.CampaignConditionGroup campaignConditionGroup)
        {
            return new CampaignConditionGroup(campaign, editableOrderDraft, campaignConditionGroup);
        }

        /// <summary>
        /// It could be the case when the products need to be reloaded, by raising this event, the concrete subscribers of this event could take care of this needed changes.
        /// </summary>
        protected void RaiseProductsChangedEvents()
        {
            EventHandler campaignProductsChanged = GroupProductsChanged;

            if (campaignProductsChanged != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => campaignProductsChanged(this, EventArgs.Empty));
            }
        }

        protected bool IsMultiplicatedCampaign()
        {
            return IsMultiplicatedCampaign(_campaign);
        }

        private static bool IsMultiplicatedCampaign(Ixritec.BusinessLayer.Campaigns.Campaign campaign)
        {
            return campaign.Type == Ixritec.BusinessLayer.Campaigns.CampaignType.Multiplicated;
        }

        private static string GetScaleUnitName(Ixritec.BusinessLayer.Campaigns.CampaignConditionGroup campaignConditionGroup)
        {
            // Returns null when the group has no scales.
            Ixritec.BusinessLayer.Campaigns.CampaignConditionGroupScaleCollection conditionGroupScales = campaignConditionGroup.Scales;
            conditionGroupScales.LoadItems();
            return conditionGroupScales.FirstOrDefault()?.UnitName;
        }
    }
}
