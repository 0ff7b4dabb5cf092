/*
 * Lazily builds the confirmed and suggested order products for one product group of an editable
 * booking sheet order, and then exposes a chosen view of them. The first load runs
 * InitProductGroup, which asks a SuggestedBookingSheetProductCollection for products filtered by
 * the order's customer, user and sales team. It wraps each returned key in a
 * ConfirmedSuggestedBookingSheetOrderProduct and caches the result in _allProducts for later
 * loads. A LoadItems overload then picks the current view, _products, from that cache. Count and
 * both lookups throw InvalidOperationException until one LoadItems overload has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class ConfirmedSuggestedBookingSheetOrderProductCollection : IEnumerable<ConfirmedSuggestedBookingSheetOrderProduct>
    {
        private readonly ConfirmedSuggestedBookingSheetOrderProductGroup _confirmedSuggestedBookingSheetOrderProductGroup;
        private readonly EditableBookingSheetOrder _bookingSheetOrder;
        /// <summary>
        /// Stays null until InitProductGroup fills it, after which it is built only once per
        /// instance. The Filled and NotFilled properties read it directly, so they need a LoadItems
        /// call first.
        /// </summary>
        private List<ConfirmedSuggestedBookingSheetOrderProduct> _allProducts;
        /// <summary>
        /// Holds the current view and starts empty, so enumerating before any load yields no items.
        /// </summary>
        private List<ConfirmedSuggestedBookingSheetOrderProduct> _products;

        internal ConfirmedSuggestedBookingSheetOrderProductCollection(ConfirmedSuggestedBookingSheetOrderProductGroup confirmedSuggestedBookingSheetOrderProductGroup, EditableBookingSheetOrder bookingSheetOrder)
        {
            _confirmedSuggestedBookingSheetOrderProductGroup = confirmedSuggestedBookingSheetOrderProductGroup;
            _bookingSheetOrder = bookingSheetOrder;
            _products = new List<ConfirmedSuggestedBookingSheetOrderProduct>();
        }

        internal bool IsLoaded { get; private set; }

        internal List<ConfirmedSuggestedBookingSheetOrderProduct> FilledProducts
        {
            // A product counts as filled when it has either quantity and also a unit. A product
            // with a quantity but a null Unit is left out.
            get { return _allProducts.Where(x => (x.ConfirmedQty.HasValue || x.SuggestedQty.HasValue) && x.Unit != null).ToList(); }
        }

        /// <summary>
        /// Returns a copy, so callers can change the returned list without touching the cache.
        /// </summary>
        internal List<ConfirmedSuggestedBookingSheetOrderProduct> AllProducts{ get { return _allProducts.ToList(); } }

        internal List<ConfirmedSuggestedBookingSheetOrderProduct> FilledConfirmedProducts
        {
            get { return _allProducts.Where(x => x.ConfirmedQty.HasValue && x.Unit != null).ToList(); }
        }

        internal List<ConfirmedSuggestedBookingSheetOrderProduct> NotFilledConfirmedProducts
        {
            // Exact complement of FilledConfirmedProducts, so each cached product appears in
            // exactly one of the two lists.
            get { return _allProducts.Where(x => !x.ConfirmedQty.HasValue || x.Unit == null).ToList(); }
        }

        internal List<ConfirmedSuggestedBookingSheetOrderProduct> FilledSuggestedProducts
        {
            get { return _allProducts.Where(x => x.SuggestedQty.HasValue && x.Unit != null).ToList(); }
        }

        internal List<ConfirmedSuggestedBookingSheetOrderProduct> NotFilledSuggestedProducts
        {
            get { return _allProducts.Where(x => !x.SuggestedQty.HasValue || x.Unit == null).ToList(); }
        }

        public IEnumerable<int> LoadItems()
        {
            InitProductGroup();
            // Takes a copy of the cache, so later changes to the view do not reach _allProducts.
            _products = _allProducts.ToList();
            IsLoaded = true;

            // Select runs on the list assigned just above, so a later load does not change the ids
            // returned here.
            return _products.Select(x => x.Product.ProductInternalId);
        }

        public IEnumerable<int> LoadItems(BookingSheetOrderProductCollectionFilterBuilder filterBuilder)
        {
            InitProductGroup();
            // If both flags are set, the filled branch wins. When FilteredProductsOnly has a
            // value, it chooses whether the suggested or the confirmed quantity decides.
            if (filterBuilder.FilledBookingSheetOrderProductsOnly)
            {
                // With no sub-filter, "filled" checks ConfirmedQty and Unit, matching
                // FilledConfirmedProducts.
                _products = filterBuilder.FilteredProductsOnly.HasValue ? GetFilledFilteredProductsOnly(filterBuilder)
                    : _allProducts.Where(x => x.ConfirmedQty.HasValue && x.Unit != null).ToList();
            }
            else if (filterBuilder.NonFilledBookingSheetOrderProductsOnly)
            {
                _products = filterBuilder.FilteredProductsOnly.HasValue ? GetNonFilledFilteredProductsOnly(filterBuilder)
                    : _allProducts.Where(x => !x.ConfirmedQty.HasValue || x.Unit == null).ToList();
            }
            else
            {
                // With no filter, the view is the cache list itself rather than a copy, unlike the
                // parameterless overload.
                _products = _allProducts;
            }

            IsLoaded = true;

            return _products.Select(x => x.Product.ProductInternalId);
        }

        public int Count()
        {
            if (!IsLoaded)
                throw new InvalidOperationException();

            return _products.Count;
        }

        public ConfirmedSuggestedBookingSheetOrderProduct GetConfirmedSuggestedBookingSheetOrderProduct(int productInternalId)
        {
            if (!IsLoaded)
                throw new InvalidOperationException();

            // Skips entries whose Product is null and returns the first match. It returns null
            // when no entry in the current view has this id.
            return _products.FirstOrDefault(x => x.Product != null && x.Product.ProductInternalId == productInternalId);
        }

        public ConfirmedSuggestedBookingSheetOrderProduct GetConfirmedSuggestedBookingSheetOrderProductAtIndex(int index)
        {
            if (!IsLoaded)
                throw new InvalidOperationException();

            // Indexes into the current view, not the cache. An index outside 0 to Count()-1 makes
            // the List indexer throw ArgumentOutOfRangeException.
            return _products[index];
        }

        public IEnumerator<ConfirmedSuggestedBookingSheetOrderProduct> GetEnumerator()
        {
            // Has no IsLoaded check, so it enumerates whatever view is current.
            return _products.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void InitProductGroup()
        {
            // The null check makes every load after the first reuse the same wrapper objects, so
            // edits made to them persist across loads.
            if (_allProducts == null)
            {
                var g = new SuggestedBookingSheetProductCollection(_confirmedSuggestedBookingSheetOrderProductGroup);
                // The restriction is set before g.LoadItems, so it applies to the keys that call
                // returns.
                g.SetOnlyProductsWithCorrectBudget(_bookingSheetOrder.Customer, _bookingSheetOrder.User, _bookingSheetOrder.BookingSheetDefinition.SalesTeam);
                _allProducts = g.LoadItems().Select(pk => new ConfirmedSuggestedBookingSheetOrderProduct(_confirmedSuggestedBookingSheetOrderProductGroup, _bookingSheetOrder, pk)).ToList();
            }
        }

        private List<ConfirmedSuggestedBookingSheetOrderProduct> GetFilledFilteredProductsOnly(BookingSheetOrderProductCollectionFilterBuilder filterBuilder)
        {
            switch (filterBuilder.FilteredProductsOnly)
            {
                case FilteredBookingSheetOrderProductsOnly.Suggested:
                    return _allProducts.Where(x => x.SuggestedQty.HasValue && x.Unit != null).ToList();
                case FilteredBookingSheetOrderProductsOnly.Confirmed:
                    return _allProducts.Where(x => x.ConfirmedQty.HasValue && x.Unit != null).ToList();
                default:
                    // Reached when FilteredProductsOnly holds a value other than Suggested or
                    // Confirmed.
                    throw new NotSupportedException("Unknown filter " + filterBuilder.FilteredProductsOnly.ToString());
            }
        }

        private List<ConfirmedSuggestedBookingSheetOrderProduct> GetNonFilledFilteredProductsOnly(BookingSheetOrderProductCollectionFilterBuilder filterBuilder)
        {
            switch (filterBuilder.FilteredProductsOnly)
            {
                case FilteredBookingSheetOrderProductsOnly.Suggested:
                    return _allProducts.Where(x => !x.SuggestedQty.HasValue || x.Unit == null).ToList();
                case FilteredBookingSheetOrderProductsOnly.Confirmed:
                    return _allProducts.Where(x => !x.ConfirmedQty.HasValue || x.Unit == null).ToList();
                default:
                    throw new NotSupportedException("Unknown filter " + filterBuilder.FilteredProductsOnly.ToString());
            }
        }
    }
}
