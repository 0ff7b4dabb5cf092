/*
 * Wraps a business-layer order product inside an editable order draft and manages that product's
 * order items as one list presenter. GetEditableOrderItemListPresenter builds that presenter and
 * subscribes to its change events. The handlers pass those changes to the base class's quantity,
 * ordered-state and product-info handling, and raise OrderedQuantityUpdated on the UI context.
 * GetOrderProductCampaignPresentersAsync uses the same presenter, creating it first if none
 * exists, to build one presenter for each campaign with a condition group tied to the product. The
 * draft and the current list presenter are shared state for every method here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.ColorPalettes;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderProductAggregated : OrderProduct
    {
        /// <summary>
        /// The current item list presenter. It stays null until GetEditableOrderItemListPresenter
        /// runs, and each later call replaces it after the previous one is unhooked and disposed.
        /// </summary>
        private EditableOrderItemListPresenter _editableOrderItems;

        #region Static methods

        /// <summary>
        /// Reads the campaign from the item's business-layer type. Only CampaignConditionProduct
        /// and CampaignDiscount items carry one, and any other type yields null. The casts assume
        /// the type enum matches the concrete type class.
        /// </summary>
        private static BusinessLayer.Campaigns.Campaign GetCampaign(EditableCampaignOrderItem editableCampaignOrderItem)
        {
            BusinessLayer.Campaigns.Campaign result = null;
            if (editableCampaignOrderItem.BlEditableOrderItem.Type.Type ==
                BusinessLayer.Documents.Orders.OrderItemTypeType.CampaignConditionProduct)
            {
                result =
                    ((BusinessLayer.Documents.Orders.OrderCampaignConditionItemType)editableCampaignOrderItem
                        .BlEditableOrderItem.Type).Campaign;
            }
            else
            {
                if (editableCampaignOrderItem.BlEditableOrderItem.Type.Type ==
                    BusinessLayer.Documents.Orders.OrderItemTypeType.CampaignDiscount)
                {
                    result =
                        ((BusinessLayer.Documents.Orders.OrderCampaignItemType)editableCampaignOrderItem.BlEditableOrderItem
                            .Type).Campaign;
                }
            }

            return result;
        }

        #endregion

        #region Constructors

        internal OrderProductAggregated(BusinessLayer.Documents.Orders.OrderProduct product, EditableOrderDraft editableOrderDraft)
            : base(product, editableOrderDraft)
        {
        }

        #endregion

        #region Events

        public event EventHandler OrderedQuantityUpdated;

        #endregion

        #region Public methods

        /// <summary>
        /// Uses the product's internal id as text, or an empty string when no business-layer
        /// product is attached.
        /// </summary>
        public override string UniqueIdentifier => ((BlProduct == null) ? string.Empty : BlProduct.ProductInternalId.ToString());

        public override OrderProductType Type => OrderProductType.AggregatedProduct;
        internal EditableOrderItemListPresenter EditableOrderItems => _editableOrderItems;

        /// <summary>
        /// Returns null when there is no draft. With no item type given, it returns the full
        /// history of previously ordered quantities from the draft configuration. Otherwise the
        /// base class filters that history down to the given item type.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalProductOrderData>> GetHistoricalOrderDataAsync(CodelistItem orderItemType = null)
        {
            CollectionPresenter<HistoricalProductOrderData> result = null;
            if (_editableOrderDraft == null)
            {
                return result;
            }
            CollectionPresenter<HistoricalProductOrderData> customerHistoricalProductOrders = await _editableOrderDraft.Configuration.GetPreviousOrderedQuantitiesAsync(this);
            if (orderItemType == null)
            {
                result = customerHistoricalProductOrders;
            }
            else
            {
                result = await base.GetHistoricalOrderDataFilteredByOrderItemType(orderItemType, customerHistoricalProductOrders);
            }

            return result;
        }

        /// <summary>
        /// Builds a new presenter on every call. UnhookEvents runs first so the previous
        /// presenter's handlers stop firing and that presenter is disposed before it is replaced.
        /// When the product is disposing, the new presenter is returned with no handlers attached.
        /// Unit changes and editable-field changes both route to HandleOrderItemChanged.
        /// </summary>
        public EditableOrderItemListPresenter GetEditableOrderItemListPresenter()
        {
            this.UnhookEvents();
            this._editableOrderItems = new EditableOrderItemListPresenter(this._editableOrderDraft, this.BlProduct, this._isDispose);
            if (!this._isDispose)
            {
                this._editableOrderItems.OrderedQuantityChanged += HandleEditableOrderItemsOnOrderedQuantityChanged;
                this._editableOrderItems.OrderedQuantityUpdated += HandleEditableOrderItemsOnOrderedQuantityUpdated;
                this._editableOrderItems.CollectionItemRemoved += HandleEditableOrderItemsOnCollectionItemRemoved;
                this._editableOrderItems.EditableOrderItemUnitChanged += this.HandleOrderItemChanged;
                this._editableOrderItems.EditableOrderItemEditableFieldsChanged += this.HandleOrderItemChanged;
            }
            return this._editableOrderItems;
        }

        /// <summary>
        /// Throws InvalidOperationException when the current user may not view campaigns.
        /// </summary>
        public async Task<CollectionPresenter<OrderProductCampaignPresenter>> GetOrderProductCampaignPresentersAsync()
        {
            if (!
                await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewCampaignsAsync())
            {
                throw new InvalidOperationException();
            }
            List<OrderProductCampaignPresenter> orderProductCampaignPresenters = new List<OrderProductCampaignPresenter>();
            // Reuses the existing list presenter, or creates one, which also stores it in
            // _editableOrderItems for the presenters built below. Its items are loaded only if
            // they are not loaded yet.
            EditableOrderItemListPresenter editableOrderItemListPresenter = this._editableOrderItems ??
                                                                            this.GetEditableOrderItemListPresenter();
            CollectionPresenter<EditableOrderItem> orderItems =
                editableOrderItemListPresenter.EditableOrderItems ??
                await editableOrderItemListPresenter.GetEditableOrderItemsAsync();
            // The business-layer campaign loading runs through CustomTaskScheduler, and the
            // presenter list filled inside it is read only after the await completes.
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Campaigns.CampaignCollectionFilterBuilder campaignCollectionFilterBuilder = new BusinessLayer.Campaigns.CampaignCollectionFilterBuilder();
                // Narrows the draft's campaigns to those whose condition groups contain this
                // product, applying the wizard filter as well, before loading them.
                campaignCollectionFilterBuilder.FilterCampaignsWhereConditionGroupContainsProduct(this.BlProduct);
                campaignCollectionFilterBuilder.FilterCampaignsWhereCampaignWizardIsAllowed();
                BusinessLayer.Campaigns.CampaignCollection blCampaigns = this._editableOrderDraft.BlOrderDraft.Campaigns;
                blCampaigns.LoadItems(campaignCollectionFilterBuilder);
                using (IEnumerator<BusinessLayer.Campaigns.Campaign> blCampaignsEnumerator = blCampaigns.GetEnumerator())
                {
                    while (blCampaignsEnumerator.MoveNext())
                    {
                        BusinessLayer.Campaigns.Campaign blCampaign = blCampaignsEnumerator.Current;
                        List<CampaignConditionGroup> campaignConditionGroups = new List<CampaignConditionGroup>();
                        List<CampaignProductGroup> campaignProductGroups = new List<CampaignProductGroup>();
                        // A wizard campaign gets only the first of its condition groups that
                        // contains the product, with that group's scale group as its single
                        // product group. Every other campaign type gets all of its condition
                        // groups and all of its product groups.
                        if (blCampaign.Type == BusinessLayer.Campaigns.CampaignType.WizardCampaign)
                        {
                            BusinessLayer.Campaigns.CampaignConditionGroupCollection campaignConditionGroupCollection = blCampaign.CampaignConditionGroups;
                            BusinessLayer.Campaigns.CampaignConditionGroupCollectionFilterBuilder campaignConditionGroupCollectionFilterBuilder = new BusinessLayer.Campaigns.CampaignConditionGroupCollectionFilterBuilder();
                            campaignConditionGroupCollectionFilterBuilder.FilterGroupsWhereGroupContainsProduct(this.BlProduct);
                            campaignConditionGroupCollection.LoadItems(campaignConditionGroupCollectionFilterBuilder);
                            BusinessLayer.Campaigns.CampaignConditionGroup blCampaignConditionGroup = campaignConditionGroupCollection.FirstOrDefault();
                            if (blCampaignConditionGroup != null)
                            {
                                campaignConditionGroups.Add(CampaignConditionGroup.Create(blCampaign, this._editableOrderDraft, blCampaignConditionGroup));
                                BusinessLayer.Campaigns.CampaignProductGroup blCampaignProductGroup = blCampaignConditionGroup.ScaleCampaignGroup;
                                campaignProductGroups.Add(CampaignProductGroup.Create(blCampaign, this._editableOrderDraft, blCampaignProductGroup));
                            }
                        }
                        else
                        {
                            BusinessLayer.Campaigns.CampaignConditionGroupCollection campaignConditionGroupCollection = blCampaign.CampaignConditionGroups;
                            campaignConditionGroupCollection.LoadItems();
                            campaignConditionGroups.AddRange(campaignConditionGroupCollection.Select(x => CampaignConditionGroup.Create(blCampaign, this._editableOrderDraft, x)));
                            BusinessLayer.Campaigns.CampaignProductGroupCollection campaignProductGroupCollection = blCampaign.CampaignProductGroups;
                            campaignProductGroupCollection.LoadItems();
                            campaignProductGroups.AddRange(campaignProductGroupCollection.Select(x => CampaignProductGroup.Create(blCampaign, this._editableOrderDraft, x)));
                        }
                        // A campaign with no condition group gets no presenter. For example, a
                        // wizard campaign where no group holds the product is skipped.
                        if (campaignConditionGroups.Any())
                        {
                            List<EditableCampaignOrderItem> editableCampaignOrderItems = new List<EditableCampaignOrderItem>();
                            // Compares the exact runtime type, so subclasses of
                            // EditableCampaignOrderItem are not included. An item is kept when its
                            // campaign has the same internal id as the campaign being processed.
                            foreach (EditableCampaignOrderItem editableCampaignOrderItem in orderItems.Where(x => x.GetType() == typeof(EditableCampaignOrderItem)).Cast<EditableCampaignOrderItem>())
                            {
                                BusinessLayer.Campaigns.Campaign itemCampaign = GetCampaign(editableCampaignOrderItem);
                                if (itemCampaign != null && blCampaign.CampaignInternalId == itemCampaign.CampaignInternalId)
                                {
                                    editableCampaignOrderItems.Add(editableCampaignOrderItem);
                                }
                            }
                            Campaign campaign = new Campaign(blCampaign, this._editableOrderDraft, this._editableOrderDraft.GetCustomer());
                            // The color type comes from the shared color manager, so it is set
                            // before the presenter is built around the campaign.
                            campaign.ColorType = CampaignColorManager.Instance.GetCampaignColorType(campaign);
                            orderProductCampaignPresenters.Add(new OrderProductCampaignPresenter(this, this._editableOrderDraft, this._editableOrderItems, campaign, campaignConditionGroups, campaignProductGroups, editableCampaignOrderItems));
                        }
                    }
                    return;
                }
            });
            return new CollectionPresenter<OrderProductCampaignPresenter>(orderProductCampaignPresenters);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returnable items are added only once a list presenter exists. Before
        /// GetEditableOrderItemListPresenter has been called they are not added.
        /// </summary>
        protected override void AddReturnableOrderItem(EditableOrderItem editableOrderItem)
        {
            if (this._editableOrderItems != null)
            {
                _editableOrderItems.Add(editableOrderItem);
            }
        }

        /// <summary>
        /// Reports true as soon as any actual order item for the product has a positive quantity,
        /// and stops scanning there. It reports false when there is no draft or no such item.
        /// </summary>
        protected override async Task<bool> IsOrderedAsync()
        {
            bool result = false;
            if (this._editableOrderDraft != null)
            {
                foreach (EditableOrderItem editableOrderItem in await this._editableOrderDraft.GetActualOrderItemsForProductAsync(this.BlProduct))
                {
                    if (editableOrderItem.Quantity > 0)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the base unhooking first, then detaches the same five handlers that
        /// GetEditableOrderItemListPresenter attached and disposes the list presenter.
        /// </summary>
        protected override void UnhookEvents()
        {
            base.UnhookEvents();
            if (this._editableOrderItems != null)
            {
                this._editableOrderItems.OrderedQuantityChanged -= HandleEditableOrderItemsOnOrderedQuantityChanged;
                this._editableOrderItems.OrderedQuantityUpdated -= HandleEditableOrderItemsOnOrderedQuantityUpdated;
                this._editableOrderItems.CollectionItemRemoved -= HandleEditableOrderItemsOnCollectionItemRemoved;
                this._editableOrderItems.EditableOrderItemUnitChanged -= this.HandleOrderItemChanged;
                this._editableOrderItems.EditableOrderItemEditableFieldsChanged -= this.HandleOrderItemChanged;
                this._editableOrderItems.Dispose();
            }
        }

        /// <summary>
        /// Notifies the base class first, then recomputes the ordered state, then refreshes the
        /// additional product info, each awaited in turn.
        /// </summary>
        private async void HandleEditableOrderItemsOnOrderedQuantityChanged(object sender, EventArgs eventArgs)
        {
            this.OnQuantityOrUnitWasChanged();
            await this.HandleIsOrderedChanged();
            await this.UpdateAdditionalProductInfo();
        }

        /// <summary>
        /// Removing an item can clear the ordered state, so only that state is recomputed here.
        /// </summary>
        private async void HandleEditableOrderItemsOnCollectionItemRemoved(object sender, CollectionItemRemoveEventArgs<EditableOrderItem> collectionItemRemoveEventArgs)
        {
            await this.HandleIsOrderedChanged();
        }

        /// <summary>
        /// A unit or editable-field change notifies the base class and refreshes the product info
        /// without rechecking the ordered state.
        /// </summary>
        private async void HandleOrderItemChanged(object sender, EditableOrderItem changedCEditableOrderItem)
        {
            this.OnQuantityOrUnitWasChanged();
            await this.UpdateAdditionalProductInfo();
        }

        private async void HandleEditableOrderItemsOnOrderedQuantityUpdated(object sender, EventArgs eventArgs)
        {
            this.OnQuantityOrUnitWasChanged();
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave a null handler. The event is then raised on the UI context through
            // PostInUiContext rather than on the current thread.
            var hasListenersOnOrderedQuantityUpdated = OrderedQuantityUpdated;
            if (hasListenersOnOrderedQuantityUpdated != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => hasListenersOnOrderedQuantityUpdated(this, EventArgs.Empty));
            }
        }

        #endregion
    }
}
