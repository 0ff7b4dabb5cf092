/*
 * Holds one order-row type together with the manual discounts that can be bulk-applied to rows of
 * that type. As more order products are checked, IntersectAplicableManualDiscounts removes
 * discounts that a product lacks and attaches that product's business-layer discount to each one
 * kept. ApplyManualDiscountAsync then applies only the discounts the user has given a value, and
 * ClearAllDiscounts resets those values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using blApplicableManualDiscount = Ixritec.BusinessLayer.Documents.Orders.ApplicableManualDiscount;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Represents object which contains ordered row type and list of available discounts for these rows
    /// for bulk update purpose.
    /// </summary>
    public class ManualDiscountBulkUpdateOrderItemType
    {
        private readonly CodelistItem _type;
        /// <summary>
        /// This list is narrowed in place by IntersectAplicableManualDiscounts, so its contents
        /// shrink as more products are compared.
        /// </summary>
        private readonly List<BulkUpdateApplicableManualDiscount> _discounts;
        internal ManualDiscountBulkUpdateOrderItemType(CodelistItem type, List<BulkUpdateApplicableManualDiscount> discounts)
        {
            _type = type;
            _discounts = discounts;
        }

        /// <summary>
        /// Returns item row type <see cref="CodelistItem"/>.
        /// </summary>
        public CodelistItem Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Returns a collection of available discounts <see cref="BulkUpdateApplicableManualDiscount"/>
        /// </summary>
        public CollectionPresenter<BulkUpdateApplicableManualDiscount> AplicableManualDiscounts
        {
            // Each read wraps the current list in a new presenter, so removals made earlier show
            // up in the returned count.
            get { return new CollectionPresenter<BulkUpdateApplicableManualDiscount>(_discounts); }
        }

        /// <summary>
        /// Clears all discounts which contains a value.
        /// </summary>
        public void ClearAllDiscounts()
        {
            foreach (BulkUpdateApplicableManualDiscount discount in _discounts)
            {
                discount.ClearValue();
            }
        }

        /// <summary>
        /// Matches discounts by ManualDiscountInternalId. For example, if this type holds discounts
        /// 1, 2 and 3 and the dictionary holds 1 and 3, then 1 and 3 each gain that product's
        /// business discount, and 2 is removed.
        /// </summary>
        internal void IntersectAplicableManualDiscounts(Dictionary<int, ApplicableManualDiscount> orderProductTypeDiscounts)
        {
            List<int> removeIndexes = new List<int>();
            int i = 0;
            foreach (BulkUpdateApplicableManualDiscount discount in _discounts)
            {
                if (orderProductTypeDiscounts.ContainsKey(discount.BlApplicableManualDiscount.ManualDiscountInternalId))
                {
                    discount.AddBlDiscount(orderProductTypeDiscounts[discount.BlApplicableManualDiscount.ManualDiscountInternalId].BlApplicableManualDiscountBl);
                }
                else
                {
                    removeIndexes.Add(i);
                }
                i++;
            }

            // The indexes are collected in ascending order, so removing from the end keeps the
            // earlier indexes valid. Removing index 0 first from [0, 2] would shift the item at 2
            // down to index 1.
            removeIndexes.Reverse();
            foreach (int index in removeIndexes)
            {
                _discounts.RemoveAt(index);
            }
        }

        internal async Task ApplyManualDiscountAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (BulkUpdateApplicableManualDiscount aplicableManualDiscount in _discounts)
                {
                    // Discounts without a value are skipped, so an empty field leaves that
                    // discount unchanged on every row.
                    if(aplicableManualDiscount.HasValue)
                        aplicableManualDiscount.ApplyManualDiscount();
                }
            });
        }
    }
}
