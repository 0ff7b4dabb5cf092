/*
 * Keeps the compensated items of one product in a compensation draft and relays their changes to
 * listeners. GetEditableCompensatedItemsAsync reloads the list from the draft. Create and remove
 * calls go through the draft first and then update the local list. Each item in the list has its
 * quantity and barcode-scanner events subscribed, and those events are forwarded as this
 * presenter's own events. Add and remove notifications are posted to the UI context, while
 * quantity and validation events are raised on the calling thread. After Dispose, items are no
 * longer subscribed.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Compensations.Data;
using Ixritec.BusinessLayer.Products;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class EditableCompensatedItemListPresenter
    {
        private readonly EditableCompensationDraft _editableCompensationDraft;
        private readonly Product _product;
        private List<EditableCompensatedItem> _editableCompensatedItems;
        /// <summary>
        /// Once true, HookEvents stops attaching handlers, so a reload after disposal yields items
        /// that raise nothing here; the constructor may already start in that state.
        /// </summary>
        private bool _isDispose;

        internal EditableCompensatedItemListPresenter(EditableCompensationDraft editableCompensationDraft, Product product, bool isDispose)
        {
            _editableCompensationDraft = editableCompensationDraft;
            _editableCompensatedItems = new List<EditableCompensatedItem>();
            _product = product;
            _isDispose = isDispose;
        }

        public event EventHandler<CollectionItemAddEventArgs<EditableCompensatedItem>> CollectionItemAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<EditableCompensatedItem>> CollectionItemRemoved;
        public event EventHandler BarcodeScannerQuantityChanged;

        internal event EventHandler<ItemQuantityChangedEventArgs> CompensatedQuantityChanged;
        internal event EventHandler ValidationStatusChanged;

        internal List<EditableCompensatedItem> EditableCompensatedItems
        {
            get
            {
                return _editableCompensatedItems;
            }
        }

        public async Task<CollectionPresenter<CodelistItem>> GetAvailableReasonsAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection availableReasons = null;
            // The draft's reason values are read inside the custom scheduler, and only the
            // conversion to a presenter runs afterwards.
            await CustomTaskScheduler.Schedule(() =>
            {
                availableReasons = _editableCompensationDraft.CompensationBlDraft.CompensatedItems.ReasonTypePossibleValues;
            });
            return await availableReasons.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<EditableCompensatedItem>> GetEditableCompensatedItemsAsync()
        {
            // Unsubscribes the old items before the field is replaced; otherwise they could no
            // longer be reached to detach and would keep forwarding quantity changes.
            UnHookEvents();
            _editableCompensatedItems = await _editableCompensationDraft.GetActualCompensatedItemsForProductAsync(_product);
            HookEvents();
            return new CollectionPresenter<EditableCompensatedItem>(_editableCompensatedItems);
        }

        public async Task<EditableCompensatedItem> CreateNewEditableCompensatedItemAsync(CodelistItem reason)
        {
            var editableCompensatedItem = await _editableCompensationDraft.CreateNewEditableCompensatedItemAsync(reason, _product);
            // A null result from the draft is returned as is and is never added or subscribed.
            if (editableCompensatedItem != null)
            {
                Add(editableCompensatedItem);
            }

            return editableCompensatedItem;
        }

        public async Task RemoveEditableCompensatedItemAsync(EditableCompensatedItem editableCompensatedItem)
        {
            // The item is detached first, so its events stop reaching this presenter. Its removal
            // is reported once as a drop to zero, e.g. an old quantity of 3 raises new 0, old 3.
            UnHookEvents(editableCompensatedItem);
            var oldQuantity = editableCompensatedItem.Quantity;
            await _editableCompensationDraft.RemoveEditableCompensatedItemAsync(editableCompensatedItem);
            Remove(editableCompensatedItem);

            // Removing an item with zero quantity changes no totals, so no event is raised.
            if (oldQuantity > 0m)
            {
                CompensatedQuantityChanged?.Invoke(this, new ItemQuantityChangedEventArgs(0m, oldQuantity));
            }
        }

        internal void Dispose()
        {
            _isDispose = true;
            // UnHookEvents ignores the disposed flag, so this still detaches every current item.
            UnHookEvents();
        }

        private void Add(EditableCompensatedItem editableCompensatedItem)
        {
            // The item is subscribed before it joins the list, so an UnHookEvents over the list
            // also reaches it.
            HookEvents(editableCompensatedItem);
            _editableCompensatedItems.Add(editableCompensatedItem);
            var handler = CollectionItemAdded;
            if (handler != null)
            {
                // Read after the append, so this is the item's position at the end of the list,
                // e.g. 4 when the list held 4 items.
                var newIndex = _editableCompensatedItems.IndexOf(editableCompensatedItem);
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new CollectionItemAddEventArgs<EditableCompensatedItem>(editableCompensatedItem, newIndex));
                });
            }
        }

        private void Remove(EditableCompensatedItem editableCompensatedItem)
        {
            // The item is disposed before the list or listeners are touched.
            editableCompensatedItem.Dispose();
            var handler = CollectionItemRemoved;
            if (handler != null)
            {
                // The index is taken before removal, so the posted event reports where the item
                // was.
                var oldIndex = _editableCompensatedItems.IndexOf(editableCompensatedItem);
                if (oldIndex >= 0)
                {
                    _editableCompensatedItems.Remove(editableCompensatedItem);
                    ApplicationSessionContext.Instance.PostInUiContext(() =>
                    {
                        handler(this, new CollectionItemRemoveEventArgs<EditableCompensatedItem>(editableCompensatedItem, oldIndex));
                    });
                }
            }
        }

        private void HookEvents()
        {
            if (!_isDispose && _editableCompensatedItems != null)
            {
                foreach (var compensatedItem in _editableCompensatedItems)
                {
                    HookEvents(compensatedItem);
                }
            }
        }

        private void UnHookEvents()
        {
            if (_editableCompensatedItems != null)
            {
                foreach (var compensatedItem in _editableCompensatedItems)
                {
                    UnHookEvents(compensatedItem);
                }
            }
        }

        private void HookEvents(EditableCompensatedItem editableCompensatedItem)
        {
            editableCompensatedItem.QuantityChanged += HandleItemOnQuantityChanged;
            editableCompensatedItem.BarcodeScannerQuantityChanged += HandleOnBarcodeScannerQuantityChanged;
        }

        private void UnHookEvents(EditableCompensatedItem editableCompensatedItem)
        {
            editableCompensatedItem.QuantityChanged -= HandleItemOnQuantityChanged;
            editableCompensatedItem.BarcodeScannerQuantityChanged -= HandleOnBarcodeScannerQuantityChanged;
        }

        private void HandleItemOnQuantityChanged(object sender, ItemQuantityChangedEventArgs eventArgs)
        {
            // Rebuilds the arguments with this presenter as sender and the same new and old
            // quantities, so listeners see one source for all items.
            CompensatedQuantityChanged?.Invoke(this, new ItemQuantityChangedEventArgs(eventArgs.NewQuantity, eventArgs.OldQuantity));
        }

        private void HandleOnBarcodeScannerQuantityChanged(object sender, EventArgs eventArgs)
        {
            BarcodeScannerQuantityChanged?.Invoke(this, eventArgs);
        }
    }
}
