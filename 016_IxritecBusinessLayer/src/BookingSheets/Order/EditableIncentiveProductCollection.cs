/*
 * Keeps the editable incentive products of one booking sheet order in two lists. The first is a
 * full list, built once from the products of the order's booking sheet definition. The second is a
 * working list that LoadItems fills with every product, only filled ones or only unfilled ones.
 * LoadItems must run before Count or either lookup, which throw InvalidOperationException until
 * then. Enumeration does not check this and simply reads the working list, which is empty before
 * the first load. An entry counts as filled when it has both a quantity and a unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class EditableIncentiveProductCollection: IEnumerable<EditableIncentiveProduct>
    {
        private readonly BookingSheetOrder _bookingSheetOrder;
        /// <summary>
        /// Working list read by the lookups, Count and enumeration. It starts empty, so enumerating
        /// before any load yields nothing instead of failing.
        /// </summary>
        private List<EditableIncentiveProduct> _inceniveProduct = new List<EditableIncentiveProduct>();
        /// <summary>
        /// Null until InitIncentiveProduct first runs and never rebuilt after that. Reloading with
        /// another filter therefore reuses the same item objects, and edits made to them survive.
        /// </summary>
        private List<EditableIncentiveProduct> _allInceniveProduct;

        internal EditableIncentiveProductCollection(BookingSheetOrder bookingSheetOrder)
        {
            _bookingSheetOrder = bookingSheetOrder;
        }

        internal bool IsLoaded { get; private set; }

        internal List<EditableIncentiveProduct> FilledInceniveProducts
        {
            get {
                // Filters the working list, not the full list, so it only sees products the last
                // load kept. It returns a fresh list on each call.
                return _inceniveProduct.Where(x => x.Quantity.HasValue && x.Unit != null).ToList();
            }
        }

        public IEnumerable<int> LoadItems()
        {
            InitIncentiveProduct();

            // ToList copies the list but not the items. Filtering never removes products from the
            // full list, and edits to an item show in both lists.
            _inceniveProduct = _allInceniveProduct.ToList();

            IsLoaded = true;
            // Select runs lazily over this list instance. A later LoadItems replaces the field but
            // not sequences already handed out. Value is read during enumeration, so a product
            // without an id throws at that point.
            return _inceniveProduct.Select(x => x.ProductInternalId.Value);
        }

        public IEnumerable<int> LoadItems(IncentiveProductCollectionFilterBuilder filterBuilder)
        {
            InitIncentiveProduct();

            // When both flags are set, FilledIncentiveProductsOnly takes precedence.
            if (filterBuilder.FilledIncentiveProductsOnly)
            {
                _inceniveProduct = _allInceniveProduct.Where(x => x.Quantity.HasValue && x.Unit != null).ToList();
            }
            else if (filterBuilder.NonFilledIncentiveProductsOnly)
            {
                // Exact complement of the filled test. For example, quantity 5 with no unit is
                // unfilled here.
                _inceniveProduct = _allInceniveProduct.Where(x => !x.Quantity.HasValue || x.Unit == null).ToList();
            }
            else
            {
                _inceniveProduct = _allInceniveProduct.ToList();
            }

            IsLoaded = true;
            return _inceniveProduct.Select(x => x.ProductInternalId.Value);
        }

        public int Count()
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            return _inceniveProduct.Count;
        }

        public EditableIncentiveProduct GetEditableInceniveProduct(int productInternalId)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // Returns null when no loaded product has this id, including products that the last
            // filter dropped.
            return _inceniveProduct.FirstOrDefault(x => x.ProductInternalId == productInternalId);
        }

        public EditableIncentiveProduct GetEditableInceniveProductAtIndex(int index)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // The list indexer requires 0 <= index < Count(), otherwise it throws
            // ArgumentOutOfRangeException.
            return _inceniveProduct[index];
        }

        public IEnumerator<EditableIncentiveProduct> GetEnumerator()
        {
            return _inceniveProduct.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator ();
        }

        private void InitIncentiveProduct()
        {
            if (_allInceniveProduct == null)
            {
                var productCollection = new ProductCollection(_bookingSheetOrder.BookingSheetDefinition);
                // Each key from ProductCollection is wrapped together with a reference back to the
                // order.
                _allInceniveProduct = productCollection.LoadItems().Select(pk => new EditableIncentiveProduct(pk, _bookingSheetOrder)).ToList();
            }
        }
    }
}
