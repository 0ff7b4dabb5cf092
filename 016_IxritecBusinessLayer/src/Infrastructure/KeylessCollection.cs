/*
 * Abstract list-backed collection that keeps insertion order and allows duplicates. It offers the
 * same Count and enumeration surface as the keyed variant, with protected add and remove.
 */
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public abstract class KeylessCollection<TItem> : IEnumerable<TItem>
        where TItem : class
    {
        private readonly List<TItem> _items;

        protected KeylessCollection()
        {
            _items = new List<TItem>();
        }

        public int Count()
        {
            return _items.Count;
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            return new BusinessObjectCollectionEnumerateor<TItem>(GetObjectAtIndex, Count());
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected TItem GetObjectAtIndex(int index)
        {
            // The index must be between 0 and Count-1, otherwise the list throws
            // ArgumentOutOfRangeException.
            return _items[index];
        }

        protected virtual void AddItem(TItem item)
        {
            _items.Add(item);
        }

        protected virtual void RemoveItem(TItem item)
        {
            // Removes only the first equal item under default equality, which is reference
            // identity unless the item type overrides Equals. An item that is not in the list is
            // ignored.
            _items.Remove(item);
        }
    }
}
