/*
 * Keeps one change-tracking object per product internal id for a product group's rebates. Callers
 * use it to record rebates, ask whether any rebate changed, reset all trackers, and drop entries
 * whose WasChecked is false.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.BusinessLayer.BookingSheets.Order.Repository
{
    internal class ProductGroupRebateRepository
    {
        private readonly Dictionary<int,BookingSheetGroupRebateChangedObject> _rebateDictionary;

        internal ProductGroupRebateRepository()
        {
            _rebateDictionary = new Dictionary<int, BookingSheetGroupRebateChangedObject>();
        }

        /// <summary>
        /// A new id gets a fresh tracker; a repeated id updates its existing tracker instead of
        /// failing on a duplicate key.
        /// </summary>
        internal void AddProductToRebate(int productInternalId, decimal rebate)
        {
            if (!_rebateDictionary.ContainsKey(productInternalId))
            {
                _rebateDictionary.Add(productInternalId, new BookingSheetGroupRebateChangedObject(rebate));
            }
            else
            {
                _rebateDictionary[productInternalId].SetNewRebate(rebate);
            }
        }

        /// <summary>
        /// Returns false when no products have been added.
        /// </summary>
        internal bool HasAnyRebateChanged()
        {
            return _rebateDictionary.Values.Any(x=> x.HasRebateChanged);
        }

        internal void RemoveEmptyRebates()
        {
            // Keys are copied to a list first, because removing entries from a Dictionary while
            // enumerating it throws.
            foreach (var productId in _rebateDictionary.Where(x=>!x.Value.WasChecked).Select(x=> x.Key).ToList())
            {
                _rebateDictionary.Remove(productId);
            }
        }

        internal void ResetRebates()
        {
            foreach (var bookingSheetGroupRebateChangedObject in _rebateDictionary.Values)
            {
                bookingSheetGroupRebateChangedObject.Reset();
            }
        }
    }
}
