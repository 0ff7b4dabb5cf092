/*
 * Keeps an in-memory list of EditableLoadItem objects that are created from products, looked up by
 * internal id or position, and enumerated through an index-based enumerator built from
 * GetLoadItemAtIndex and the count at the moment enumeration begins.
 */
using System.Linq;

namespace Ixritec.BusinessLayer.Warehouses
{
    public class EditableLoadItemCollection : System.Collections.Generic.IEnumerable<EditableLoadItem>
    {
        /// <summary>
        /// Despite the name, this only empties the list.
        /// </summary>
        public void LoadItems()
        {
            _items.Clear();
        }
        public int Count()
        {
            return _items.Count;
        }
        public EditableLoadItem GetLoadItem(int loadItemInternalId)
        {
            // Returns the first item whose id matches, or null if none does.
            return _items.FirstOrDefault(x => x.LoadItemInternalId == loadItemInternalId);
        }
        public EditableLoadItem GetLoadItemAtIndex(int index)
        {
            // An out-of-range index yields null rather than throwing.
            return _items.ElementAtOrDefault(index);
        }
        public EditableLoadItem AddLoadItem(Products.Product product)
        {
            var loadItem = new EditableLoadItem(product);
            _items.Add(loadItem);
            return loadItem;
        }
        public void RemoveLoadItem(EditableLoadItem editableLoadItem)
        {
            // Removes the first equal item and does nothing if it is absent.
            _items.Remove(editableLoadItem);
        }
        private readonly System.Collections.Generic.List<EditableLoadItem> _items = new System.Collections.Generic.List<EditableLoadItem>();
        public System.Collections.Generic.IEnumerator<EditableLoadItem> GetEnumerator()
        {
            // The count is read once here, when the enumerator is created.
            return new Infrastructure.BusinessObjectCollectionEnumerateor<EditableLoadItem>(GetLoadItemAtIndex, Count());
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
