/*
 * Presents one campaign for a single ordered product and lets the caller add it to, or remove it
 * from, the editable order draft. CanAddToOrderAsync runs a short-circuiting chain of checks and
 * caches the answer. AddToOrderAsync validates first, opens an editable campaign order, fills
 * condition groups and then product groups through the private helpers, and collects the product
 * ids they changed. It notifies the draft once per distinct id, disposes the editable order, and
 * raises the draft's change events last. RemoveFromOrderAsync follows the same pattern against the
 * ordered campaign. The helpers update the shared list of campaign order items in place.
 */
namespace Ixritec.ApplicationLayer.Campaigns {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Core.Presenters;
    using Ixritec.ApplicationLayer.Discounts;
    using Ixritec.ApplicationLayer.Documents.Orders;
    using Ixritec.ApplicationLayer.Infrastructure;
    using Ixritec.ApplicationLayer.Products;
    using Ixritec.BusinessLayer.Campaigns;


    /// <summary>
    /// Works only on the condition and product groups passed in. Groups of the same campaign order
    /// whose ids are not in these lists are skipped by the add and remove helpers.
    /// </summary>
    public class OrderProductCampaignPresenter {

        /// <summary>
        /// The product this presenter belongs to. The add helpers compare its ProductInternalId to
        /// decide whether a changed item goes into _editableCampaignOrderItems or is only refreshed
        /// in the draft.
        /// </summary>
        private readonly OrderProduct _orderProduct;
        private readonly EditableOrderDraft _editableOrderDraft;
        private readonly EditableOrderItemListPresenter _editableOrderItemListPresenter;
        private readonly Campaign _campaign;
        private readonly List<CampaignConditionGroup> _conditionGroups;
        private readonly List<CampaignProductGroup> _productGroups;
        /// <summary>
        /// The caller's list instance is stored, not copied. The add and remove helpers add, update
        /// and remove entries here, so the caller sees those changes.
        /// </summary>
        private readonly List<EditableCampaignOrderItem> _editableCampaignOrderItems;
        /// <summary>
        /// Null until CanAddToOrderAsync first runs. After that the cached answer is returned and
        /// nothing in this class resets it.
        /// </summary>
        private bool? _canAddToOrder;
        /// <summary>
        /// Null until GetDiscountDefinitionsAsync first builds it. After that it is returned as is.
        /// </summary>
        private List<DiscountDefinition> _discounts;

        /// <summary>
        /// Stores the references only. The three lists are shared with the caller.
        /// </summary>
        internal OrderProductCampaignPresenter(OrderProduct orderProduct,
                                               EditableOrderDraft editableOrderDraft,
                                               EditableOrderItemListPresenter editableOrderItemListPresenter,
                                               Campaign campaign,
                                               List<CampaignConditionGroup> conditionGroups,
                                               List<CampaignProductGroup> productGroups,
                                               List<EditableCampaignOrderItem> editableCampaignOrderItems) {
            this._orderProduct = orderProduct;
            this._editableOrderDraft = editableOrderDraft;
            this._editableOrderItemListPresenter = editableOrderItemListPresenter;
            this._campaign = campaign;
            this._conditionGroups = conditionGroups;
            this._productGroups = productGroups;
            this._editableCampaignOrderItems = editableCampaignOrderItems;
        }

        /// <summary>
        /// Has a value only for campaigns that are not multiplicated. It is taken from the first
        /// product group and is null when there are no product groups.
        /// </summary>
        public string UnitName {
            get {
                string result = null;

                if (!this._campaign.IsMultiplicatedCampaign()) {
                    result = this._productGroups.FirstOrDefault()?.UnitName;
                }

                return result;
            }
        }

        public Campaign Campaign {
            get { return _campaign; }
        }

        /// <summary>
        /// Builds a new wrapper on each get, over the same underlying list.
        /// </summary>
        public CollectionPresenter<CampaignConditionGroup> ConditionGroups {
            get { return new CollectionPresenter<CampaignConditionGroup>(this._conditionGroups); }
        }

        public CollectionPresenter<CampaignProductGroup> ProductGroups {
            get { return new CollectionPresenter<CampaignProductGroup>(this._productGroups); }
        }

