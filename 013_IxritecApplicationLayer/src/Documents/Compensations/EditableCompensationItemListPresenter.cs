/*
 * Keeps the list of editable compensation items for one product of a compensation draft and relays
 * the items' events to listeners. Items are loaded from the draft, created through the draft with
 * a reason, or removed through the draft, and each change to the local list hooks or unhooks this
 * presenter's handlers on that item. Add and remove notifications carry the item's index and are
 * posted to the UI context. Item quantity changes are forwarded as CompensationQuantityChanged and
 * scanner quantity changes as BarcodeScannerQuantityChanged. After Dispose, reloading the list no
 * longer hooks item events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Compensations.Data;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// Represents editable compensation item list presenter.
    /// </summary>
    public class EditableCompensationItemListPresenter
    {
        private readonly EditableCompensationDraft _editableCompensationDraft;
        private readonly BusinessLayer.Products.Product _product;
        /// <summary>
        /// Not readonly because each call to GetEditableCompensationItemsAsync replaces the whole
        /// list with a freshly loaded one.
        /// </summary>
        private List<EditableCompensationItem> _editableCompensationItems;
        /// <summary>
        /// When true, the list-wide HookEvents does nothing; it comes from the constructor and is
        /// set again by Dispose.
        /// </summary>
        private bool _isDispose;

        internal EditableCompensationItemListPresenter(EditableCompensationDraft editableCompensationDraft, BusinessLayer.Products.Product product, bool isDispose)
        {
            _editableCompensationDraft = editableCompensationDraft;
            _editableCompensationItems = new List<EditableCompensationItem>();
            _product = product;
            _isDispose = isDispose;
        }

        /// <summary>
        /// The <see cref="EventHandler"/> event that occurs when the compensation item adding to collection.
        /// </summary>
        public event EventHandler<CollectionItemAddEventArgs<EditableCompensationItem>> CollectionItemAdded;

        /// <summary>
        /// The <see cref="EventHandler"/> event that occurs when the compensation item removing from collection.
        /// </summary>
        public event EventHandler<CollectionItemRemoveEventArgs<EditableCompensationItem>> CollectionItemRemoved;

        /// <summary>
        /// The <see cref="EventHandler"/> event that occurs when barcode scanner quantity is changed.
        /// </summary>
        public event EventHandler BarcodeScannerQuantityChanged;

        /// <summary>
        /// Carries the new and old quantity; it is raised when an item's quantity changes and when
        /// an item with a positive quantity is removed, with zero as the new quantity.
        /// </summary>
        internal event EventHandler<ItemQuantityChangedEventArgs> CompensationQuantityChanged;

        internal event EventHandler ValidationStatusChanged;

        /// <summary>
        /// Exposes the live list instance, so callers see later adds and removes; after a reload it
        /// returns the new list.
        /// </summary>
        internal List<EditableCompensationItem> EditableCompensationItems => _editableCompensationItems;

        /// <summary>
        /// Gets the <see cref="CollectionPresenter{CodelistItem}"/> of available reasons asynchronous.
        /// </summary>
        /// <returns><see cref="Task{TResult}"/> of the <see cref="CollectionPresenter{CodelistItem}"/> of available reasons.</returns>
        public async Task<CollectionPresenter<CodelistItem>> GetAvailableReasonsAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            // The reason collection is read inside the scheduled action into the local above, and
            // it is used only after that await completes.
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    codelistItemCollection = _editableCompensationDraft.CompensationBlDraft.CompensationItems.ReasonTypePossibleValues;
                });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Gets presenter of editable compensation item collection asynchronous.
        /// </summary>
        /// <returns><see cref="Task{TResult}"/> of the presenter of editable compensation item collection.</returns>
        public async Task<CollectionPresenter<EditableCompensationItem>> GetEditableCompensationItemsAsync()
        {
            // Handlers are detached from the old items before the list is replaced, so items
            // dropped by the reload stop calling back into this presenter.
            UnHookEvents();
            _editableCompensationItems = await _editableCompensationDraft.GetActualCompensationItemsForProductAsync(_product);
            HookEvents();
            // The presenter wraps the same list instance held in the field.
            return new CollectionPresenter<EditableCompensationItem>(_editableCompensationItems);
        }

        /// <summary>
        /// Creates new editable compensation item asynchronous.
        /// </summary>
        /// <returns><see cref="Task{TResult}"/> of createrd editable compensation item, which is automaticaly added to collection.</returns>
        public async Task<EditableCompensationItem> CreateNewEditableCompensationItemAsync(CodelistItem reason)
        {
            var newEditableCompensationItem = await _editableCompensationDraft.CreateNewEditableCompensationItemAsync(reason, _product);
            // The draft may return null; then nothing is added, no event is posted and null is
            // returned.
            if (newEditableCompensationItem != null)
            {
                Add(newEditableCompensationItem);
            }

            return newEditableCompensationItem;
        }

        /// <summary>
        /// Removes editable compensation item from collection asynchronous.
        /// </summary>
        /// <param name="editableCompensationItem">The editable compensation item which is to be removed from the collection.</param>
        /// <returns><see cref="Task"/> of editable compensation item removal.</returns>
        public async Task RemoveEditableCompensationItemAsync(EditableCompensationItem editableCompensationItem)
        {
            // Detached before the draft removal, so any QuantityChanged the item raises afterwards
            // is not forwarded.
            UnHookEvents(editableCompensationItem);
            // Captured before removal so the change can be reported once the item is gone.
            var oldQuantity = editableCompensationItem.Quantity;

            await _editableCompensationDraft.RemoveEditableCompensationItemAsync(editableCompensationItem);
            Remove(editableCompensationItem);

            // For example, removing an item with quantity 3 reports new 0 and old 3; items with
            // quantity 0 or below report nothing.
            if (oldQuantity > 0 && CompensationQuantityChanged != null)
            {
                CompensationQuantityChanged(this, new ItemQuantityChangedEventArgs(0, oldQuantity));
            }
        }

        /// <summary>
        /// Sets the flag first so that later reloads skip hooking, then detaches from every current
        /// item.
        /// </summary>
        internal void Dispose()
        {
            _isDispose = true;
            UnHookEvents();
        }

        private void Add(EditableCompensationItem editableCompensationItem)
        {
            HookEvents(editableCompensationItem);
            _editableCompensationItems.Add(editableCompensationItem);

            // Copying the event into a local means the posted callback uses the handlers
            // subscribed at this moment.
            var collectionItemAdded = CollectionItemAdded;
            if (collectionItemAdded != null)
            {
                // The index is taken before posting; since the item was just appended, with two
                // items already present it is 2.
                int newIndex = _editableCompensationItems.IndexOf(editableCompensationItem);
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    collectionItemAdded(this, new CollectionItemAddEventArgs<EditableCompensationItem>(editableCompensationItem, newIndex));
                });
            }
        }

        private void Remove(EditableCompensationItem editableCompensationItem)
        {
            // The item is disposed even when it is not in the list.
            editableCompensationItem.Dispose();

            int oldIndex = _editableCompensationItems.IndexOf(editableCompensationItem);

            // An index of -1 means the item is not in the list, so nothing is removed and no event
            // is posted.
            if (oldIndex >= 0)
            {
                _editableCompensationItems.Remove(editableCompensationItem);

                var collectionItemRemoved = CollectionItemRemoved;
                if (collectionItemRemoved != null)
                {
                    ApplicationSessionContext.Instance.PostInUiContext(() =>
                    {
                        collectionItemRemoved(
                            this,
                            new CollectionItemRemoveEventArgs<EditableCompensationItem>(editableCompensationItem, oldIndex));
                    });
                }
            }
        }

        private void HookEvents()
        {
            // Skipped after disposal so a reload does not reattach handlers.
            if (!_isDispose && _editableCompensationItems != null)
            {
                foreach (var editableCompensationItem in _editableCompensationItems)
                {
                    HookEvents(editableCompensationItem);
                }
            }
        }

        private void UnHookEvents()
        {
            // No disposal check here, so detaching always runs over the current list.
            if (_editableCompensationItems != null)
            {
                foreach (var editableCompensationItem in _editableCompensationItems)
                {
                    UnHookEvents(editableCompensationItem);
                }
            }
        }

        private void HookEvents(EditableCompensationItem editableCompensationItem)
        {
            editableCompensationItem.QuantityChanged += HandleItemOnQuantityChanged;
            editableCompensationItem.BarcodeScannerQuantityChanged += HandleOnBarcodeScannerQuantityChanged;
        }

        private void UnHookEvents(EditableCompensationItem editableCompensationItem)
        {
            editableCompensationItem.QuantityChanged -= HandleItemOnQuantityChanged;
            editableCompensationItem.BarcodeScannerQuantityChanged -= HandleOnBarcodeScannerQuantityChanged;
        }

        private void HandleItemOnQuantityChanged(object sender, ItemQuantityChangedEventArgs eventArgs)
        {
            if (CompensationQuantityChanged != null)
            {
                // A new argument object with the same quantities is sent, with this presenter as
                // the sender instead of the item.
                CompensationQuantityChanged(this, new ItemQuantityChangedEventArgs(eventArgs.NewQuantity, eventArgs.OldQuantity));
            }
        }

        private void HandleOnBarcodeScannerQuantityChanged(object sender, EventArgs eventArgs)
        {
            if (BarcodeScannerQuantityChanged != null)
            {
                // The item's own event arguments are passed through unchanged; only the sender
                // becomes this presenter.
                BarcodeScannerQuantityChanged(this, eventArgs);
            }
        }
    }
}
