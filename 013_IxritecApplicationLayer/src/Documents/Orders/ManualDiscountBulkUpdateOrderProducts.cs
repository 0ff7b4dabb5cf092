/*
 * Finds the manual discounts that a bulk update can apply to every given order product, grouped by
 * order-row type. The first product seeds the list from its standard rows that offer discounts.
 * Each later product removes row types it does not have, and narrows each remaining type's
 * discounts to those the product also offers. Types whose discounts all drop out are removed. Only
 * aggregated products contribute rows, so any other product type empties the result.
 * ApplyManualDiscountAsync passes the chosen type on to apply its valued discounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using blApplicableManualDiscount = Ixritec.BusinessLayer.Documents.Orders.ApplicableManualDiscount;
using blApplicableManualPercentageDiscount = Ixritec.BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscount;
using blApplicableManualPercentageDiscountWithRestrictedValue = Ixritec.BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscountWithRestrictedValue;
using blApplicableManualSpecialPrice = Ixritec.BusinessLayer.Documents.Orders.ApplicableManualSpecialPrice;
using blApplicableManualSpecialPriceWithRestrictedValue = Ixritec.BusinessLayer.Documents.Orders.ApplicableManualSpecialPriceWithRestrictedValue;
using blApplicableManualValueDiscount = Ixritec.BusinessLayer.Documents.Orders.ApplicableManualValueDiscount;
using blApplicableManualValueDiscountWithRestrictedValue = Ixritec.BusinessLayer.Documents.Orders.ApplicableManualValueDiscountWithRestrictedValue;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Represents object which contains final order products presented with <see cref="OrderProduct"/>.
    /// Alows to bulk update these product rows with manual discounts.
    /// </summary>
    public class ManualDiscountBulkUpdateOrderProducts
    {
        private readonly IEnumerable<OrderProduct> _orderProducts;
        internal ManualDiscountBulkUpdateOrderProducts(IEnumerable<OrderProduct> orderProducts)
        {
            _orderProducts = orderProducts;
        }

        /// <summary>
        /// Returns an awaitable task which when awaited returns availabel row types with it's discoutns <see cref="ManualDiscountBulkUpdateOrderItemType"/>.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<ManualDiscountBulkUpdateOrderItemType>> GetAvailableOrderItemTypesAsync()
        {
            // Null marks that no product has been seen yet. With no order products, it stays null
            // and is passed to the presenter as null.
            List<ManualDiscountBulkUpdateOrderItemType> types = null;
            foreach (OrderProduct orderProduct in _orderProducts)
            {
                if (types == null)
                    types = await InitAvailableItemRowTypesWithDiscountsAsync(orderProduct);
                else
                {
                    // Getting the indexes also intersects the discounts of each kept type, so the
                    // types are changed in place before any removal.
                    List<int> removeIndexes = await GetRemoveIndexesNotIntersectWithOrderProductItemTypes(orderProduct, types);
                    // Removing from the highest index down keeps the lower collected indexes
                    // pointing at the right types.
                    removeIndexes.Reverse();
                    foreach (int removeIndex in removeIndexes)
                    {
                        types.RemoveAt(removeIndex);
                    }
                }
            }

            return new CollectionPresenter<ManualDiscountBulkUpdateOrderItemType>(types);
        }

        /// <summary>
        /// Apply manual discount to specified row type. 
        /// </summary>
        /// <param name="orderItemType">Row type. <see cref="ManualDiscountBulkUpdateOrderItemType"/>. </param>
        /// <returns></returns>
        public async Task ApplyManualDiscountAsync(ManualDiscountBulkUpdateOrderItemType orderItemType)
        {
            await orderItemType.ApplyManualDiscountAsync();
        }

        /// <summary>
        /// Returns the positions in types, in ascending order, of the types to remove. A type is
        /// removed when this product has no standard row of that type id, or when intersecting its
        /// discounts leaves none.
        /// </summary>
        private static async Task<List<int>> GetRemoveIndexesNotIntersectWithOrderProductItemTypes(OrderProduct orderProduct, List<ManualDiscountBulkUpdateOrderItemType> types)
        {
            Dictionary<int, Dictionary<int, ApplicableManualDiscount>> orderProductTypeItemTypesWithDiscounts = await GetOrderProductTypeIdsWithDiscounts(orderProduct);
            List<int> removeIndexes = new List<int>();
            int i = 0;
            foreach (ManualDiscountBulkUpdateOrderItemType type in types)
            {
                if (orderProductTypeItemTypesWithDiscounts.ContainsKey(type.Type.CodelistItemInternalId))
                {
                    type.IntersectAplicableManualDiscounts(orderProductTypeItemTypesWithDiscounts[type.Type.CodelistItemInternalId]);
                    // Checked after the intersection, because the intersection can empty a type
                    // that the product does have.
                    if (type.AplicableManualDiscounts.Count <= 0)
                        removeIndexes.Add(i);
                }
                else
                    removeIndexes.Add(i);

                i++;
            }

            return removeIndexes;
        }

        /// <summary>
        /// Builds a map from row-type id to that row's applicable discounts, keyed by discount id.
        /// Rows that offer no discounts add no entry, and a product that is not aggregated returns
        /// an empty map.
        /// </summary>
        private static async Task<Dictionary<int, Dictionary<int, ApplicableManualDiscount>>> GetOrderProductTypeIdsWithDiscounts(OrderProduct orderProduct)
        {
            Dictionary<int, Dictionary<int, ApplicableManualDiscount>> orderProductTypeIdsWithDiscountIds = new Dictionary<int, Dictionary<int, ApplicableManualDiscount>>();
            if (orderProduct.Type == OrderProductType.AggregatedProduct)
            {
                OrderProductAggregated orderProductAggregated = (OrderProductAggregated) orderProduct;
                // Reuses the item presenter and the items already loaded on the product, and
                // creates or fetches them only when they are missing.
                EditableOrderItemListPresenter itemsPresenter = orderProductAggregated.EditableOrderItems ?? orderProductAggregated.GetEditableOrderItemListPresenter();
                CollectionPresenter<EditableOrderItem> editableItems = itemsPresenter.EditableOrderItems ?? await itemsPresenter.GetEditableOrderItemsAsync();
                // Only standard rows are considered, and each of them is cast to
                // EditableStandardOrderItem.
                foreach (EditableStandardOrderItem standardOrderItem in editableItems.Where(x=> x.ItemType.Type.Equals(OrderItemType.Standard)).Select(x=> (EditableStandardOrderItem) x))
                {
                    CodelistItem orderItemType = standardOrderItem.Type;
                    CollectionPresenter<ApplicableManualDiscount> availableDiscounts = await standardOrderItem.GetApplicableManualDiscountsAsync();
                    // If two standard rows share a type id, the later row's discounts are kept.
                    if(availableDiscounts.Count > 0)
                        orderProductTypeIdsWithDiscountIds[orderItemType.CodelistItemInternalId] = availableDiscounts.ToDictionary(x=> x.ManualDiscountInternalId);
                }
            }

            return orderProductTypeIdsWithDiscountIds;
        }

        /// <summary>
        /// Seeds the list from the first product. Each standard row that offers discounts becomes
        /// one type entry, so two rows of the same type give two entries here.
        /// </summary>
        private async Task<List<ManualDiscountBulkUpdateOrderItemType>> InitAvailableItemRowTypesWithDiscountsAsync(OrderProduct orderProduct)
        {
            List<ManualDiscountBulkUpdateOrderItemType> result = new List<ManualDiscountBulkUpdateOrderItemType>();
            if (orderProduct.Type == OrderProductType.AggregatedProduct)
            {
                OrderProductAggregated orderProductAggregated = (OrderProductAggregated)orderProduct;
                EditableOrderItemListPresenter itemsPresenter = orderProductAggregated.EditableOrderItems ?? orderProductAggregated.GetEditableOrderItemListPresenter();
                CollectionPresenter<EditableOrderItem> editableItems = itemsPresenter.EditableOrderItems ?? await itemsPresenter.GetEditableOrderItemsAsync();
                foreach (EditableStandardOrderItem editableOrderItem in editableItems.Where(x => x.ItemType.Type.Equals(OrderItemType.Standard)).Select(x => (EditableStandardOrderItem)x))
                {
                    CollectionPresenter<ApplicableManualDiscount> availableDiscounts = await editableOrderItem.GetApplicableManualDiscountsAsync();
                    // A row with no applicable discounts adds no type, so that type cannot be
                    // chosen for bulk update.
                    if (availableDiscounts.Count > 0)
                    {
                        CodelistItem type = editableOrderItem.Type;
                        result.Add(new ManualDiscountBulkUpdateOrderItemType(type, ToBulkUpdateDiscounts(availableDiscounts)));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Converts each discount in its original order, one result per input.
        /// </summary>
        private List<BulkUpdateApplicableManualDiscount> ToBulkUpdateDiscounts(CollectionPresenter<ApplicableManualDiscount> discounts)
        {
            List<BulkUpdateApplicableManualDiscount> result = new List<BulkUpdateApplicableManualDiscount>();
            foreach (ApplicableManualDiscount discount in discounts)
            {
                result.Add(ToBulkUpdateDiscount(discount));
            }

            return result;
        }

        /// <summary>
        /// Picks the bulk-update wrapper from two traits: whether the discount has a set of allowed
        /// values, and which of the three DiscountType values it has. The business-layer discount
        /// is cast to the matching class. A Type outside these cases leaves the result null.
        /// </summary>
        internal static BulkUpdateApplicableManualDiscount ToBulkUpdateDiscount(ApplicableManualDiscount discount)
        {
            BulkUpdateApplicableManualDiscount result = null;
            // Discounts limited to a set of allowed values get the RestrictedValue wrappers.
            if (discount.HasSetOfAllowedValues)
            {
                switch (discount.Type)
                {
                    case DiscountType.PercentageDiscount:
                        result = new BulkUpdateApplicableManualPercentageDiscountWithRestrictedValue((blApplicableManualPercentageDiscountWithRestrictedValue)discount.BlApplicableManualDiscountBl);
                        break;
                    case DiscountType.SpecialPrice:
                        result = new BulkUpdateApplicableManualSpecialPriceWithRestrictedValue((blApplicableManualSpecialPriceWithRestrictedValue)discount.BlApplicableManualDiscountBl);
                        break;
                    case DiscountType.ValueDiscount:
                        result = new BulkUpdateApplicableManualValueDiscountWithRestrictedValue((blApplicableManualValueDiscountWithRestrictedValue)discount.BlApplicableManualDiscountBl);
                        break;
                }
            }
            else
            {
                // Discounts without a set of allowed values get the plain wrappers.
                switch (discount.Type)
                {
                    case DiscountType.PercentageDiscount:
                        result = new BulkUpdateApplicableManualPercentageDiscount((blApplicableManualPercentageDiscount)discount.BlApplicableManualDiscountBl);
                        break;
                    case DiscountType.SpecialPrice:
                        result = new BulkUpdateApplicableManualSpecialPrice((blApplicableManualSpecialPrice)discount.BlApplicableManualDiscountBl);
                        break;
                    case DiscountType.ValueDiscount:
                        result = new BulkUpdateApplicableManualValueDiscount((blApplicableManualValueDiscount)discount.BlApplicableManualDiscountBl);
                        break;
                }
            }
                
            return result;
        }
    }
}
