/*
 * Wraps one business-layer manual discount for a bulk edit, showing its read-only settings while a
 * subclass holds the single value the user enters. The constructor registers the wrapped discount
 * as the first write target, and AddBlDiscount appends more. ApplyManualDiscount walks those
 * targets in order. Depending on HasSetOfAllowedValues and Type, it casts this object to the
 * matching subclass to read the entered value, and casts each target to the matching
 * business-layer type to write it. Free-entry percentage and value amounts are negated for
 * surcharges. Restricted choices are matched to each target's own option by internal id.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public abstract class BulkUpdateApplicableManualDiscount
    {
        /// <summary>
        /// The primary discount: every display property and the Type, IsSurcharge and
        /// HasSetOfAllowedValues flags used when applying come from it alone, never from the other
        /// targets.
        /// </summary>
        private readonly BusinessLayer.Documents.Orders.ApplicableManualDiscount _applicableManualDiscount;
        /// <summary>
        /// Write targets for ApplyManualDiscount; seeded with the primary discount so it is updated
        /// along with any discounts added later.
        /// </summary>
        private readonly List<BusinessLayer.Documents.Orders.ApplicableManualDiscount> _blApplicableDiscounts;

        protected BulkUpdateApplicableManualDiscount(BusinessLayer.Documents.Orders.ApplicableManualDiscount applicableManualDiscount)
        {
            _applicableManualDiscount = applicableManualDiscount;
            _blApplicableDiscounts = new List<BusinessLayer.Documents.Orders.ApplicableManualDiscount> { applicableManualDiscount };
        }

        public string Description
        {
            get { return _applicableManualDiscount.Description; }
        }

        public decimal? MinQty
        {
            get { return _applicableManualDiscount.MinQty; }
        }

        public decimal? MaxQty
        {
            get { return _applicableManualDiscount.MaxQty; }
        }

        public string QtyUnit
        {
            get { return _applicableManualDiscount.QtyUnit; }
        }

        public bool IsSurcharge
        {
            get { return _applicableManualDiscount.IsSurcharge; }
        }

        public DiscountType Type
        {
            // The business-layer type is converted by value, and the switches below rely on it
            // naming the same three kinds.
            get { return (DiscountType)_applicableManualDiscount.Type; }
        }

        public bool HasSetOfAllowedValues
        {
            get { return _applicableManualDiscount.HasSetOfAllowedValues; }
        }

        /// <summary>
        /// Each subclass reports whether its own entered value is set, so callers can tell an empty
        /// bulk entry from a chosen one.
        /// </summary>
        public abstract bool HasValue { get; }

        internal BusinessLayer.Documents.Orders.ApplicableManualDiscount BlApplicableManualDiscount
        {
            get { return _applicableManualDiscount; }
        }

        /// <summary>
        /// No duplicate check is made, so a discount added twice is written twice with the same
        /// value.
        /// </summary>
        internal void AddBlDiscount(BusinessLayer.Documents.Orders.ApplicableManualDiscount applicableManualDiscount)
        {
            _blApplicableDiscounts.Add(applicableManualDiscount);
        }

        /// <summary>
        /// Only the entered value is reset; targets keep their values until ApplyManualDiscount
        /// runs, which then writes null to each of them.
        /// </summary>
        internal abstract void ClearValue();

        /// <summary>
        /// Writes the current entered value, including null after ClearValue, to every registered
        /// target in the order they were added.
        /// </summary>
        internal void ApplyManualDiscount()
        {
            foreach (var applicableDiscount in _blApplicableDiscounts)
            {
                UpdateDicountValue(applicableDiscount);
            }
        }

        /// <summary>
        /// The settings that pick the path are read from the primary discount, so each target must
        /// be of the same concrete business-layer type or its cast fails.
        /// </summary>
        private void UpdateDicountValue(BusinessLayer.Documents.Orders.ApplicableManualDiscount applicableManualDiscount)
        {
            // Surcharges are stored as negative percentages and values: a surcharge entered as 5
            // is written as -5.
            int surchargeQtyFactor = -1;
            // Restricted discounts store an option object rather than a number, so they need the
            // id-matching helpers below.
            if (HasSetOfAllowedValues)
            {
                // A Type outside these three cases leaves the target unchanged.
                switch (Type)
                {
                    case DiscountType.PercentageDiscount:
                        SetApplicableManualPercentageDiscountWithRestrictedValue(applicableManualDiscount);
                        break;
                    case DiscountType.SpecialPrice:
                        SetApplicableManualSpecialPriceWithRestrictedValue(applicableManualDiscount);
                        break;
                    case DiscountType.ValueDiscount:
                        SetApplicableManualValueDiscountWithRestrictedValue(applicableManualDiscount);
                        break;
                }
            }
            else
            {
                switch (Type)
                {
                    case DiscountType.PercentageDiscount:
                        // The cast holds only when this object is the free-entry percentage
                        // subclass.
                        var basicDiscount = ((BulkUpdateApplicableManualPercentageDiscount)this).PercentageDiscount;
                        // Lifted arithmetic keeps null as null; a surcharge entered as 5 becomes 5
                        // × -1 = -5, and a discount of 5 stays 5.
                        var percentageDiscount = IsSurcharge ? (basicDiscount * surchargeQtyFactor) : basicDiscount;
                        ((BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscount)applicableManualDiscount).PercentageDiscount = percentageDiscount;
                        break;
                    // A special price is copied as entered, with no surcharge negation.
                    case DiscountType.SpecialPrice:
                        ((BusinessLayer.Documents.Orders.ApplicableManualSpecialPrice)applicableManualDiscount).SpecialPrice = ((BulkUpdateApplicableManualSpecialPrice)this).SpecialPrice;
                        break;
                    case DiscountType.ValueDiscount:
                        // Negated the same way as percentages, so a 10 surcharge is written as
                        // -10.
                        var basicValueDiscount = ((BulkUpdateApplicableManualValueDiscount)this).ValueDiscount;
                        ((BusinessLayer.Documents.Orders.ApplicableManualValueDiscount)applicableManualDiscount).ValueDiscount = IsSurcharge ? (basicValueDiscount * surchargeQtyFactor) : basicValueDiscount;
                        break;
                }
            }
        }

        /// <summary>
        /// The chosen option belongs to the primary discount's allowed values, so the target's own
        /// option with the same internal id is found and assigned. First throws
        /// InvalidOperationException if the target has no such option.
        /// </summary>
        private void SetApplicableManualPercentageDiscountWithRestrictedValue(BusinessLayer.Documents.Orders.ApplicableManualDiscount applicableManualDiscount)
        {
            var applicableDiscountInternal = (BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscountWithRestrictedValue)applicableManualDiscount;
            var percentageDiscount = (BulkUpdateApplicableManualPercentageDiscountWithRestrictedValue)this;
            if (percentageDiscount.PercentageDiscount != null)
            {
                var optionId = percentageDiscount.PercentageDiscount.BlApplicableManualDiscountValueOption.ManualDiscountValueOptionInternalId;
                var internalOption = applicableDiscountInternal.AllowedValues.First(x => x.ManualDiscountValueOptionInternalId == optionId);
                applicableDiscountInternal.PercentageDiscount = internalOption;
            }
            else
            {
                // No choice clears the target's percentage.
                applicableDiscountInternal.PercentageDiscount = null;
            }
        }

        /// <summary>
        /// Same id matching as the percentage helper, writing the target's SpecialPrice.
        /// </summary>
        private void SetApplicableManualSpecialPriceWithRestrictedValue(BusinessLayer.Documents.Orders.ApplicableManualDiscount applicableManualDiscount)
        {
            var applicableDiscountInternal = (BusinessLayer.Documents.Orders.ApplicableManualSpecialPriceWithRestrictedValue)applicableManualDiscount;
            var specialPrice = (BulkUpdateApplicableManualSpecialPriceWithRestrictedValue)this;
            if (specialPrice.SpecialPrice != null)
            {
                var optionId = specialPrice.SpecialPrice.BlApplicableManualDiscountValueOption.ManualDiscountValueOptionInternalId;
                var internalOption = applicableDiscountInternal.AllowedValues.First(x => x.ManualDiscountValueOptionInternalId == optionId);
                applicableDiscountInternal.SpecialPrice = internalOption;
            }
            else
            {
                applicableDiscountInternal.SpecialPrice = null;
            }
        }

        /// <summary>
        /// Same id matching, but the restricted value target stores its choice in Value rather than
        /// a ValueDiscount property.
        /// </summary>
        private void SetApplicableManualValueDiscountWithRestrictedValue(BusinessLayer.Documents.Orders.ApplicableManualDiscount applicableManualDiscount)
        {
            var applicableDiscountInternal = (BusinessLayer.Documents.Orders.ApplicableManualValueDiscountWithRestrictedValue)applicableManualDiscount;
            var valueDiscount = (BulkUpdateApplicableManualValueDiscountWithRestrictedValue)this;
            if (valueDiscount.ValueDiscount != null)
            {
                var optionId = valueDiscount.ValueDiscount.BlApplicableManualDiscountValueOption.ManualDiscountValueOptionInternalId;
                var internalOption = applicableDiscountInternal.AllowedValues.First(x => x.ManualDiscountValueOptionInternalId == optionId);
                applicableDiscountInternal.Value = internalOption;
            }
            else
            {
                applicableDiscountInternal.Value = null;
            }
        }
    }
}
