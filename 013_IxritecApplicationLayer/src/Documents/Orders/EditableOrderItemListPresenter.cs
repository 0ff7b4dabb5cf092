/*
 * Presents the editable order items of one product in an order draft, keeping a local list and a
 * CollectionPresenter built over it. GetEditableOrderItemsAsync reloads the items from the draft,
 * detaching this presenter's handlers from the previous list before attaching them to the new one.
 * Add and Remove keep the list in step and send add/remove notifications through the UI context.
 * Quantity, unit and editable-field events from each item are raised again as this presenter's own
 * events, with the presenter as sender. After Dispose sets the disposed flag, HookEvents attaches
 * no handlers to items loaded later.
 */
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BusinessLayer = Ixritec.BusinessLayer;
using BusinessLayerCodelists = Ixritec.BusinessLayer.Codelists;
using BusinessLayerDocumentsOrders = Ixritec.BusinessLayer.Documents.Orders;
using BusinessLayerProducts = Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class EditableOrderItemListPresenter : IDisposable
    {
        /// <summary>
        /// Sadrži instancu tipa <see cref="EditableOrderDraft"/>, odnosno data tipa koji obuhvata obradu naloga.
        /// </summary>
        private readonly EditableOrderDraft _editableOrderDraft;

        /// <summary>
        /// Sadrži instancu <see cref="BusinessLayerProducts.Product"/> koji predstavlja proizvod s kojim je 
        /// <see cref="EditableOrderItem"/> povezan.
        /// </summary>
        private readonly BusinessLayerProducts.Product _product;

        /// <summary>
        /// Items currently shown. Null until the first load or Add, set to null by UnHookEvents,
        /// and emptied by Dispose.
        /// </summary>
        private List<EditableOrderItem> _editableOrderItems;
        private CollectionPresenter<EditableOrderItem> _editableOrderItemsCollection;

        /// <summary>
        /// Once true, HookEvents attaches nothing, so reloaded items stay unwired.
        /// </summary>
        private bool _isDispose;

        /// <summary>
        /// isDispose sets the initial value of _isDispose, so a presenter created with true never
        /// wires the items it loads.
        /// </summary>
        internal EditableOrderItemListPresenter(
            EditableOrderDraft editableOrderDraft,
            BusinessLayerProducts.Product product,
            bool isDispose)
        {
            _editableOrderDraft = editableOrderDraft;
            _product = product;

            _isDispose = isDispose;
        }

        public event EventHandler<CollectionItemAddEventArgs<EditableOrderItem>> CollectionItemAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<EditableOrderItem>> CollectionItemRemoved;

        internal event EventHandler OrderedQuantityChanged;
        internal event EventHandler OrderedQuantityUpdated;

        internal event EventHandler<EditableOrderItem> EditableOrderItemUnitChanged;
        internal event EventHandler<EditableOrderItem> EditableOrderItemEditableFieldsChanged;

        /// <summary>
        /// The collection built by the last GetEditableOrderItemsAsync call. It is null before the
        /// first call and after Dispose.
        /// </summary>
        internal CollectionPresenter<EditableOrderItem> EditableOrderItems => _editableOrderItemsCollection;

        public async Task<CollectionPresenter<CodelistItem>> GetAvailableTypesAsync()
        {
            BusinessLayerCodelists.CodelistItemCollection availableOrderItemsTypes = null;

            // The business-layer lookup runs on CustomTaskScheduler. Its result is captured by the
            // closure and read only after the await completes.
            await CustomTaskScheduler.Schedule(
                () => availableOrderItemsTypes = _editableOrderDraft.BlOrderDraft.OrderItems.GetAvailableOrderItemTypesForProduct(_product));

            return await availableOrderItemsTypes.GetCodelistValuesAsync();
        }

        public async Task<bool> GetDisplayAppliedDiscountValueIsAllowedAsync()
        {
            return await _editableOrderDraft.GetDisplayAppliedDiscountValueIsAllowedAsync();
        }

        public async Task<CollectionPresenter<EditableOrderItem>> GetEditableOrderItemsAsync()
        {
            // Handlers must come off the old items first. Otherwise those items keep raising into
            // this presenter, and items returned again would be wired twice.
            UnHookEvents();

            _editableOrderItems = await _editableOrderDraft.GetActualOrderItemsForProductAsync(_product);

            // HookEvents runs before the collection is built, so every returned item is already
            // wired unless the presenter is disposed.
            HookEvents();

            _editableOrderItemsCollection = new CollectionPresenter<EditableOrderItem>(_editableOrderItems);
            return _editableOrderItemsCollection;
        }

        public async Task<EditableStandardOrderItem> CreateNewEditableOrderItemAsync(
            CodelistItem type, decimal quantity, ProductPackage productPackage)
        {
            // The draft creates items in batches. One creating-data entry is passed and First
            // takes its single result; a null productPackage passes no package.
            var editableOrderItem =
                (await _editableOrderDraft.CreateNewEditableOrderItemsAsync(
                        new[] { new BusinessLayerDocumentsOrders.EditableOrderItemCreatingData(_product,
                            type.BlCodelistItem, (productPackage != null) ? productPackage.BlProductPackage : null, quantity) }))
                        .First();

            // Add wires the handlers, sends the add notification and, if the quantity is above
            // zero, raises OrderedQuantityChanged.
            Add(editableOrderItem);

            return editableOrderItem;
        }

        public async Task RemoveEditableOrderItemAsync(EditableOrderItem editableOrderItem)
        {
            // Handlers are detached and the item disposed before the draft removes it. Remove then
            // drops the item from the local list and sends the notification, or does nothing if
            // the item is not in the list.
            editableOrderItem.QuantityChanged -= HandleItemOnQuantityChanged;
            editableOrderItem.QuantityUpdated -= HandleItemOnQuantityUpdated;
            editableOrderItem.UnitChanged -= HandleOrderItemUnitChanged;
            editableOrderItem.EditableFieldsChanged -= HandleOrderItemEditableFieldsChanged;
            editableOrderItem.Dispose();

            await _editableOrderDraft.RemoveOrderItemAsync(editableOrderItem);
            Remove(editableOrderItem);
        }

        /// <summary>
        /// Detaches from every item and empties the list, but does not dispose the items. After
        /// this call EditableOrderItems returns null.
        /// </summary>
        public void Dispose()
        {
            _isDispose = true;

            if (_editableOrderItems != null)
            {
                foreach (var editableOrderItem in _editableOrderItems)
                {
                    editableOrderItem.QuantityChanged -= HandleItemOnQuantityChanged;
                    editableOrderItem.QuantityUpdated -= HandleItemOnQuantityUpdated;
                    editableOrderItem.UnitChanged -= HandleOrderItemUnitChanged;
                    editableOrderItem.EditableFieldsChanged -= HandleOrderItemEditableFieldsChanged;
                }

                _editableOrderItems.Clear();
            }

            _editableOrderItemsCollection = null;
        }

        internal void Add(EditableOrderItem editableOrderItem)
        {
            // The list is created on demand so that Add also works before any load.
            if (_editableOrderItems == null)
            {
                _editableOrderItems = new List<EditableOrderItem>();
            }

            editableOrderItem.QuantityChanged += HandleItemOnQuantityChanged;
            editableOrderItem.QuantityUpdated += HandleItemOnQuantityUpdated;
            editableOrderItem.UnitChanged += HandleOrderItemUnitChanged;
            editableOrderItem.EditableFieldsChanged += HandleOrderItemEditableFieldsChanged;

            _editableOrderItems.Add(editableOrderItem);

            // The index is computed only when someone listens. Because the item was just appended,
            // a list that held 3 items gives index 3, unless the same item was already in the list
            // earlier.
            if (CollectionItemAdded != null)
            {
                var newIndex = _editableOrderItems.IndexOf(editableOrderItem);
                OnRaiseCollectionItemAdd(editableOrderItem, newIndex);
            }

            // An item added with a quantity above zero raises OrderedQuantityChanged at once, with
            // this presenter as sender. A quantity of zero or below raises nothing.
            if (editableOrderItem.Quantity > 0)
            {
                HandleItemOnQuantityChanged(this, EventArgs.Empty);
            }
        }

        internal void Remove(EditableOrderItem editableOrderItem)
        {
            if (_editableOrderItems != null)
            {
                // The index is taken before removal so the notification carries the item's old
                // position. -1 means the item is not in the list, and nothing happens.
                var oldIndex = _editableOrderItems.IndexOf(editableOrderItem);
                if (oldIndex >= 0)
                {
                    editableOrderItem.Dispose();
                    _editableOrderItems.Remove(editableOrderItem);

                    if (CollectionItemRemoved != null)
                    {
                        OnRaiseCollectionItemRemoved(editableOrderItem, oldIndex);
                    }
                }
            }
        }

        private void OnRaiseCollectionItemAdd(EditableOrderItem editableOrderItem, int newIndex)
        {
            // The handler is copied first. Its call is handed to PostInUiContext instead of being
            // run inline, and its arguments capture the index as it is now.
            var handler = CollectionItemAdded;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new CollectionItemAddEventArgs<EditableOrderItem>(editableOrderItem, newIndex));
                });
            }
        }

        private void OnRaiseCollectionItemRemoved(EditableOrderItem editableOrderItem, int oldIndex)
        {
            // Same as the add case: the handler is copied and its call is handed to
            // PostInUiContext with the index the item had before removal.
            var handler = CollectionItemRemoved;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new CollectionItemRemoveEventArgs<EditableOrderItem>(editableOrderItem, oldIndex));
                });
            }
        }

        /// <summary>
        /// Besides attaching this presenter's handlers, each item gets UnhookEvents and then
        /// HookEvents, so its own subscriptions are reset on every load.
        /// </summary>
        private void HookEvents()
        {
            if (!_isDispose && (_editableOrderItems != null))
            {
                foreach (var editableOrderItem in _editableOrderItems)
                {
                    editableOrderItem.QuantityChanged += HandleItemOnQuantityChanged;
                    editableOrderItem.QuantityUpdated += HandleItemOnQuantityUpdated;
                    editableOrderItem.UnitChanged += HandleOrderItemUnitChanged;
                    editableOrderItem.EditableFieldsChanged += HandleOrderItemEditableFieldsChanged;

                    editableOrderItem.UnhookEvents();
                    editableOrderItem.HookEvents();
                }
            }
        }

        /// <summary>
        /// Ignores _isDispose. It also unhooks each item's own events and then drops the list
        /// reference.
        /// </summary>
        private void UnHookEvents()
        {
            if (_editableOrderItems != null)
            {
                foreach (var editableOrderItem in _editableOrderItems)
                {
                    editableOrderItem.QuantityChanged -= HandleItemOnQuantityChanged;
                    editableOrderItem.QuantityUpdated -= HandleItemOnQuantityUpdated;
                    editableOrderItem.UnitChanged -= HandleOrderItemUnitChanged;
                    editableOrderItem.EditableFieldsChanged -= HandleOrderItemEditableFieldsChanged;

                    editableOrderItem.UnhookEvents();
                }

                _editableOrderItems = null;
            }
        }

        /// <summary>
        /// Forwards the item as event data. The cast relies on sender being an item, which holds
        /// for the handlers attached in this class.
        /// </summary>
        private void HandleOrderItemUnitChanged(object sender, EventArgs e)
        {
            var handler = EditableOrderItemUnitChanged;
            handler?.Invoke(this, (EditableOrderItem)sender);
        }

        private void HandleOrderItemEditableFieldsChanged(object sender, EventArgs e)
        {
            var handler = EditableOrderItemEditableFieldsChanged;
            handler?.Invoke(this, (EditableOrderItem)sender);
        }

        /// <summary>
        /// The sender and the item are discarded, so listeners receive only this presenter and must
        /// read quantities again themselves.
        /// </summary>
        private void HandleItemOnQuantityChanged(object sender, EventArgs eventArgs)
        {
            if (OrderedQuantityChanged != null)
            {
                OrderedQuantityChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Like the change handler, this passes only the presenter on to OrderedQuantityUpdated
        /// listeners.
        /// </summary>
        private void HandleItemOnQuantityUpdated(object sender, EventArgs e)
        {
            if (OrderedQuantityUpdated != null)
            {
                OrderedQuantityUpdated(this, EventArgs.Empty);
            }
        }

    }
}
