/*
 * Abstract dictionary-backed collection. Callers see only Count and enumeration, while subclasses
 * add, remove and fetch items by key through protected members.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public abstract class KeyCollection<TKey, TItem> : IEnumerable<TItem>
        where TItem : class
    {
        private readonly Dictionary<TKey, TItem> _items;

        protected KeyCollection()
        {
            _items = new Dictionary<TKey, TItem>();
        }

        public int Count()
        {
            return _items.Count;
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            // The count is taken when the enumerator is created, and items are then fetched by
            // position through GetObjectAtIndex.
            return new BusinessObjectCollectionEnumerateor<TItem>(GetObjectAtIndex, Count());
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected TItem GetObjectAtIndex(int index)
        {
            // Positions follow the dictionary's enumeration order. ElementAt walks the entries
            // from the start on each call.
            return _items.ElementAt(index).Value;
        }

        protected TItem GetObjectWithKey(TKey key)
        {
            // Throws KeyNotFoundException for a key that is not present.
            return _items[key];
        }

        protected virtual void AddItem(TKey key, TItem item)
        {
            // Dictionary.Add throws ArgumentException when the key is already present.
            _items.Add(key, item);
        }

        protected virtual void RemoveItem(TKey key)
        {
            // Removing a key that is not present does nothing.
            _items.Remove(key);
        }
    }
}
