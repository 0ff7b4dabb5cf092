/*
 * Presents the product groups of a suggested booking sheet order and lets callers narrow them by
 * whether suggested or confirmed quantities are filled. The full set is built once, on the first
 * LoadItems call, from the suggested booking sheet definition, restricted to products with a
 * correct budget for the order's customer, user and sales team. Each LoadItems call then picks the
 * visible subset that Count, the lookup methods and enumeration use. Count and the lookups throw
 * InvalidOperationException until some LoadItems call has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class SuggestedBookingSheetOrderProductGroupCollection:IEnumerable<SuggestedBookingSheetOrderProductGroup>
    {
        private readonly SuggestedBookingSheetOrder _bookingSheetOrder;        
        /// <summary>
        /// _productGroups is the current visible subset and starts empty, so enumerating before
        /// LoadItems yields nothing; _allProductGroups stays null until InitProductGroup runs.
        /// </summary>
        private List<SuggestedBookingSheetOrderProductGroup> _productGroups;
        private List<SuggestedBookingSheetOrderProductGroup> _allProductGroups;

        internal SuggestedBookingSheetOrderProductGroupCollection(SuggestedBookingSheetOrder bookingSheetOrder)
        {
            _productGroups = new List<SuggestedBookingSheetOrderProductGroup>();
            _bookingSheetOrder = bookingSheetOrder;            
        }

        internal bool IsLoaded { get; private set; }
        /// <summary>
        /// These properties read _allProductGroups, which is null before a LoadItems call; a group
        /// counts as filled when its sum is non-null, so a sum of zero is still filled.
        /// </summary>
        internal List<SuggestedBookingSheetOrderProductGroup> FilledConfirmedProductGroups => _allProductGroups.Where(x => x.SumConfirmedQty != null).ToList();
        internal List<SuggestedBookingSheetOrderProductGroup> FilledSuggestedProductGroups => _allProductGroups.Where(x => x.SumSuggestedQty != null).ToList();
        internal List<SuggestedBookingSheetOrderProductGroup> FilledProductGroups => _allProductGroups.Where(x => x.SumConfirmedQty != null || x.SumSuggestedQty != null).ToList();
        internal List<SuggestedBookingSheetOrderProductGroup> AllProductGroups => _allProductGroups.ToList();

        public IEnumerable<int> LoadItems()
        {
            InitProductGroup();

            // Takes a copy, so later changes to _productGroups leave the full list untouched.
            _productGroups = _allProductGroups.ToList();
                        
            IsLoaded = true;

            return _productGroups.Select(x => x.ProductGroupInternalId);
        }

        /// <summary>
        /// Filled-only takes precedence when both filter flags are set. With FilteredProductsOnly
        /// null, filled means either sum is set and non-filled means both sums are null; a value
        /// the switch does not match leaves the previous selection in place.
        /// </summary>
        public IEnumerable<int> LoadItems(BookingSheetOrderProductGroupCollectionFilterBuilder filterBuilder)
        {
            InitProductGroup();

            if (filterBuilder.FilledBookingSheetProductGroupsOnly)
            {
	            switch (filterBuilder.FilteredProductsOnly)
	            {
		            case FilteredBookingSheetOrderProductsOnly.Suggested:
		                _productGroups = _allProductGroups.Where(x => x.SumSuggestedQty != null).ToList();
		                break;
		            case FilteredBookingSheetOrderProductsOnly.Confirmed:
		                _productGroups = _allProductGroups.Where(x => x.SumConfirmedQty != null).ToList();
		                break;
		            case null:
                        _productGroups = _allProductGroups.Where(x => x.SumConfirmedQty != null || x.SumSuggestedQty != null).ToList();
                        break;
                }
            }
            else if (filterBuilder.NonFilledBookingSheetProductGroupsOnly)
            {
	            switch (filterBuilder.FilteredProductsOnly)
	            {
		            case FilteredBookingSheetOrderProductsOnly.Suggested:
		                _productGroups = _allProductGroups.Where(x => x.SumSuggestedQty == null).ToList();
		                break;
		            case FilteredBookingSheetOrderProductsOnly.Confirmed:
		                _productGroups = _allProductGroups.Where(x => x.SumConfirmedQty == null).ToList();
		                break;
		            case null:
                        _productGroups = _allProductGroups.Where(x => x.SumConfirmedQty == null && x.SumSuggestedQty == null).ToList();
                        break;
                }
            }
            else
            {
                // Unlike the parameterless overload, this shares the full list instead of copying
                // it.
                _productGroups = _allProductGroups;
            }
        
            IsLoaded = true;

            return _productGroups.Select(x => x.ProductGroupInternalId);
        }

        public int Count()
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            return _productGroups.Count;
        }

        public SuggestedBookingSheetOrderProductGroup GetSuggestedBookingSheetOrderProductGroup(int productGroupInternalId)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // Searches only the current subset, so a group hidden by the filter gives null.
            return _productGroups.FirstOrDefault(x => x.ProductGroupInternalId == productGroupInternalId);
        }

        public SuggestedBookingSheetOrderProductGroup GetSuggestedBookingSheetOrderProductGroupAtIndex(int index)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // An index outside the current subset throws ArgumentOutOfRangeException from the list
            // indexer.
            return _productGroups[index];
        }
		
        /// <summary>
        /// Enumerates the subset chosen by the latest LoadItems call.
        /// </summary>
        public IEnumerator<SuggestedBookingSheetOrderProductGroup> GetEnumerator()
        {
            return _productGroups.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void InitProductGroup()
        {
            // Runs only once per collection; later LoadItems calls reuse the same groups and only
            // reapply the filter.
            if (_allProductGroups == null)
            {
                var suggestedBookingSheetProductGroupCollection =
                    new SuggestedBookingSheetProductGroupCollection(_bookingSheetOrder
                        .SuggestedBookingSheetDefinition);

                
                suggestedBookingSheetProductGroupCollection.SetOnlyProductsWithCorrectBudget(
                    _bookingSheetOrder.Customer, _bookingSheetOrder.User, _bookingSheetOrder.BookingSheetDefinition.SalesTeam);

                _allProductGroups = suggestedBookingSheetProductGroupCollection.LoadItems()
                    .Select(pk => new SuggestedBookingSheetOrderProductGroup(pk, _bookingSheetOrder)).ToList();

                // Groups flagged SomeProductsNotUnit get their suggested rebate recalculated once,
                // right after creation.
                foreach (var group in _allProductGroups.Where(x => x.SomeProductsNotUnit))
                {
                    group.RecalculateSuggestedRebate(true);
                }
            }
        }
    }
}
