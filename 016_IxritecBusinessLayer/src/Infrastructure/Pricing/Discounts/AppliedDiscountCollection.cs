/*
 * Runs the discount chain for one document item. Starting from a base price, LoadItems walks the
 * discounts priority by priority and keeps those passing the manual-value, skip-label and quantity
 * or price limits. At each priority it applies the candidate giving the lowest price, so each
 * applied discount starts from the price the previous one left. Rounding-difference and subtotal
 * discounts of a priority are handled after the best ordinary one, and an applied discount's
 * GoToPriority can make the walk jump ahead. Group discounts sum quantities and values across
 * other qualifying items in the shared storage and record items whose chains may change in
 * PossiblyAffectedDocumentItems.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts
{
    [DebuggerDisplay("Discount: {AppliedDiscounts.Last().Discount.DiscountInternalId}, {AppliedDiscounts.Last().Discount.Name}, DiscountValue: {AppliedDiscounts.Last().DiscountValue}")]
    internal class AppliedDiscountCollection
    {
        /// <summary>
        /// The next priority is read from the first remaining entry, so the walk follows this
        /// list's order.
        /// </summary>
        private readonly List<Discount> _availableDiscounts;
        private readonly decimal _startCalculationBasePrice;
        private readonly DocumentItem _documentItem;
        private readonly Lazy<List<AppliedDiscount>> _appliedDiscounts;
        private readonly Lazy<Dictionary<int, decimal>> _subtotals;
        private readonly Lazy<List<DocumentItem>> _possiblyAffectedDocumentItems;
        private readonly DocumentItemStorage _documentItemStorage;
        /// <summary>
        /// Manual discount values keyed by DiscountInternalId, loaded once at construction. A
        /// manual discount without an entry is not applicable.
        /// </summary>
        private readonly Dictionary<int, decimal> _manualDiscountsValue;
        private readonly PricingSettings _pricingSettings;
        /// <summary>
        /// Labels set by discounts applied during the current LoadItems run. A discount whose
        /// ApplySkipLabel is listed here is rejected.
        /// </summary>
        private readonly List<int> _skipLabels;
        private readonly DocumentSettings _documentSettings;

        internal AppliedDiscountCollection(DocumentItem documentItem, decimal calculationBasePrice, List<Discount> discounts, DocumentItemStorage documentItemStorage, PricingSettings pricingSettings, IDocumentItemRepository documentItemRepository, DocumentSettings documentSettings)
        {
            _documentItem = documentItem;
            _availableDiscounts = discounts;
            _startCalculationBasePrice = calculationBasePrice;
            _appliedDiscounts = new Lazy<List<AppliedDiscount>>(() => new List<AppliedDiscount>());
            _subtotals = new Lazy<Dictionary<int, decimal>>(() => new Dictionary<int, decimal>());
            _possiblyAffectedDocumentItems = new Lazy<List<DocumentItem>>();
            _documentItemStorage = documentItemStorage;
            _pricingSettings = pricingSettings;
            _skipLabels = new List<int>();
            _documentSettings = documentSettings;
            _manualDiscountsValue = documentItemRepository.GetManualDiscountsValues(documentItem.DocumentInternalId, documentItem.DocumentItemInternalId);
        }

        internal Dictionary<int, decimal> Subtotals => _subtotals.Value;

        internal List<AppliedDiscount> AppliedDiscounts => _appliedDiscounts.Value;

        internal List<DocumentItem> PossiblyAffectedDocumentItems => _possiblyAffectedDocumentItems.Value;

        internal void LoadItems(bool affectedDocumentItem)
        {
            // Skip labels start empty for each run.
            _skipLabels.Clear();
            // Works on a copy so the available list itself is not shrunk.
            List<Discount> restDiscounts = _availableDiscounts.ToList();
            while (restDiscounts.Count > 0)
            {
                // Null means nothing remains at or above the minimum priority, which ends the
                // walk.
                List<Discount> nextDiscountsPriority = GetDiscountsNextPriority(GetNextMinPriority(restDiscounts), restDiscounts);
                if (nextDiscountsPriority == null)
                {
                    break;
                }

                long lastApplyingPriority = nextDiscountsPriority.FirstOrDefault().Priority;
                // Every remaining discount at or below this priority is dropped, including those
                // skipped by a GoToPriority jump, so each priority is visited at most once.
                restDiscounts = restDiscounts.Where(x => x.Priority > lastApplyingPriority).ToList();
                nextDiscountsPriority = nextDiscountsPriority.Where(x => ResolveApplicability(x, affectedDocumentItem)).ToList();
                if (nextDiscountsPriority.Count > 0)
                {
                    // The winner is measured from the price the chain has reached so far.
                    ApplyBestDiscount(nextDiscountsPriority, GetLastPrice());
                }
            }
        }

        internal decimal GetLastPrice()
        {
            // The last entry may be a rounding-difference discount. If nothing has been applied
            // yet, the base price is returned.
            decimal lastPrice = _startCalculationBasePrice;
            if (_appliedDiscounts.Value.Count > 0)
            {
                lastPrice = _appliedDiscounts.Value.Last().Price;
            }

            return lastPrice;
        }

        internal decimal GetBasePrice()
        {
            return _startCalculationBasePrice;
        }

        internal decimal GetStartPrice()
        {
            decimal startPrice = _startCalculationBasePrice;
            // Uses the price set by the latest applied non-promotional Absolute discount,
            // otherwise the base price.
            AppliedDiscount appliedDiscount = _appliedDiscounts.Value.LastOrDefault(x => x.Discount.ValueType.Equals(DiscountValueType.Absolute) && !x.Discount.PromotionalDiscount);
            if (appliedDiscount != null)
            {
                startPrice = appliedDiscount.Price;
            }

            return startPrice;
        }

        private void AddAppliedDiscount(AppliedDiscount appliedDiscount)
        {
            _appliedDiscounts.Value.Add(appliedDiscount);
        }

        private void AddSubtotals(int subtotalId)
        {
            if (_subtotals.Value.ContainsKey(subtotalId))
            {
                // A later subtotal with the same id overwrites the recorded price.
                _subtotals.Value[subtotalId] = GetLastPrice();
            }
            else
            {
                _subtotals.Value.Add(subtotalId, GetLastPrice());
            }
        }

        /// <summary>
        /// From all discounts filter out discount and return all with same priority. 
        /// </summary>
        /// <param name="minPriority"></param>
        /// <param name="discounts"></param>
        /// <returns></returns>
        private List<Discount> GetDiscountsNextPriority(long? minPriority, List<Discount> discounts)
        {
            List<Discount> returnedDiscounts = null;
            if (minPriority.HasValue)
            {
                // Without a minimum, every remaining discount is considered.
                discounts = discounts.Where(x => x.Priority >= minPriority).ToList();
            }

            if (discounts.Count > 0)
            {
                // The priority of the first entry, in list order, selects the group returned.
                long nextPriority = discounts.FirstOrDefault().Priority;
                returnedDiscounts = discounts.Where(x => x.Priority == nextPriority).ToList();
            }

            return returnedDiscounts;
        }

        private long? GetNextMinPriority(IEnumerable<Discount> discounts)
        {
            long? nextDiscountPriority = null;
            // Subtotal and rounding-difference entries are ignored, so only the last ordinary
            // discount can redirect the walk.
            List<AppliedDiscount> discountWithNextDiscount = _appliedDiscounts.Value.Where(x => !x.Discount.IntType.Equals(DiscountIntType.Subtotals) && !x.Discount.IntType.Equals(DiscountIntType.RoundingDifference)).ToList();
            if (discountWithNextDiscount.Count > 0)
            {
                long? nextPriority = discountWithNextDiscount.Last().NextPriority;
                // That discount's GoToPriority becomes the minimum, otherwise the first remaining
                // priority does. Before any ordinary discount is applied there is no minimum.
                nextDiscountPriority = nextPriority.HasValue ? nextPriority.Value : discounts.FirstOrDefault().Priority;
            }

            return nextDiscountPriority;
        }

        private void ApplyBestDiscount(IEnumerable<Discount> discounts, decimal startCalculationBasePrice)
        {
            AppliedDiscount bestAppliedDiscount = null;
            Discount roundingDifferenceDiscount = null;
            Discount subtotalDiscount = null;
            foreach (Discount discount in discounts)
            {
                // If a group holds several subtotal or rounding-difference discounts, only the
                // last of each kind is kept.
                if (discount.IntType.Equals(DiscountIntType.Subtotals))
                {
                    subtotalDiscount = discount;
                }
                else if (discount.IntType.Equals(DiscountIntType.RoundingDifference))
                {
                    roundingDifferenceDiscount = discount;
                }
                else
                {
                    // A manual discount competes only while no candidate or a manual one leads.
                    // Once a non-manual discount leads, later manual ones are skipped, while
                    // non-manual ones always compete.
                    if (discount.ManualDiscount && (bestAppliedDiscount == null || bestAppliedDiscount.Discount.ManualDiscount))
                    {
                        decimal discountValue = default(decimal);
                        if (_manualDiscountsValue.ContainsKey(discount.DiscountInternalId))
                        {
                            discountValue = _manualDiscountsValue[discount.DiscountInternalId];
                        }

                        AppliedDiscount appliedDiscount = new AppliedDiscount(discount, _documentItem, discountValue, _pricingSettings);
                        appliedDiscount.Calculate(_documentItem, startCalculationBasePrice, GetDiscountBasePrice(discount));
                        // Only a strictly lower price wins, so ties keep the earlier candidate.
                        if (CheckCustomerAdvantage(appliedDiscount, startCalculationBasePrice) && (bestAppliedDiscount == null || appliedDiscount.Price.CompareTo(bestAppliedDiscount.Price) < 0))
                        {
                            bestAppliedDiscount = appliedDiscount;
                        }
                    }
                    else if (!discount.ManualDiscount)
                    {
                        AppliedDiscount appliedDiscount = new AppliedDiscount(discount, _documentItem, discount.Value ?? 0, _pricingSettings);
                        appliedDiscount.Calculate(_documentItem, startCalculationBasePrice, GetDiscountBasePrice(discount));
                        if (CheckCustomerAdvantage(appliedDiscount, startCalculationBasePrice) && (bestAppliedDiscount == null || appliedDiscount.Price.CompareTo(bestAppliedDiscount.Price) < 0))
                        {
                            bestAppliedDiscount = appliedDiscount;
                        }
                    }
                }
            }

            if (bestAppliedDiscount != null)
            {
                // The winner's skip label rejects discounts carrying that ApplySkipLabel at later
                // priorities.
                if (bestAppliedDiscount.Discount.SetSkipLabel != null && !_skipLabels.Exists(x => x == bestAppliedDiscount.Discount.SetSkipLabel))
                {
                    _skipLabels.Add(bestAppliedDiscount.Discount.SetSkipLabel.Value);
                }

                AddAppliedDiscount(bestAppliedDiscount);
            }

            if (roundingDifferenceDiscount != null)
            {
                AppliedDiscount precisionDifferenceDiscount = new AppliedDiscount(roundingDifferenceDiscount, _documentItem, 0, _pricingSettings);
                // Computed on the winner's price, or on the incoming price when nothing won, and
                // appended after the winner.
                precisionDifferenceDiscount.CalculateRoundingDifference(_documentItem, bestAppliedDiscount != null ? bestAppliedDiscount.Price : startCalculationBasePrice);
                AddAppliedDiscount(precisionDifferenceDiscount);
            }

            if (subtotalDiscount != null)
            {
                // Records the price after both entries. A missing subtotal id is stored as 0.
                AddSubtotals(subtotalDiscount.Subtotal ?? default(int));
            }
        }

        private bool CheckCustomerAdvantage(AppliedDiscount newAppliedDiscount, decimal startCalculationBasePrice)
        {
            bool customerAdvantage = true;
            // Only Absolute discounts flagged CustomerAdvantage are checked: their new price must
            // be strictly below the incoming one. For example, start 50 and absolute price 50 is
            // rejected.
            if (newAppliedDiscount.Discount.CustomerAdvantage)
            {
                if (newAppliedDiscount.Discount.ValueType.Equals(DiscountValueType.Absolute))
                {
                    customerAdvantage = newAppliedDiscount.Price < startCalculationBasePrice;
                }
            }

            return customerAdvantage;
        }

        private decimal GetDiscountBasePrice(Discount discount)
        {
            decimal? discountFromPriceBasePrice = null;
            decimal? discountToPriceBasePrice = null;
            decimal? discountBasePrice = null;
            // Takes the price after the last applied discount whose priority does not exceed
            // FromPriority, scanning in applied order and stopping at the first higher one. Falls
            // back to the base price. For example, base 100, priority 10 at 90 and priority 20 at
            // 80: FromPriority 15 gives 90.
            if (discount.FromPriority != null)
            {
                foreach (AppliedDiscount appliedDiscount in _appliedDiscounts.Value)
                {
                    if (appliedDiscount.Discount.Priority > discount.FromPriority)
                    {
                        break;
                    }

                    discountFromPriceBasePrice = appliedDiscount.Price;
                }

                if (discountFromPriceBasePrice == null)
                {
                    discountFromPriceBasePrice = GetBasePrice();
                }
            }
            else
            {
                // Without FromPriority, the base is the price reached so far.
                discountFromPriceBasePrice = GetLastPrice();
            }

            if (discount.ToPriority != null)
            {
                foreach (AppliedDiscount appliedDiscount in _appliedDiscounts.Value)
                {
                    if (appliedDiscount.Discount.Priority > discount.ToPriority)
                    {
                        break;
                    }

                    discountToPriceBasePrice = appliedDiscount.Price;
                }

                if (discountToPriceBasePrice == null)
                {
                    discountToPriceBasePrice = GetBasePrice();
                }

                // With ToPriority the base is the To price minus the From price. In the example
                // above, ToPriority 5 and FromPriority 15 give 100 - 90 = 10.
                discountBasePrice = (discountToPriceBasePrice - discountFromPriceBasePrice);
            }
            else
            {
                discountBasePrice = (discountFromPriceBasePrice);
            }

            return discountBasePrice ?? 0;
        }

        private bool ResolveApplicability(Discount discount, bool affectedDocumentItem)
        {
            bool isApplicable = true;

            // If is manual discount value of discount has to exist
            if (discount.ManualDiscount)
            {
                isApplicable = _manualDiscountsValue.ContainsKey(discount.DiscountInternalId);
            }

            if (isApplicable)
            {
                if (discount.ApplySkipLabel.HasValue)
                {
                    // Rejected when a discount applied earlier in this run set the same label.
                    isApplicable = !_skipLabels.Exists(x => x == discount.ApplySkipLabel);
                }
            }

            // Group discounts run the limit check even when already rejected, so affected items
            // are still gathered. Subtotals skip it. The result is ANDed, so it never revives a
            // rejected discount.
            if (isApplicable || discount.IntType.Equals(DiscountIntType.GroupDiscount))
            {
                if (discount.IntType != DiscountIntType.Subtotals)
                {
                    bool condition = CheckMinMaxRestrictionsAndPossiblyAffectedRows(discount, affectedDocumentItem);
                    isApplicable &= condition;
                }
            }

            return isApplicable;
        }

        private bool CheckMinMaxRestrictionsAndPossiblyAffectedRows(Discount discount, bool affectedDocumentItem)
        {
            bool isApplicable = true;
            // Starts from this item's own atomic quantity and ItemBasePrice. Group discounts then
            // add the other items.
            decimal quantity = _documentItem.AtomicQuantity;
            decimal basePrice = _documentItem.ItemBasePrice;
            int? listPackagingQty = null;
            List<DocumentItem> possiblyAffectedItems = new List<DocumentItem>();
            string unit = discount.QtyUnit;
            if (unit != null)
            {
                listPackagingQty = _documentItem.Product.GetPackagingQty(unit);

                // exit conditions - null value will not be accepted and there cannot be applied discount as pricelist qty is not defined
                if (((discount.MinQty.HasValue || discount.MaxQty.HasValue) && !listPackagingQty.HasValue))
                {
                    isApplicable = false;
                }
            }

            // Without a packaging quantity (or without a unit), limits compare atomic quantity.
            // Otherwise they compare counts in the discount's unit.
            bool calculatedWithMax = listPackagingQty == null;
            decimal calculatedQty;
            if (calculatedWithMax)
            {
                calculatedQty = quantity;
            }
            else
            {
                calculatedQty = quantity / (int)listPackagingQty;
            }

            if (isApplicable && discount.IntType == DiscountIntType.GroupDiscount)
            {
                // Another item counts when its quantity is positive and it passes the basic
                // restrictions and the product check. Its delivery date is the document's unless
                // per-item dates are allowed and set.
                foreach (DocumentItem documentItem in _documentItemStorage.AllDocumentItems.Where(x => x.Quantity > 0))
                {
                    if (documentItem != _documentItem)
                    {
                        DateTime? documentItemDeliveryDate = !_documentSettings.IsDocumentItemDeliveryDateAllowed ? _documentSettings.DeliveryDate : (documentItem.DeliveryDate ?? _documentSettings.DeliveryDate);

                        // count only possbile items for this discount
                        if (discount.IsValidForBasicRestrictionDocumentItem(documentItem, _documentSettings))
                        {
                            if (discount.IsValidForProduct(documentItem.Product, documentItem.ComboParent?.Product, documentItemDeliveryDate))
                            {
                                // Items are gathered only when this item is not itself being
                                // recalculated as an affected one.
                                if (!affectedDocumentItem)
                                {
                                    possiblyAffectedItems.Add(documentItem);
                                }

                                decimal documentItemQty = documentItem.AtomicQuantity;
                                quantity += documentItemQty;
                                if (calculatedWithMax)
                                {
                                    calculatedQty = quantity;
                                }
                                else
                                {
                                    // Each item is converted with its own packaging quantity. An
                                    // item without one adds to quantity but not to the counted
                                    // units. For example, 24 in boxes of 12 plus 6 in boxes of 6
                                    // count as 3.
                                    int? documentItemListPackagingQty = documentItem.Product.GetPackagingQty(unit);
                                    if (documentItemListPackagingQty.HasValue)
                                    {
                                        calculatedQty += (documentItemQty / (int)documentItemListPackagingQty);
                                    }
                                }

                                decimal valueWithoutDiscountsAndVat = documentItem.ValueWithoutDiscountsAndVat;
                                // The price limit compares this item's ItemBasePrice plus the
                                // others' values without discounts and VAT.
                                basePrice += valueWithoutDiscountsAndVat;
                            }
                        }
                    }
                }
            }

            if (isApplicable && discount.MinQty.HasValue)
            {
                // Bounds are inclusive, and the first failing check skips the remaining ones.
                isApplicable = calculatedQty.CompareTo(discount.MinQty.Value) >= 0;
            }

            if (isApplicable && discount.MaxQty.HasValue)
            {
                isApplicable = calculatedQty.CompareTo(discount.MaxQty.Value) <= 0;
            }

            if (isApplicable && discount.MinPrice.HasValue)
            {
                isApplicable = basePrice.CompareTo(discount.MinPrice.Value) >= 0;
            }

            if (isApplicable && discount.MaxPrice.HasValue)
            {
                isApplicable = basePrice.CompareTo(discount.MaxPrice.Value) <= 0;
            }

            // If applicable, items not yet carrying this group discount are recorded; if not,
            // items carrying it are. Items without a collection are ignored, and duplicates are
            // not added.
            if (discount.IntType == DiscountIntType.GroupDiscount && possiblyAffectedItems.Count > 0)
            {
                if (isApplicable)
                {
                    foreach (DocumentItem affectedChain in possiblyAffectedItems.Where(x => x.AppliedDiscountCollection != null && x.AppliedDiscountCollection.AppliedDiscounts.All(y => y.Discount.DiscountInternalId != discount.DiscountInternalId)))
                    {
                        if (!_possiblyAffectedDocumentItems.Value.Contains(affectedChain))
                        {
                            _possiblyAffectedDocumentItems.Value.Add(affectedChain);
                        }
                    }
                }
                else
                {
                    foreach (DocumentItem affectedChain in possiblyAffectedItems.Where(x => x.AppliedDiscountCollection != null && x.AppliedDiscountCollection.AppliedDiscounts.Any(y => y.Discount.DiscountInternalId == discount.DiscountInternalId)))
                    {
                        if (!_possiblyAffectedDocumentItems.Value.Contains(affectedChain))
                        {
                            _possiblyAffectedDocumentItems.Value.Add(affectedChain);
                        }
                    }
                }
            }

            return isApplicable;
        }
    }
}
