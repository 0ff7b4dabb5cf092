/*
 * Holds the manual discounts that apply to a draft order or to one of its items. Loading is
 * asynchronous. LoadItems asks the pricing repository to schedule the load, and the results come
 * back through HandleLoadItemsFinished, which stores them, drops the cached wrappers and raises a
 * Reset event. Each raw Discount is turned into a typed wrapper on first access, by index or by
 * enumeration. Both paths share one cache keyed by position, so they return the same instance for
 * the same position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class ApplicableManualDiscountCollection : IEnumerable<ApplicableManualDiscount>
    {
        /// <summary>
        /// The number of allowed-value rows for a discount decides whether it gets a
        /// restricted-value wrapper.
        /// </summary>
        private const string CountAllowedValues = @"
                              SELECT COUNT(1) as Count
                              FROM ManualProdDiscountValue
                              WHERE PRDD_ID = @discountInternalId";

        private readonly OrderDraft _draft;

        private readonly EditableOrderItem _item;

        /// <summary>
        /// Wrapper cache keyed by position in _rawLoadedItems; it is cleared whenever a new load
        /// arrives.
        /// </summary>
        private readonly Dictionary<int, ApplicableManualDiscount> _loadedItems;

        /// <summary>
        /// Null until the first HandleLoadItemsFinished call; both access methods depend on it.
        /// </summary>
        private IEnumerable<Discount> _rawLoadedItems;

        public event EventHandler<BusinessCollectionChangedArgs> BusinessCollectionChanged;

        internal ApplicableManualDiscountCollection(OrderDraft draft, EditableOrderItem item)
        {
            _draft = draft;
            _item = item;

            _loadedItems = new Dictionary<int, ApplicableManualDiscount>();
        }

        /// <summary>
        /// Returns at once; items become usable only after the repository calls
        /// HandleLoadItemsFinished.
        /// </summary>
        public void LoadItems()
        {
            _draft.CommonPricingRepository.ScheduleManualDiscountsLoading(_item);
        }

        public ApplicableManualDiscount GetApplicableManualDiscountAtIndex(int index)
        {
            // Calling this before a load has finished throws InvalidOperationException.
            if (_rawLoadedItems == null)
            {
                throw new InvalidOperationException();
            }

            if (!_loadedItems.ContainsKey(index))
            {
                // Converts the sequence to an array on each cache miss; an index outside the
                // loaded range throws from the array access.
                var rawDiscount = _rawLoadedItems.ToArray()[index];
                var discount = TransformRawDiscount(rawDiscount);
                _loadedItems.Add(index, discount);
            }

            return _loadedItems[index];
        }

        public IEnumerator<ApplicableManualDiscount> GetEnumerator()
        {
            // The index is local to this call, so each enumeration counts from zero and lines up
            // with the keys used by GetApplicableManualDiscountAtIndex.
            var index = 0;
            return _rawLoadedItems.Select(d => {
                ApplicableManualDiscount discount;
                if (_loadedItems.ContainsKey(index))
                {
                    discount = _loadedItems[index];
                }
                else
                {
                    discount = TransformRawDiscount(d);
                    _loadedItems.Add(index, discount);
                }

                index++;
                return discount;
            }).GetEnumerator();
        }

        internal void HandleLoadItemsFinished(IEnumerable<Discount> loadedItems)
        {
            // Replacing the raw list makes the old wrappers stale, so the cache must be cleared in
            // the same step.
            _rawLoadedItems = loadedItems;
            _loadedItems.Clear();

            // The event carries a Reset action and the new item count, so listeners rebuild from
            // scratch.
            if (BusinessCollectionChanged != null)
            {
                BusinessCollectionChanged.Invoke(this, new BusinessCollectionChangedArgs(
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), _rawLoadedItems.Count()));
            }
        }

        private ApplicableManualDiscount TransformRawDiscount(Discount rawDiscount)
        {
            // One query per transformed discount; its result goes to the caller through the
            // _loadedItems cache.
            var allowedValuesCount = DatabaseContext.Current.Database.ExecuteScalar<int>(CountAllowedValues,
                true, new DbIntParameter("discountInternalId", rawDiscount.DiscountInternalId));

            // With no allowed values the user may enter any value; otherwise one of the
            // restricted-value wrappers is used. For example, a Percentage discount with 3 allowed
            // values becomes ApplicableManualPercentageDiscountWithRestrictedValue.
            if (allowedValuesCount == 0)
            {
                if (rawDiscount.ValueType == DiscountValueType.Absolute)
                {
                    return new ApplicableManualSpecialPrice(rawDiscount, _draft, _item);
                }
                else if (rawDiscount.ValueType == DiscountValueType.Percentage)
                {
                    return new ApplicableManualPercentageDiscount(rawDiscount, _draft, _item);
                }
                else
                {
                    // Any value type other than Absolute or Percentage falls through to the
                    // value-discount wrapper.
                    return new ApplicableManualValueDiscount(rawDiscount, _draft, _item);
                }
            }
            else
            {
                if (rawDiscount.ValueType == DiscountValueType.Absolute)
                {
                    return new ApplicableManualSpecialPriceWithRestrictedValue(rawDiscount, _draft, _item);
                }
                else if (rawDiscount.ValueType == DiscountValueType.Percentage)
                {
                    return new ApplicableManualPercentageDiscountWithRestrictedValue(rawDiscount, _draft, _item);
                }
                else
                {
                    return new ApplicableManualValueDiscountWithRestrictedValue(rawDiscount, _draft, _item);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
