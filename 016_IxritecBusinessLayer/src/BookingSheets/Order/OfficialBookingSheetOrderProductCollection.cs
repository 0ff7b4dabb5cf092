/*
 * Holds the products of one product group within an official booking sheet order and picks which
 * of them are visible. InitProductGroup builds the full list once. It takes the product ids from
 * an OfficialBookingSheetProductCollection restricted by budget to the order's customer, user and
 * sales team, and constructs an OfficialBookingSheetOrderProduct for each id, each running its own
 * query. LoadItems selects the visible subset into _products and marks the collection loaded.
 * Count and the lookup methods throw InvalidOperationException until then. A product counts as
 * filled only when both ConfirmedQty and Unit are set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class OfficialBookingSheetOrderProductCollection : IEnumerable<OfficialBookingSheetOrderProduct>
    {
        private readonly OfficialBookingSheetOrderProductGroup _officialBookingSheetOrderProductGroup;
        private readonly OfficialBookingSheetOrder _officialBookingSheetOrder;
        /// <summary>
        /// Null until the first LoadItems call. FilledProducts, NotFilledProducts and AllProducts
        /// read it directly, so they need LoadItems to have run first.
        /// </summary>
        private List<OfficialBookingSheetOrderProduct> _allProducts;
        /// <summary>
        /// The subset chosen by the last LoadItems call. It starts as an empty list, so enumerating
        /// before loading yields nothing.
        /// </summary>
        private List<OfficialBookingSheetOrderProduct> _products;
        internal OfficialBookingSheetOrderProductCollection(OfficialBookingSheetOrderProductGroup officialBookingSheetOrderProductGroup, OfficialBookingSheetOrder officialBookingSheetOrder)
        {
            _officialBookingSheetOrderProductGroup = officialBookingSheetOrderProductGroup;
            _officialBookingSheetOrder = officialBookingSheetOrder;
            _products = new List<OfficialBookingSheetOrderProduct>();
        }

        internal bool IsLoaded { get; private set; }

        /// <summary>
        /// Builds a new list on each call from the current state of every product.
        /// </summary>
        internal List<OfficialBookingSheetOrderProduct> FilledProducts
        {
            get { return _allProducts.Where(x => x.ConfirmedQty != null && x.Unit != null).ToList(); }
        }

        internal List<OfficialBookingSheetOrderProduct> NotFilledProducts
        {
            get { return _allProducts.Where(x => x.ConfirmedQty == null || x.Unit == null).ToList(); }
        }

        internal List<OfficialBookingSheetOrderProduct> AllProducts
        {
            get { return _allProducts.ToList(); }
        }

        /// <summary>
        /// Shows all products as a copy of the full list. The returned ids are projected lazily
        /// over that copy.
        /// </summary>
        public IEnumerable<int> LoadItems()
        {
            InitProductGroup();
            _products = _allProducts.ToList();
            IsLoaded = true;
            return _products.Select(x => x.Product.ProductInternalId);
        }

        /// <summary>
        /// If both filled and non-filled flags are set, the filled branch wins. Filled with
        /// Suggested gives an empty list, and filled with Confirmed or no filter gives the filled
        /// products. Non-filled with Suggested gives all products, and non-filled with Confirmed or
        /// no filter gives the unfilled ones.
        /// </summary>
        public IEnumerable<int> LoadItems(BookingSheetOrderProductCollectionFilterBuilder filterBuilder)
        {            
            InitProductGroup();
            if (filterBuilder.FilledBookingSheetOrderProductsOnly)
            {
                if (filterBuilder.FilteredProductsOnly != null)
                {
                    switch (filterBuilder.FilteredProductsOnly.Value)
                    {
                        case FilteredBookingSheetOrderProductsOnly.Suggested:
                            {
                                _products = new List<OfficialBookingSheetOrderProduct>();
                                break;
                            }
                        case FilteredBookingSheetOrderProductsOnly.Confirmed:
                            {
                                _products = _allProducts.Where(x => x.ConfirmedQty != null && x.Unit != null).ToList();
                                break;
                            }
                    }
                }
                else
                    _products = _allProducts.Where(x => x.ConfirmedQty != null && x.Unit != null).ToList();
            }
            else if (filterBuilder.NonFilledBookingSheetOrderProductsOnly)
            {
                if (filterBuilder.FilteredProductsOnly != null)
                {
                    switch (filterBuilder.FilteredProductsOnly.Value)
                    {
                        case FilteredBookingSheetOrderProductsOnly.Suggested:
                            {
                                _products = _allProducts.ToList();
                                break;
                            }
                        case FilteredBookingSheetOrderProductsOnly.Confirmed:
                            {
                                _products = _allProducts.Where(x => x.ConfirmedQty == null || x.Unit == null).ToList();
                                break;
                            }
                    }
                }
                else
                    _products = _allProducts.Where(x => x.ConfirmedQty == null || x.Unit == null).ToList();
            }
            else 
            {
                // With no filter flags, this shares the full list instance rather than copying it
                // as the other branches do.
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

        public OfficialBookingSheetOrderProduct GetOfficialBookingSheetOrderProduct(int productInternalId)
        {
            if (!IsLoaded)
                throw new InvalidOperationException();
            // Returns the first match, or null when none matches. Products with a null Product are
            // skipped, not compared.
            return _products.FirstOrDefault(x => x.Product != null && x.Product.ProductInternalId == productInternalId);
        }

        public OfficialBookingSheetOrderProduct GetOfficialBookingSheetOrderProductAtIndex(int index)
        {
            if (!IsLoaded)
                throw new InvalidOperationException();
            // An out-of-range index throws from the underlying List.
            return _products[index];
        }
        
        /// <summary>
        /// Unlike Count and the lookups, this does not check IsLoaded.
        /// </summary>
        public IEnumerator<OfficialBookingSheetOrderProduct> GetEnumerator()
        {
            return _products.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Builds the product list only on the first call. Later LoadItems calls with other filters
        /// reuse the same product objects and do not query again.
        /// </summary>
        private void InitProductGroup()
        {
            if (_allProducts == null)
            {
                var productCollection = new OfficialBookingSheetProductCollection(_officialBookingSheetOrderProductGroup);
                productCollection.SetOnlyProductsWithCorrectBudget(_officialBookingSheetOrder.Customer, _officialBookingSheetOrder.User, _officialBookingSheetOrder.BookingSheetDefinition.SalesTeam);
                _allProducts = productCollection.LoadItems().Select(pk => new OfficialBookingSheetOrderProduct(_officialBookingSheetOrderProductGroup, _officialBookingSheetOrder, pk)).ToList();
            }
        }
    }
}
