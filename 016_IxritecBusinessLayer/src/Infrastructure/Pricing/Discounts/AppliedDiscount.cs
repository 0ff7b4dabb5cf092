/*
 * Computes the effect of one discount on one document item and keeps the price reached after it.
 * The owning collection creates one instance per candidate discount and calls Calculate with the
 * price reached so far and the base the discount is measured from. It then reads Price,
 * DiscountValueInMoney and NextPriority. Rounding-difference discounts go through
 * CalculateRoundingDifference instead. Both paths round with RoundingTools under the
 * DiscountsRounding setting.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts
{
    [DebuggerDisplay("Discount: {Discount.DiscountInternalId}, {Discount.Name}, DiscountValue: {DiscountValue}")]
    internal class AppliedDiscount
    {
        /// <summary>
        /// Calculate takes the product, EachesPerUoM and Quantity from this item, while the
        /// rounding helper uses the item passed to each call.
        /// </summary>
        private readonly DocumentItem _documentItem;
        private readonly RoundingTools _roundingTools;
        private readonly PricingSettings _pricingSettings;

        internal AppliedDiscount(Discount discount, DocumentItem documentItem, decimal discountValue, PricingSettings pricingSettings)
        {
            _roundingTools = new RoundingTools();
            Discount = discount;
            // Copied from GoToPriority so the collection can jump its priority walk there after
            // this discount is applied.
            NextPriority = Discount.GoToPriority;
            _documentItem = documentItem;
            _pricingSettings = pricingSettings;
            DiscountValue = discountValue;
        }

        internal decimal Price { get; private set; }

        internal decimal DiscountValueInMoney { get; private set; }

        internal decimal DiscountValue { get; private set; }

        internal Discount Discount { get; private set; }

        internal long? NextPriority { get; private set; }

        internal void CalculateRoundingDifference(DocumentItem documentItem, decimal startCalculationBasePrice)
        {
            // For any other type this call leaves Price and the money value untouched.
            if (Discount.IntType.Equals(DiscountIntType.RoundingDifference))
            {
                Price = CalculateRoundingDifferencePrivate(documentItem, startCalculationBasePrice);
                // The discount is the amount removed by rounding, kept both as money and as the
                // value.
                DiscountValueInMoney = startCalculationBasePrice - Price;
                DiscountValue = DiscountValueInMoney;
            }
        }

        internal void Calculate(DocumentItem documentItem, decimal startCalculationBasePrice, decimal discountBasePrice)
        {
            switch (Discount.ValueType)
            {
                case DiscountValueType.Percentage:
                    // For example, base 80 and value 10 give 8.
                    DiscountValueInMoney = discountBasePrice * DiscountValue / 100;
                    break;
                case DiscountValueType.Relative:
                case DiscountValueType.Absolute:
                    decimal priceAtomicQty = Discount.GetPriceAtomicQty(_documentItem.Product);
                    // The value is per price unit. It is scaled by eaches per unit of measure, in
                    // row modes also by quantity, then divided by the price atomic quantity. For
                    // example, value 2, 6 eaches, quantity 3 and atomic quantity 1 give 36 in row
                    // mode and 12 otherwise.
                    DiscountValueInMoney = DiscountValue * _documentItem.EachesPerUoM;

                    //Add qty, otherwise division by qty at the end will return desired discount regardless quantity
                    if (_pricingSettings.DiscountCalculationMode.Equals(CalculateAndRoundDiscounts.ROW) ||
                        _pricingSettings.DiscountCalculationMode.Equals(CalculateAndRoundDiscounts.ROWMINUNIT))
                    {
                        DiscountValueInMoney = DiscountValueInMoney * _documentItem.Quantity;
                    }

                    DiscountValueInMoney = DiscountValueInMoney / priceAtomicQty;
                    break;
                default:
                    DiscountValueInMoney = 0;
                    break;
            }

            // For Discount Calculation Mode ROWMINUNIT: Additional checks that the rounding during the calculation of the discounts doesn't produce price less than 1/1000 (not including)
            if (_pricingSettings.DiscountCalculationMode.Equals(CalculateAndRoundDiscounts.ROWMINUNIT))
            {
                // In ROWMINUNIT mode the amount is rounded per packaging unit and spread back over
                // the quantity instead of being rounded as a whole.
                DiscountValueInMoney = CalculateRoundingDifferencePrivate(documentItem, DiscountValueInMoney);
            }
            else
            {
                DiscountValueInMoney = _roundingTools.Round(DiscountValueInMoney, _pricingSettings.DiscountsRounding);
            }

            switch (Discount.ValueType)
            {
                case DiscountValueType.Percentage:
                case DiscountValueType.Relative:
                    Price = startCalculationBasePrice - DiscountValueInMoney;
                    Price = _roundingTools.Round(Price, _pricingSettings.DiscountsRounding);
                    break;
                case DiscountValueType.Absolute:
                    // For Absolute, the computed amount becomes the new price itself rather than
                    // an amount taken off.
                    Price = DiscountValueInMoney;
                    break;
                default:
                    Price = startCalculationBasePrice;
                    break;
            }
        }

        private decimal CalculateRoundingDifferencePrivate(DocumentItem documentItem, decimal startCalculationBasePrice)
        {
            decimal difference = default(decimal);
            // Row modes spread the amount over the atomic quantity, other modes over eaches per
            // unit of measure.
            decimal qty = _pricingSettings.DiscountCalculationMode.Equals(CalculateAndRoundDiscounts.ROW) || _pricingSettings.DiscountCalculationMode.Equals(CalculateAndRoundDiscounts.ROWMINUNIT) ? documentItem.AtomicQuantity : documentItem.EachesPerUoM;
            // Zero or negative quantity yields 0.
            if (qty > 0)
            {
                decimal price = startCalculationBasePrice / qty;
                int packagingQty = documentItem.Product.MinimalUnitQty ?? documentItem.Product.SmallestUnitQty;
                // Rounds the price of one packaging unit (MinimalUnitQty, else SmallestUnitQty),
                // scales it back to the whole quantity and rounds again. For example, packaging 1,
                // amount 10 and quantity 3, rounded to two decimals, give 3.33 per unit and 9.99
                // in total.
                decimal potentialRoundingUp = _roundingTools.Round(price * packagingQty, _pricingSettings.DiscountsRounding) * qty / packagingQty;
                difference = _roundingTools.Round(potentialRoundingUp, _pricingSettings.DiscountsRounding);
            }

            return difference;
        }
    }
}
