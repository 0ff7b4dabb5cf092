/*
 * Keeps the items of one unload in a list and creates each new item with the collection's
 * ValidationRepository, so every item validates against the same unload. Lookups by internal id
 * and by index return null when nothing matches. Enumeration goes through
 * BusinessObjectCollectionEnumerateor, driven by the index accessor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Warehouses.Repository;

namespace Ixritec.BusinessLayer.Warehouses
{
   public class EditableUnloadItemCollection : IEnumerable<EditableUnloadItem>
   {
      private readonly ValidationRepository _validationRepository;
      private readonly List<EditableUnloadItem> _items = new List<EditableUnloadItem>();

      internal EditableUnloadItemCollection(ValidationRepository validationRepository)
      {
         _validationRepository = validationRepository;
      }

      /// <summary>
      /// This only empties the list, and every item added before is discarded.
      /// </summary>
      public void LoadItems()
      {
         _items.Clear();
      }

      public int Count()
      {
         return _items.Count;
      }

      public EditableUnloadItem GetUnloadItem(int unloadItemInternalId)
      {
         // An item whose id is still null never matches. When ids repeat, the first item in
         // insertion order is returned.
         return _items.FirstOrDefault(x => x.UnloadItemInternalId == unloadItemInternalId);
      }

      public EditableUnloadItem GetUnloadItemAtIndex(int index)
      {
         // An index outside 0..Count-1 gives null rather than an exception.
         return _items.ElementAtOrDefault(index);
      }

      public EditableUnloadItem AddUnloadItem(Product product)
      {
         var editableUnloadItem = new EditableUnloadItem(product, _validationRepository);
         _items.Add(editableUnloadItem);
         return editableUnloadItem;
      }

      public void RemoveUnloadItem(EditableUnloadItem editableUnloadItem)
      {
         _items.Remove(editableUnloadItem);
      }

      #region IEnumerable<> implementation

      public IEnumerator<EditableUnloadItem> GetEnumerator()
      {
         // The count is taken when enumeration starts and is handed over together with the index
         // accessor.
         return new BusinessObjectCollectionEnumerateor<EditableUnloadItem>(GetUnloadItemAtIndex, Count());
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      #endregion
   }
}
