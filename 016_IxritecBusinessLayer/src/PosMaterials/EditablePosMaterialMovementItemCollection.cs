/*
 * Generic store for editable movement items that keeps each item twice: in a dictionary keyed by
 * internal id for lookup and counting, and in a list that sets the order for enumeration and index
 * access. AddItem and RemoveItem update both together, and LoadItems reorders the list by product
 * name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.PosMaterials
{
	public abstract class EditablePosMaterialMovementItemCollection<T> :
		IEnumerable<T> where T : EditablePosMaterialMovementItem
	{
		private readonly Dictionary<int, T> _allEditablePosMaterialMovementItems;
		private List<T> _editablePosMaterialMovementItems;

		protected EditablePosMaterialMovementItemCollection()
		{
			_allEditablePosMaterialMovementItems = new Dictionary<int, T>();
			_editablePosMaterialMovementItems = new List<T>();
		}

		internal IEnumerable<T> AllPosMaterialMovementItems => _allEditablePosMaterialMovementItems.Values;

		protected void AddItem(T item)
		{
			// Dictionary.Add throws on a repeated internal id, so callers must hand out unique
			// ids; the throw happens before the list is touched.
			_allEditablePosMaterialMovementItems.Add(item.PosMaterialMovementItemInternalId, item);
			_editablePosMaterialMovementItems.Add(item);
		}

		protected void RemoveItem(T item)
		{
			if (_allEditablePosMaterialMovementItems.ContainsKey(item.PosMaterialMovementItemInternalId))
			{
				_allEditablePosMaterialMovementItems.Remove(item.PosMaterialMovementItemInternalId);
			}

			if (_editablePosMaterialMovementItems.Contains(item))
			{
				_editablePosMaterialMovementItems.Remove(item);
			}
		}

		/// <summary>
		/// Sorting replaces the list, so after this call enumeration and index lookups follow
		/// product name order instead of insertion order.
		/// </summary>
		public IEnumerable<int> LoadItems()
		{
			SortCollection();
			return _editablePosMaterialMovementItems.Select(x => x.PosMaterialMovementItemInternalId);
		}

		public int Count()
		{
			return _allEditablePosMaterialMovementItems.Count;
		}

		public T GetPosMaterialMovementItemAtIndex(int index)
		{
			// Returns null for an index outside the list rather than throwing.
			return _editablePosMaterialMovementItems.ElementAtOrDefault(index);
		}

		public T GetPosMaterialMovementItem(int posMaterialMovementItemInternalId)
		{
			// Throws KeyNotFoundException for an unknown id, unlike the index lookup.
			return _allEditablePosMaterialMovementItems[posMaterialMovementItemInternalId];
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _editablePosMaterialMovementItems.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private void SortCollection()
		{
			_editablePosMaterialMovementItems = _editablePosMaterialMovementItems.OrderBy(x => x.Product.Name).ToList();
		}
	}
}
