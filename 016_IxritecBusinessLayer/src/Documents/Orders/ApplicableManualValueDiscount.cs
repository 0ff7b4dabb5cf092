/*
 * Holds a freely entered value discount for a draft or an item, limited by a DecimalRange built
 * from the discount's OtherLimitation and MinMaxManualDiscountValue. ValueDiscount starts from
 * RawValue. Setting it checks editability and the range, persists the value and triggers
 * repricing.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class ApplicableManualValueDiscount : ApplicableManualDiscount
    {
        private readonly OrderDraft _draft;

        private readonly EditableOrderItem _item;

        private decimal? _valueDiscount;

        internal ApplicableManualValueDiscount(Discount discount, OrderDraft draft, EditableOrderItem item) : base(discount, draft, item)
        {
            _draft = draft;
            _item = item;

            // OtherLimitation is the first range argument here and MinMaxManualDiscountValue the
            // second.
            MinMaxRange = new DecimalRange(discount.OtherLimitation, discount.MinMaxManualDiscountValue);

            _valueDiscount = RawValue;
        }

        public decimal? ValueDiscount
        {
            get { return _valueDiscount; }
            set
            {
                _draft.CheckIfIsEditable();

                // Values outside the range throw before any state, database or pricing change.
                if (!MinMaxRange.IsInRange(value))
                {
                    throw new InvalidOperationException();
                }

                _valueDiscount = value;
                PersistValueIntoDatabase(_valueDiscount);

                // A null item means the whole order is recalculated instead of a single item.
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
            get { return DiscountType.ValueDiscount; }
        }

        public override bool HasSetOfAllowedValues
        {
            get { return false; }
        }

        /// <summary>
        /// The discount counts as a surcharge exactly when DecimalRange.IsNegativeValuesOnly
        /// reports that the range holds only negative values.
        /// </summary>
        public override bool IsSurcharge
        {
            get { return MinMaxRange.IsNegativeValuesOnly(); }
        }

        #endregion
    }
}
