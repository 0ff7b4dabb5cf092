/*
 * Holds a freely entered special price for a draft or one of its items, bounded by a DecimalRange
 * built from the discount's limits. SpecialPrice starts from the base RawValue. Setting it checks
 * editability and the range, persists the price, then recalculates the item or, without an item,
 * the whole order.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class ApplicableManualSpecialPrice : ApplicableManualDiscount
    {
        private readonly OrderDraft _draft;

        private readonly EditableOrderItem _item;

        private decimal? _specialPrice;

        internal ApplicableManualSpecialPrice(Discount discount, OrderDraft draft, EditableOrderItem item) : base(discount, draft, item)
        {
            _draft = draft;
            _item = item;

            // MinMaxManualDiscountValue is the first range argument and OtherLimitation the
            // second, the reverse of the order in ApplicableManualValueDiscount.
            MinMaxRange = new DecimalRange(discount.MinMaxManualDiscountValue, discount.OtherLimitation);

            // RawValue is read only here; the setter updates this field and the database but does
            // not assign RawValue.
            _specialPrice = RawValue;
        }

        public decimal? SpecialPrice
        {
            get { return _specialPrice; }
            set
            {
                _draft.CheckIfIsEditable();

                // An out-of-range value throws before the field, the database or pricing are
                // touched. Whether null passes is decided by DecimalRange.IsInRange.
                if (!MinMaxRange.IsInRange(value))
                {
                    throw new InvalidOperationException();
                }

                _specialPrice = value;
                PersistValueIntoDatabase(_specialPrice);

                if (_item == null)
                {
                    _draft.CommonPricingRepository.RecalculateOrder();
                    return;
                }

                _draft.CommonPricingRepository.RecalculateOrderItems(new[] { _item }, false);
            }
        }

        public DecimalRange MinMaxRange { get; internal set; }

        #region ApplicableManualDiscount

        public override DiscountType Type
        {
            get { return DiscountType.SpecialPrice; }
        }

        public override bool HasSetOfAllowedValues
        {
            get { return false; }
        }

        public override bool IsSurcharge
        {
            get { return false; }
        }

        #endregion
    }
}