        /// <summary>
        /// Reads the scale quantity of the first product group from the business-layer order draft,
        /// inside CustomTaskScheduler.Schedule. The lambda writes to the captured result, and
        /// awaiting the scheduled task makes sure the value is set before it is returned. Returns
        /// null for multiplicated campaigns or when there is no product group.
        /// </summary>
        public async Task<decimal?> GetQuantityAsync() {
            decimal? result = null;

            if (!this._campaign.IsMultiplicatedCampaign()) {
                var productGroup = this._productGroups.FirstOrDefault();

                if (productGroup != null) {
                    await CustomTaskScheduler.Schedule(() => {
                                                          result = this._editableOrderDraft.BlOrderDraft.GetScaleProductGroupQuantity(this._campaign.BlCampaign, productGroup.BlCampaignProductGroup);
                                                      });
                }
            }

            return result;
        }

        /// <summary>
        /// Reports the campaign's number of uses for multiplicated campaigns and null for all
        /// others. CanRemoveFromOrderAsync relies on that null.
        /// </summary>
        public async Task<int?> GetMultiplicationAsync() {
            int? result = null;

            if (this._campaign.IsMultiplicatedCampaign()) {
                var campaignMaxCampaignProducts = await this._campaign.GetNumberOfUsesPerCampaignAsync();
                result = campaignMaxCampaignProducts;
            }

            return result;
        }

