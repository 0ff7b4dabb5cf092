/*
 * Holds the product groups of one official booking sheet order and exposes a filtered view of
 * them. The full list is built once, on the first load, from the definition's product groups
 * limited by the order's customer, user and sales team. Each group runs its own database query
 * when created. Each LoadItems call replaces the view with all groups or with a subset chosen by
 * filled state and product filter. Count and the lookup methods work on that view and require a
 * prior load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class OfficialBookingSheetOrderProductGroupCollection : IEnumerable<OfficialBookingSheetOrderProductGroup>
    {
        private readonly OfficialBookingSheetOrder _bookingSheetOrder;
        /// <summary>
        /// Current filtered view; it starts empty, so enumerating before any load yields nothing.
        /// </summary>
        private List<OfficialBookingSheetOrderProductGroup> _productGroups;
        /// <summary>
        /// Every group of the order, built once by InitProductGroup; FilledProductGroups and
        /// AllProductGroups read this list rather than the view, so they need a prior load.
        /// </summary>
        private List<OfficialBookingSheetOrderProductGroup> _allProductGroups;

        internal OfficialBookingSheetOrderProductGroupCollection(OfficialBookingSheetOrder bookingSheetOrder)
        {
            _productGroups = new List<OfficialBookingSheetOrderProductGroup>();

            _bookingSheetOrder = bookingSheetOrder;
        }

        internal bool IsLoaded { get; private set; }

        /// <summary>
        /// Recomputed on each access, so groups whose confirmed quantity changed after loading are
        /// reflected.
        /// </summary>
        internal List<OfficialBookingSheetOrderProductGroup> FilledProductGroups => _allProductGroups.Where(x => x.SumConfirmedQty != null).ToList();

        internal List<OfficialBookingSheetOrderProductGroup> AllProductGroups => _allProductGroups.ToList();

        /// <summary>
        /// Unfiltered load: the view becomes a copy of every group.
        /// </summary>
        public IEnumerable<int> LoadItems()
        {
            InitProductGroup();
            _productGroups = _allProductGroups.ToList();
            IsLoaded = true;

            return _productGroups.Select(x => x.ProductGroupInternalId);
        }

        /// <summary>
        /// Filled-only with Suggested gives an empty view; filled-only with no filter or Confirmed
        /// keeps groups with a confirmed quantity. Non-filled with Suggested keeps all groups;
        /// non-filled with no filter or Confirmed keeps groups holding unfilled products. Other
        /// filter values keep the previous view, and with neither flag the view is the full list
        /// itself, not a copy.
        /// </summary>
        public IEnumerable<int> LoadItems(BookingSheetOrderProductGroupCollectionFilterBuilder filterBuilder)
        {
            InitProductGroup();

            if(filterBuilder.FilledBookingSheetProductGroupsOnly)
            {
                if (filterBuilder.FilteredProductsOnly == FilteredBookingSheetOrderProductsOnly.Suggested)
                {
                    _productGroups = new List<OfficialBookingSheetOrderProductGroup>();
                }
                else if (filterBuilder.FilteredProductsOnly == null || filterBuilder.FilteredProductsOnly == FilteredBookingSheetOrderProductsOnly.Confirmed)
                {
                    _productGroups = _allProductGroups.Where(x => x.SumConfirmedQty != null).ToList();
                }
            }
            else if(filterBuilder.NonFilledBookingSheetProductGroupsOnly)
            {
                if (filterBuilder.FilteredProductsOnly == FilteredBookingSheetOrderProductsOnly.Suggested)
                {
                    _productGroups = _allProductGroups.ToList();
                }
                else if (filterBuilder.FilteredProductsOnly == null || filterBuilder.FilteredProductsOnly == FilteredBookingSheetOrderProductsOnly.Confirmed)
                {
                    _productGroups = _allProductGroups.Where(x => x.ContainsNonFilledConfirmedProducts).ToList();
                }
            }
            else
            {
                _productGroups = _allProductGroups;
            }
            
            IsLoaded = true;

            return _productGroups.Select(x => x.ProductGroupInternalId);
        }

        public Int32 Count()
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            return _productGroups.Count;
        }

        /// <summary>
        /// Returns null when the id is not in the current view, even if the group exists in the
        /// full list.
        /// </summary>
        public OfficialBookingSheetOrderProductGroup GetOfficialBookingSheetOrderProductGroup(Int32 productGroupInternalId)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            return _productGroups.FirstOrDefault(x => x.ProductGroupInternalId == productGroupInternalId);
        }

        public OfficialBookingSheetOrderProductGroup GetOfficialBookingSheetOrderProductGroupAtIndex(Int32 index)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // The index refers to the filtered view, not to the full list.
            return _productGroups[index];
        }

        /// <summary>
        /// Enumerates the current view without the load check used by the other members.
        /// </summary>
        public IEnumerator<OfficialBookingSheetOrderProductGroup> GetEnumerator()
        {
            return _productGroups.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Builds the groups only while the full list is unset, so later loads reuse the same group
        /// objects and the values they cached.
        /// </summary>
        private void InitProductGroup()
        {
            if (_allProductGroups == null)
            {
                var productGroupCollection = new OfficialBookingSheetProductGroupCollection(_bookingSheetOrder.OfficialBookingSheetDefinition);

                productGroupCollection.SetOnlyProductsWithCorrectBudget(_bookingSheetOrder.Customer, _bookingSheetOrder.User, _bookingSheetOrder.BookingSheetDefinition.SalesTeam);

                _allProductGroups = productGroupCollection.LoadItems().Select(pk => new OfficialBookingSheetOrderProductGroup(pk, _bookingSheetOrder)).ToList();
            }
        }
    }
}
