/*
 * A manual percentage discount that the user can set freely within a minimum-maximum range. Its
 * current value is read from the stored TemporaryOrderManualDiscount value during construction.
 * The value is then held locally. Each valid assignment saves it and triggers a recalculation of
 * the whole order or of just its own item.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class ApplicableManualPercentageDiscount : ApplicableManualDiscount
    {
        /// <summary>
        /// Kept here as well as in the base, where the same references are private.
        /// </summary>
        private readonly OrderDraft _draft;

        private readonly EditableOrderItem _item;

        private decimal? _percentageDiscount;

        internal ApplicableManualPercentageDiscount(Discount discount,
            OrderDraft draft,
            EditableOrderItem item)
            : base(discount, draft, item)
        {
            this._draft = draft;
            this._item = item;

            this.MinMaxRange = new DecimalRange(discount.OtherLimitation, discount.MinMaxManualDiscountValue);

            // Reading RawValue here queries the database during construction.
            _percentageDiscount = RawValue;
        }

        public DecimalRange MinMaxRange { get; internal set; }

        public decimal? PercentageDiscount
        {
            get
            {
                return _percentageDiscount;
            }

            set
            {
                // Runs before the range check, so a draft that cannot be edited fails first,
                // whatever the value.
                this._draft.CheckIfIsEditable();

                // Values outside MinMaxRange throw InvalidOperationException and nothing is stored
                // or recalculated.
                if(!this.MinMaxRange.IsInRange(value))
                {
                    throw new InvalidOperationException();
                }

                _percentageDiscount = value;
                this.PersistValueIntoDatabase(_percentageDiscount);

                // Order-level discounts require a full order recalculation; item-level ones
                // recalculate only this item.
                if (_item == null)
                {
                    _draft.CommonPricingRepository.RecalculateOrder();
                }
                else
                {
                    _draft.CommonPricingRepository.RecalculateOrderItems(new[] { this._item }, false);
                }
            }
        }

        public override DiscountType Type => DiscountType.PercentageDiscount;

        public override bool HasSetOfAllowedValues => false;

        /// <summary>
        /// A range that allows only negative values marks the discount as a surcharge.
        /// </summary>
        public override bool IsSurcharge => MinMaxRange.IsNegativeValuesOnly();
    }
}
