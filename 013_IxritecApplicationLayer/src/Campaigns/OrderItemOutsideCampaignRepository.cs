/*
 * Performs the unit conversions that compare a quantity entered in a campaign package with the
 * order item's own unit. Each method computes quantity * unit.Qty / editableOrderItem.Unit.Qty on
 * the custom task scheduler, so each needs the order item to have a unit.
 * GetQuantityMissToFullQuantityFromOutsideCampaignAsync combines the divisibility check with the
 * move quantity to report how much more is needed to reach a whole ordered unit.
 */
using System;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Campaigns
{
    internal class OrderItemOutsideCampaignRepository
    {
        internal async Task<decimal> GetMoveQuantityFromOutsideCampaignAsync(decimal? quantity, decimal quantityOutsideCampaign, bool isFractionalQuantity, ProductPackage unit, EditableOrderItem editableOrderItem)
        {
            decimal result = 0;

            if (quantity != null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Example: quantity 5, unit.Qty 4 and order unit Qty 6 give 20/6 = 3.33. That
                    // is floored to 3 for non-fractional products and then capped at
                    // quantityOutsideCampaign. A null quantity yields 0.
                    result = (quantity.Value * unit.Qty / editableOrderItem.Unit.Qty);

                    if (!isFractionalQuantity)
                        result = Math.Floor(result);

                    result = result > quantityOutsideCampaign ? quantityOutsideCampaign : result;
                });
            }

            return result;
        }

        internal async Task<decimal?> GetQuantityMissToFullQuantityFromOutsideCampaignAsync(decimal? quantity, decimal quantityOutsideCampaign, bool isFractionalQuantity, ProductPackage unit, EditableOrderItem editableOrderItem)
        {
            decimal? result = null;

            // A quantity that already converts to a whole number of ordered units needs nothing
            // more. A null quantity counts as not divisible.
            if (!await IsQuantityDivisibleWithOrderedAsync(quantity, unit, editableOrderItem))
            {
                var moveQuantityFromOutsideCampaign = await GetMoveQuantityFromOutsideCampaignAsync(quantity, quantityOutsideCampaign, isFractionalQuantity, unit, editableOrderItem);

                // When the whole outside-campaign quantity is already moved, no missing amount is
                // reported.
                if (moveQuantityFromOutsideCampaign != quantityOutsideCampaign)
                {
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        if (quantity != null)
                        {
                            var recalculatedQuantity = (quantity.Value * unit.Qty / editableOrderItem.Unit.Qty);

                            if (moveQuantityFromOutsideCampaign != recalculatedQuantity)
                            {
                                // Continuing the example with a large quantityOutsideCampaign: the
                                // move is 3, so 6/4 - (5 - 3*6/4) = 1.5 - 0.5 = 1. Adding 1 gives
                                // 6 packages, which is 24, exactly 4 ordered units.
                                result = editableOrderItem.Unit.Qty / unit.Qty - (quantity.Value - moveQuantityFromOutsideCampaign * editableOrderItem.Unit.Qty / unit.Qty);
                            }
                        }
                    });
                }
            }

            return result;
        }

        internal async Task<bool> ShowMoveQuantityInfoAsync(decimal? quantity, ProductPackage unit, EditableOrderItem editableOrderItem)
        {
            bool result = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                // True only for a set quantity, an order item with a unit, and unit names that
                // differ under ordinal comparison.
                result = quantity != null && editableOrderItem.Unit != null && !editableOrderItem.Unit.Name.Equals(unit.Name);
            });

            return result;
        }

        private async Task<bool> IsQuantityDivisibleWithOrderedAsync(decimal? quantity, ProductPackage unit, EditableOrderItem editableOrderItem)
        {
            bool result = false;

            if (quantity != null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var recalculatedQuantity = (quantity.Value * unit.Qty / editableOrderItem.Unit.Qty);

                    // A value equals its own rounding only when it is whole; for example, 3.33 is
                    // not.
                    result = recalculatedQuantity == Math.Round(recalculatedQuantity);
                });
            }

            return result;
        }
    }
}
