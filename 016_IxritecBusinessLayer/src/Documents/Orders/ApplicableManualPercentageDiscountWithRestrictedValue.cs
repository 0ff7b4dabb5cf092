/*
 * Lets the user pick a percentage discount from a fixed list of options loaded from
 * ManualProdDiscountValue for the discount's internal id. The constructor builds the list once.
 * PercentageDiscount resolves the base RawValue to an option when read. When written, it checks
 * the draft and the option, stores and persists the value, then recalculates the item or the whole
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class ApplicableManualPercentageDiscountWithRestrictedValue : ApplicableManualDiscount
    {
        private readonly OrderDraft _draft;

        private readonly EditableOrderItem _item;

        private ApplicableManualDiscountValueOption _value;

        #region Statements

        private const string AllowedValuesStatement = @"
                              SELECT MPDV_ID
                              FROM ManualProdDiscountValue
                              WHERE PRDD_ID = @discountInternalId";

        #endregion

        internal ApplicableManualPercentageDiscountWithRestrictedValue(Discount discount, OrderDraft draft, EditableOrderItem item) : base(discount, draft, item)
        {
            _draft = draft;
            _item = item;

            var options = new List<ApplicableManualDiscountValueOption>();
            // Each row becomes one option tied to this discount's GuidIdentifier. A null MPDV_ID
            // becomes 0 through GetValueOrDefault. The query has no ORDER BY, so option order
            // follows the database.
            using (DbDataReader data = DatabaseContext.Current.Database.ExecuteQuery(AllowedValuesStatement, true, new DbIntParameter("discountInternalId", discount.DiscountInternalId)))
            {
                foreach (DbDataReaderData row in data)
                {
                    options.Add(new ApplicableManualDiscountValueOption(GuidIdentifier, row.GetIntValue("MPDV_ID").GetValueOrDefault(), discount.DiscountInternalId));
                }
            }

            AllowedValues = options;
        }

        public override DiscountType Type
        {
            get { return DiscountType.PercentageDiscount; }
        }

        public override bool HasSetOfAllowedValues
        {
            get { return true; }
        }

        public ApplicableManualDiscountValueOption PercentageDiscount
        {
            // Only a match is cached. If no option's Value equals RawValue, the getter returns
            // null and searches again on every later read.
            get { return _value ?? (_value = AllowedValues.FirstOrDefault(x => x.Value == RawValue)); }
            set
            {
                // Editability is checked before any state changes, so a locked draft keeps its old
                // value and nothing is written.
                _draft.CheckIfIsEditable();

                // An option built for another applicable discount carries a different
                // GuidIdentifier and is refused. A null option passes and clears the value.
                if(value != null && value.GuidIdentifier != GuidIdentifier)
                {
                    throw new InvalidOperationException();
                }

                _value = value;
                RawValue = _value?.Value;
                PersistValueIntoDatabase(_value?.Value);

                // Without an item the whole order is recalculated. Otherwise only this item is
                // passed.
                if(_item == null)
                {
                    _draft.CommonPricingRepository.RecalculateOrder(); 
                    return;
                }
                
                _draft.CommonPricingRepository.RecalculateOrderItems(new[] { _item }, false);
            }
        }

        public IEnumerable<ApplicableManualDiscountValueOption> AllowedValues { get; private set; }

        public override bool IsSurcharge
        {
            // True when no option has a Value above zero, which includes an empty list. Options of
            // -5 and -10 give true; a single option of 5 gives false.
            get { return AllowedValues.FirstOrDefault(option => option.Value > 0) == null; }
        }
    }
}
