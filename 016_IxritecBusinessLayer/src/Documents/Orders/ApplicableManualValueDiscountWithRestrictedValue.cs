/*
 * Restricts a value discount to the options listed in ManualProdDiscountValue for the discount,
 * read once in the constructor. The Value property resolves the base RawValue to an option on
 * first read. Assigning it checks that the draft is editable and that the option belongs to this
 * discount. It then stores the option, updates RawValue and the database, and recalculates the
 * item or the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class ApplicableManualValueDiscountWithRestrictedValue : ApplicableManualDiscount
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

        internal ApplicableManualValueDiscountWithRestrictedValue(Discount discount, OrderDraft draft, EditableOrderItem item) : base(discount, draft, item)
        {
            _draft = draft;
            _item = item;

            var options = new List<ApplicableManualDiscountValueOption>();
            // Every row yields an option carrying this discount's GuidIdentifier and internal id.
            // A null MPDV_ID becomes 0, and the row order is whatever the database returns.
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
            get { return DiscountType.ValueDiscount; }
        }

        public override bool HasSetOfAllowedValues
        {
            get { return true; }
        }

        public ApplicableManualDiscountValueOption Value
        {
            // Once a match is found it is cached. When no option's Value equals RawValue, null is
            // returned and the search runs again on the next read.
            get { return _value ?? (_value = AllowedValues.FirstOrDefault(x => x.Value == RawValue)); }
            set
            {
                // The editability check comes before any assignment, so a failure leaves
                // everything as it was.
                _draft.CheckIfIsEditable();

                // Refuses options whose GuidIdentifier belongs to another applicable discount. A
                // null value is allowed and clears the selection.
                if (value != null && value.GuidIdentifier != GuidIdentifier)
                {
                    throw new InvalidOperationException();
                }

                _value = value;
                RawValue = _value?.Value;
                PersistValueIntoDatabase(_value?.Value);

                // Item-level discounts recalculate only their item; without an item, the whole
                // order is recalculated.
                if (_item == null)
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
            // True when no option has a Value above zero, an empty list included. Options of -2
            // and -3 yield true, while adding an option of 4 yields false.
            get { return AllowedValues.FirstOrDefault(option => option.Value > 0) == null; }
        }
    }
}