        /// <summary>
        /// Compares the current quantity with the Quantity of the last scale returned by
        /// GetScalesAsync. With a last scale of 10, a quantity of 12 or 10 gives true and 8 gives
        /// false. Returns false for multiplicated campaigns, when there is no product group, when
        /// there are no scales, or when the quantity is null.
        /// </summary>
        public async Task<bool> GetIsMaxScaleReachedAsync() {
            bool result = false;
            if (!this._campaign.IsMultiplicatedCampaign()) {
                var productGroup = this._productGroups.FirstOrDefault();

                if (productGroup != null) {
                    var scales = await productGroup.GetScalesAsync();
                    CampaignGroupScale lastScale = scales.LastOrDefault();
                    var qty = await this.GetQuantityAsync();
                    if (qty.HasValue && lastScale != null) {
                        result = qty.Value >= lastScale.Quantity;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: no failed pre-edit validations, then
        /// the campaign shape, then every condition group, then every product group. The result is
        /// computed once per presenter, so later changes to the order do not change it.
        /// </summary>
        public async Task<bool> CanAddToOrderAsync() {
            if (!this._canAddToOrder.HasValue) {
                bool canAdd = !(await this._campaign.GetFailedValidationsBeforeEditAsync()).Any();
                if (canAdd) {
                    canAdd = CanAddCampaignToOrder();
                }
                if (canAdd) {
                    canAdd = await this.CanAddConditionGroupsToOrder();
                }

                if (canAdd) {
                    canAdd = await this.CanAddProductGroupsToOrder();
                }

                this._canAddToOrder = canAdd;
            }

            return this._canAddToOrder.Value;
        }

        /// <summary>
        /// The only check that adds an entry is the customer usage limit. An empty collection means
        /// AddToOrderAsync may proceed.
        /// </summary>
        public async Task<CollectionPresenter<AddToOrderValidationResult>> GetAddToOrderValidationAsync() {
            List<AddToOrderValidationResult> validations = new List<AddToOrderValidationResult>();

            if (await this._campaign.IsCustomerLimitReachedAsync()) {
                validations.Add(new AddToOrderValidationResult(ValidationResultType.Error,
                                                               AddToOrderValidationFailure.MaximalUsageHasBeenReached));
            }


            await this._campaign.GetFailedValidationsBeforeEditAsync();

            return new CollectionPresenter<AddToOrderValidationResult>(validations);
        }

        /// <summary>
        /// Throws InvalidOperationException when GetAddToOrderValidationAsync returns any entry.
        /// Nothing is changed in that case.
        /// </summary>
        public async Task AddToOrderAsync() {
            if ((await this.GetAddToOrderValidationAsync()).Any())
                throw new InvalidOperationException();

            var editableCampaignOrder = await this._campaign.PrepareForEditCampaignOrderAsync();

            var changedOrderProductIds = new List<int>();
            // Condition groups are filled before product groups. Both helpers write to the same
            // editable campaign order and the same shared item list.
            changedOrderProductIds.AddRange(await this.CampaignConditionAddToOrderAsync(editableCampaignOrder));
            changedOrderProductIds.AddRange(await this.CampaignProductAddToOrderAsync(editableCampaignOrder));

            // Distinct keeps a product that appears in both a condition group and a product group
            // from being notified twice.
            foreach (var orderProductInternalId in changedOrderProductIds.Distinct()) {
                await this._editableOrderDraft.CampaigOrderItemsChangedForProduct(orderProductInternalId);
            }

            // Disposed only after all per-product notifications have finished.
            editableCampaignOrder.Dispose();
            // Raised once, after every item change, so listeners see the complete result.
            this._editableOrderDraft.RaiseOrderedProductsChangedEvents();
        }

        /// <summary>
        /// Multiplicated campaigns can be removed when their use count is above zero, other
        /// campaigns when their scale quantity is above zero. A null value counts as 0 in both
        /// cases, so it gives false.
        /// </summary>
        public async Task<bool> CanRemoveFromOrderAsync() {
            if (this._campaign.IsMultiplicatedCampaign()) {
                return (await this.GetMultiplicationAsync() ?? 0) > 0;
            }

            return (await this.GetQuantityAsync() ?? 0) > 0;
        }

        public async Task RemoveFromOrderAsync() {
            // Removal works on the already ordered campaign, in read-only form, instead of opening
            // an editable campaign order.
            var readOnlyCampaignOrder = await this._campaign.GetOrderedCampaignAsync();

            var changedOrderProductIds = new List<int>();
            changedOrderProductIds.AddRange(await this.CampaignConditionRemoveFromOrderAsync(readOnlyCampaignOrder));
            changedOrderProductIds.AddRange(await this.CampaignProductRemoveFromOrderAsync(readOnlyCampaignOrder));

            foreach (var orderProductInternalId in changedOrderProductIds.Distinct()) {
                await this._editableOrderDraft.CampaigOrderItemsChangedForProduct(orderProductInternalId);
            }

            this._editableOrderDraft.RaiseOrderedProductsChangedEvents();
        }

        /// <summary>
        /// Collects the discounts of every product in every product group and keys them by
        /// DiscountDefinitionInternalId. When a discount appears more than once, the first one
        /// found is kept. The list is cached after the first call, so later calls return it
        /// unchanged.
        /// </summary>
        public async Task<CollectionPresenter<DiscountDefinition>> GetDiscountDefinitionsAsync() {
            if (this._discounts != null)
                return new CollectionPresenter<DiscountDefinition>(this._discounts);

            Dictionary<int, DiscountDefinition> discounts = new Dictionary<int, DiscountDefinition>();

            foreach (var productGroup in this._productGroups) {
                var products = await productGroup.GetCampaignProductsAsync();

                foreach (var product in products) {
                    var allDiscounts = await product.GetDiscountDefinitionsAsync();

                    foreach (var discount in allDiscounts) {
                        if (!discounts.ContainsKey(discount.BlDiscount.DiscountDefinitionInternalId)) {
                            discounts.Add(discount.BlDiscount.DiscountDefinitionInternalId, discount);
                        }
                    }
                }
            }

            this._discounts = discounts.Values.ToList();

            return new CollectionPresenter<DiscountDefinition>(this._discounts);
        }

        #region Private methods

        /// <summary>
        /// Multiplicated campaigns qualify only when fulfillment usage and conditions-met are both
        /// AllGroups and there is no campaign minimal quantity. Every other campaign qualifies.
        /// </summary>
        private bool CanAddCampaignToOrder() {
            if (this._campaign.IsMultiplicatedCampaign()) {
                if (this._campaign.BlCampaign.FulfillmentUsageType == CampaignFulfillmentUsageType.AllGroups
                    && this._campaign.BlCampaign.ConditionsMetByType == CampaignConditionsMetByType.AllGroups
                    && !this._campaign.BlCampaign.MinimalQuantity.HasValue) {
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// A condition group passes only when all of its products are orderable, it defines exactly
        /// one product, and that product has no minimal quantity. For a multiplicated campaign the
        /// group must also have a MinimalQuantity. Any other group, including one with no products,
        /// sets the result to false and stops the loop. With no condition groups at all the result
        /// is true.
        /// </summary>
        private async Task<bool> CanAddConditionGroupsToOrder() {
            bool result = true;
            foreach (var conditionGroup in this._conditionGroups) {
                var conditionProducts = await conditionGroup.GetCampaignConditionProductsAsync();

                if (!conditionProducts.Any(x => !x.IsOrderable)) {
                    // Žiadny produkt nie je nakúpiteľný
                    if (conditionProducts.Count == 1) {
                        // Len 1 zadefinovaný produkt

                        var hasQuantity = conditionProducts.Any(x => x.MinimalQuantity.HasValue);

                        // Only groups that have one product and no product minimal quantity get
                        // this far. A campaign that is not multiplicated passes here; a
                        // multiplicated one still needs the group minimal quantity.
                        if (!hasQuantity) {
                            if (!this._campaign.IsMultiplicatedCampaign())
                                continue;
                            if (conditionGroup.MinimalQuantity.HasValue)
                                continue;
                        }
                    }
                }

                result = false;
                break;
            }

            return result;
        }

        /// <summary>
        /// Uses the same rule as the condition check, except that a multiplicated campaign needs
        /// the product group to have a MaximalQuantity. An empty product list or an unorderable
        /// product fails the whole check.
        /// </summary>
        private async Task<bool> CanAddProductGroupsToOrder() {
            bool result = true;

            foreach (var productGroup in this._productGroups) {
                var products = await productGroup.GetCampaignProductsAsync();

                if (!products.Any(x => !x.IsOrderable)) {
                    // Žiadny produkt nie je nakúpiteľný
                    if (products.Count == 1) {
                        // Len 1 zadefinovaný produkt
                        if (!this._campaign.IsMultiplicatedCampaign())
                            continue;
                        if (productGroup.MaximalQuantity.HasValue)
                            continue;
                    }
                }

                result = false;
                break;
            }

            return result;
        }

        /// <summary>
        /// Fills each matching condition group that has a unit name. Scaled campaigns use the
        /// BuyQuantity of the next scale. Otherwise a group with a minimal quantity is filled only
        /// when its maximum campaign products do not exceed the campaign's uses. If either value is
        /// null, the lifted comparison is false and the quantity stays null.
        /// </summary>
        private async Task<List<int>> CampaignConditionAddToOrderAsync(EditableCampaignOrder editableCampaignOrder) {
            List<int> changedProductIds = new List<int>();

            foreach (var editableCampaignConditionGroup in await editableCampaignOrder.EditableCampaignConditionPresenter.GetCampaignConditionGroupsAsync()) {
                if (this._conditionGroups.Any(x => x.CampaignConditionGroupInternalId == editableCampaignConditionGroup.CampaignConditionGroupInternalId)
                    && editableCampaignConditionGroup.UnitName != null) {

                    int? qty = null;
                    if (this._campaign.Type == CampaignType.Scaled) {
                        qty = (await editableCampaignConditionGroup.GetNextScaleAsync()).BuyQuantity;
                    }
                    else if (editableCampaignConditionGroup.MinimalQuantity.HasValue) {
                        int? campaignMaxCampaignProducts = await this._campaign.GetNumberOfUsesPerCampaignAsync();
                        if (await editableCampaignConditionGroup.GetMaxCampaignProductsAsync() <= campaignMaxCampaignProducts) {
                            var maxCampaignProducts = await editableCampaignConditionGroup.GetMaxCampaignProductsAsync() ?? 0;
                            // Example: a group with maximum campaign products 2 and minimal
                            // quantity 3 gets (2 + 1) × 3 = 9. With a maximum of 0 it gets just
                            // the minimal quantity, 3.
                            qty = maxCampaignProducts != 0
                                      ? (maxCampaignProducts + 1) * editableCampaignConditionGroup.MinimalQuantity.Value
                                      : editableCampaignConditionGroup.MinimalQuantity.Value;
                        }
                    }

                    if (qty.HasValue) {
                        var conditionProducts = await editableCampaignConditionGroup.GetCampaignConditionProductsAsync();
                        // Only the first orderable product of the group receives the quantity. Its
                        // unit is the package whose Name equals the group's unit name.
                        if (conditionProducts.FirstOrDefault(x => x.IsOrderable) is EditableCampaignConditionProduct editableCampaignOrderProduct) {
                            await editableCampaignOrderProduct.SetQuantityAsync(qty.Value);
                            await editableCampaignOrderProduct.SetUnitAsync((await editableCampaignOrderProduct.GetAllPackagesAsync()).FirstOrDefault(x => x.Name == editableCampaignConditionGroup.UnitName));

                            // Only items of this presenter's own product are kept in the shared
                            // list. An entry with the same order item id gets the new
                            // business-layer item, runs its quantity-changed logic and rechecks
                            // its change status. Otherwise the refreshed draft item is added.
                            if (this._orderProduct.ProductInternalId == editableCampaignOrderProduct.ProductInternalId) {
                                EditableCampaignOrderItem existsInList =
                                    this._editableCampaignOrderItems.FirstOrDefault(x => editableCampaignOrderProduct.EditableOrderItem != null && x.OrderItemInternalId == editableCampaignOrderProduct.EditableOrderItem.OrderItemInternalId);

                                if (existsInList != null) {
                                    existsInList.BlEditableOrderItem = editableCampaignOrderProduct.EditableOrderItem;
                                    existsInList.ExecuteAfterQuantityChanged();
                                    await existsInList.CheckIfChangeStatusChangedAsync();
                                }
                                else {
                                    this._editableCampaignOrderItems.Add(await this._editableOrderDraft.ActualOrderItemRefreshAsync(editableCampaignOrderProduct.EditableOrderItem) as EditableCampaignOrderItem);
                                }
                            }
                            else {
                                // Items of other products are only refreshed in the draft and are
                                // not tracked here.
                                await this._editableOrderDraft.ActualOrderItemRefreshAsync(editableCampaignOrderProduct.EditableOrderItem);
                            }

                            // The id is collected so that AddToOrderAsync can notify the draft
                            // afterwards.
                            changedProductIds.Add(editableCampaignOrderProduct.ProductInternalId);
                        }
                    }
                }
            }

            return changedProductIds;
        }


        /// <summary>
        /// Fills each matching product group with its maximal remaining quantity. Groups where that
        /// value is null are skipped. The item handling is the same as in the condition helper.
        /// </summary>
        private async Task<List<int>> CampaignProductAddToOrderAsync(EditableCampaignOrder editableCampaignOrder) {
            List<int> changedProductIds = new List<int>();

            foreach (var editableCampaignProductGroup in await editableCampaignOrder.EditableCampaignProductListPresenter.GetCampaignProductGroupsAsync()) {
                if (this._productGroups.Any(x => x.CampaignProductGroupInternalId == editableCampaignProductGroup.CampaignProductGroupInternalId)) {
                    var qty = await editableCampaignProductGroup.GetMaximalRemainingAsync();

                    if (qty.HasValue) {
                        var campaignProducts = await editableCampaignProductGroup.GetCampaignProductsAsync();
                        if (campaignProducts.FirstOrDefault(x => x.IsOrderable) is EditableCampaignProduct editableCampaignOrderProduct) {
                            await editableCampaignOrderProduct.SetQuantityAsync(qty.Value);
                            await editableCampaignOrderProduct.SetUnitAsync((await editableCampaignOrderProduct.GetAllPackagesAsync()).FirstOrDefault(x => x.Name == editableCampaignProductGroup.UnitName));

                            if (this._orderProduct.ProductInternalId == editableCampaignOrderProduct.ProductInternalId) {
                                EditableCampaignOrderItem existsInList =
                                    this._editableCampaignOrderItems.FirstOrDefault(x => editableCampaignOrderProduct.EditableOrderItem != null && x.OrderItemInternalId == editableCampaignOrderProduct.EditableOrderItem.OrderItemInternalId);

                                if (existsInList != null) {
                                    existsInList.BlEditableOrderItem = editableCampaignOrderProduct.EditableOrderItem;
                                    existsInList.ExecuteAfterQuantityChanged();
                                    await existsInList.CheckIfChangeStatusChangedAsync();
                                }
                                else {
                                    this._editableCampaignOrderItems.Add(
                                        await this._editableOrderDraft.ActualOrderItemRefreshAsync(editableCampaignOrderProduct.EditableOrderItem) as EditableCampaignOrderItem);
                                }
                            }
                            else {
                                await this._editableOrderDraft.ActualOrderItemRefreshAsync(editableCampaignOrderProduct.EditableOrderItem);
                            }

                            changedProductIds.Add(editableCampaignOrderProduct.ProductInternalId);
                        }
                    }
                }
            }

            return changedProductIds;
        }

        /// <summary>
        /// Each product of a matching condition group is removed by the first route that fits. A
        /// tracked item goes through the list presenter and is also dropped from the shared list.
        /// An item found in the draft's ActualOrderItems goes through the draft. Otherwise the row
        /// is removed from the business-layer order items on the custom scheduler.
        /// </summary>
        private async Task<List<int>> CampaignConditionRemoveFromOrderAsync(ReadOnlyCampaignOrder readOnlyCampaignOrder) {
            List<int> changedProductIds = new List<int>();
            foreach (var onlyCampaignConditionGroup in await readOnlyCampaignOrder.GetCampaignConditionGroupsAsync()) {
                if (this._conditionGroups.Any(x => x.CampaignConditionGroupInternalId == onlyCampaignConditionGroup.CampaignConditionGroupInternalId)) {
                    foreach (var readOnlyCampaignConditionProduct in await onlyCampaignConditionGroup.GetCampaignConditionProductsAsync()) {
                        EditableCampaignOrderItem existsInList =
                            this._editableCampaignOrderItems.FirstOrDefault(x => x.OrderItemInternalId == readOnlyCampaignConditionProduct.EditableOrderItem.OrderItemInternalId);

                        if (existsInList != null) {
                            await this._editableOrderItemListPresenter.RemoveEditableOrderItemAsync(existsInList);
                            this._editableCampaignOrderItems.Remove(existsInList);
                        }
                        else if (this._editableOrderDraft.ActualOrderItems.TryGetValue(readOnlyCampaignConditionProduct.EditableOrderItem.OrderItemInternalId,
                                                                                       out EditableOrderItem editableOrderItem)) {
                            await this._editableOrderDraft.RemoveOrderItemAsync(editableOrderItem);
                        }
                        else {
                            await CustomTaskScheduler.Schedule(() => this._editableOrderDraft.BlOrderDraft.OrderItems.RemoveOrderRow(readOnlyCampaignConditionProduct.EditableOrderItem));
                        }

                        // The id is recorded whichever removal route was taken.
                        changedProductIds.Add(readOnlyCampaignConditionProduct.ProductInternalId);
                    }
                }
            }

            return changedProductIds;
        }

        /// <summary>
        /// Does the same three-way removal as the condition helper, but for the products of the
        /// matching product groups.
        /// </summary>
        private async Task<List<int>> CampaignProductRemoveFromOrderAsync(ReadOnlyCampaignOrder readOnlyCampaignOrder) {
            List<int> changedProductIds = new List<int>();
            foreach (var readOnlyCampaignProductGroup in await readOnlyCampaignOrder.GetCampaignProductGroupsAsync()) {
                if (this._productGroups.Any(x => x.CampaignProductGroupInternalId == readOnlyCampaignProductGroup.CampaignProductGroupInternalId)) {
                    foreach (var readOnlyCampaignProduct in await readOnlyCampaignProductGroup.GetCampaignProductsAsync()) {
                        EditableCampaignOrderItem existsInList =
                            this._editableCampaignOrderItems.FirstOrDefault(x => x.OrderItemInternalId == readOnlyCampaignProduct.EditableOrderItem.OrderItemInternalId);

                        if (existsInList != null) {
                            await this._editableOrderItemListPresenter.RemoveEditableOrderItemAsync(existsInList);
                            this._editableCampaignOrderItems.Remove(existsInList);
                        }
                        else if (this._editableOrderDraft.ActualOrderItems.TryGetValue(readOnlyCampaignProduct.EditableOrderItem.OrderItemInternalId, out EditableOrderItem editableOrderItem)) {
                            await this._editableOrderDraft.RemoveOrderItemAsync(editableOrderItem);
                        }
                        else {
                            await CustomTaskScheduler.Schedule(() => this._editableOrderDraft.BlOrderDraft.OrderItems.RemoveOrderRow(readOnlyCampaignProduct.EditableOrderItem));
                        }

                        changedProductIds.Add(readOnlyCampaignProduct.ProductInternalId);
                    }
                }
            }

            return changedProductIds;
        }

        #endregion
    }
}
