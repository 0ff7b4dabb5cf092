/*
 * Keeps the items of one editable audit in two stores: a dictionary by item id for lookup and
 * counting, and a list that sets enumeration and positional order. Adding builds the right item
 * subclass for a material or product, and it rejects duplicates and items of the wrong material
 * type. Removing clears the item from both stores and from the duplicate-tracking sets, so it can
 * be added again. LoadItems sorts the list by product name, and items added later are appended
 * after the sorted ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public class EditablePosAuditItemCollection : IEnumerable<EditablePosAuditItem>
    {
        private readonly EditablePosAudit _editablePosAudit;
        /// <summary>
        /// Next item id, starting at 1 and only ever incremented, so ids stay unique even after
        /// removals. Example: add A (1), add B (2), remove A, and C then gets 3.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Product ids of non-serial new items only. Serial-number products are not recorded here,
        /// so they can be added as new items again and again.
        /// </summary>
        private readonly HashSet<int> _productIdsWhoSn;
        private readonly HashSet<int> _posMaterialIds;
        private readonly Dictionary<int, EditablePosAuditItem> _allEditablePosAuditItems;
        private List<EditablePosAuditItem> _editablePosAuditItems;

        internal EditablePosAuditItemCollection(EditablePosAudit editablePosAudit)
        {
            _editablePosAudit = editablePosAudit;
            _currentIndex = 1;
            _productIdsWhoSn = new HashSet<int>();
            _posMaterialIds = new HashSet<int>();
            _allEditablePosAuditItems = new Dictionary<int, EditablePosAuditItem>();
            _editablePosAuditItems = new List<EditablePosAuditItem>();
        }

        /// <summary>
        /// Rejects a material already in the audit or, in a partial audit, a material of another
        /// type. The id is recorded before the item is built.
        /// </summary>
        public EditablePosAuditItem AddItem(PosMaterial posMaterial)
        {
            if (_posMaterialIds.Contains(posMaterial.PosMaterialInternalId) || !CheckIfProductHasValidPosMaterialType(posMaterial))
            {
                throw new InvalidOperationException();
            }
            _posMaterialIds.Add(posMaterial.PosMaterialInternalId);
            EditablePosAuditItem editablePosAuditItem;
            if (posMaterial.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
            {
                editablePosAuditItem = new EditablePosAuditItemWithSerialNumber(_currentIndex, _editablePosAudit,
                    (PosMaterialWithSerialNumber) posMaterial);
            }
            else
            {
                editablePosAuditItem = new EditablePosAuditItemWithoutSerialNumber(_currentIndex, _editablePosAudit,
                    (PosMaterialWithoutSerialNumber) posMaterial);
            }
            _allEditablePosAuditItems.Add(editablePosAuditItem.PosAuditItemInternalId, editablePosAuditItem);
            _editablePosAuditItems.Add(editablePosAuditItem);
            _currentIndex++;
            return editablePosAuditItem;
        }

        /// <summary>
        /// Requires a POS material product of the audit's type. A non-serial product may appear
        /// only once as a new item, while each serial-number addition makes a separate item.
        /// </summary>
        public EditablePosAuditItem AddNewItem(Product product)
        {
            if (_productIdsWhoSn.Contains(product.ProductInternalId) || !product.IsPosMaterial || !CheckIfProductHasValidPosMaterialType(product))
            {
                throw new InvalidOperationException();
            }

            EditablePosAuditItem editablePosAuditItem;
            if (product.IsProductWithSerialNumber)
            {
                editablePosAuditItem = new EditablePosAuditItemWithSerialNumber(_currentIndex, _editablePosAudit, product);
            }
            else
            {
                editablePosAuditItem = new EditablePosAuditItemWithoutSerialNumber(_currentIndex, _editablePosAudit, product);
                _productIdsWhoSn.Add(product.ProductInternalId);
            }
            _allEditablePosAuditItems.Add(editablePosAuditItem.PosAuditItemInternalId, editablePosAuditItem);
            _editablePosAuditItems.Add(editablePosAuditItem);
            _currentIndex++;
            return editablePosAuditItem;
        }

        /// <summary>
        /// Each step checks first, so removing an item that is not in the collection does nothing.
        /// Freeing the material or product id allows it to be added again.
        /// </summary>
        public void RemoveItem(EditablePosAuditItem item)
        {
            if (_allEditablePosAuditItems.ContainsKey(item.PosAuditItemInternalId))
            {
                _allEditablePosAuditItems.Remove(item.PosAuditItemInternalId);
            }
            if (_editablePosAuditItems.Contains(item))
            {
                _editablePosAuditItems.Remove(item);
            }
            if (item.PosMaterial != null)
            {
                if (_posMaterialIds.Contains(item.PosMaterial.PosMaterialInternalId))
                {
                    _posMaterialIds.Remove(item.PosMaterial.PosMaterialInternalId);
                }
            }
            else
            {
                if (_productIdsWhoSn.Contains(item.Product.ProductInternalId))
                {
                    _productIdsWhoSn.Remove(item.Product.ProductInternalId);
                }
            }
        }

        /// <summary>
        /// Reorders the list by product name, then returns the ids in that order. The Select is
        /// deferred and reads whichever list instance is current at this call.
        /// </summary>
        public IEnumerable<int> LoadItems()
        {
            SortCollection();
            return _editablePosAuditItems.Select(x => x.PosAuditItemInternalId);
        }

        public int Count()
        {
            // Counts the dictionary, which the add and remove methods keep in step with the list.
            return _allEditablePosAuditItems.Count();
        }

        public EditablePosAuditItem GetPosAuditItemAtIndex(int index)
        {
            // Returns null for an index outside the list rather than throwing. Positions follow
            // insertion order until LoadItems sorts.
            return _editablePosAuditItems.ElementAtOrDefault(index);
        }

        public EditablePosAuditItem GetPosAuditItem(int posAuditItemInternalId)
        {
            // Throws KeyNotFoundException for an unknown or removed id.
            return _allEditablePosAuditItems[posAuditItemInternalId];
        }

        internal IEnumerable<EditablePosAuditItem> AllPosAuditItems
        {
            // Yields the dictionary values, whose order need not match the list order.
            get { return _allEditablePosAuditItems.Values; }
        }

        public IEnumerator<EditablePosAuditItem> GetEnumerator()
        {
            return _editablePosAuditItems.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void SortCollection()
        {
            _editablePosAuditItems = _editablePosAuditItems.OrderBy(x => x.Product.Name).ToList();
        }

        /// <summary>
        /// A null audit type (full audit) accepts any product. Otherwise the product's type must be
        /// equal to the audit's type.
        /// </summary>
        private bool CheckIfProductHasValidPosMaterialType(Product product)
        {
            bool productHasValidPosMaterialType = true;
            if (_editablePosAudit.PosMaterialType != null)
            {
                productHasValidPosMaterialType = _editablePosAudit.PosMaterialType.Equals(product.PosMaterialType);
            }
            return productHasValidPosMaterialType;
        }
    }
}
