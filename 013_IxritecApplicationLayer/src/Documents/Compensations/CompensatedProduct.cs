/*
 * Represents one product on an editable compensation draft as compensated, and tracks two derived
 * states for it: whether any of its compensated items has a positive quantity, and the combined
 * validation status of those items. Reading EditableCompensatedItemListPresenter builds a fresh
 * item presenter and subscribes to its quantity and validation events. The handlers recompute the
 * states, raising IsCompensatedChanged on the UI context or calling OnValidationStatusChanged only
 * when the new value differs from the cached one. Dispose sets a flag that stops any later
 * presenter from being subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Compensations.Data;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// CompensationProduct from array compensatedProducts of CompensationDraft with Compensation type
    /// </summary>
    public class CompensatedProduct : CompensationDraftProduct
    {
        /// <summary>
        /// Holds the presenter last built by the EditableCompensatedItemListPresenter getter. It is
        /// null until that getter is first read, and while null the combined validation status
        /// computes as IsValid.
        /// </summary>
        private EditableCompensatedItemListPresenter _editableCompensatedItems;
        /// <summary>
        /// Null until GetIsCompensatedAsync first runs, so the first zero-crossing quantity change
        /// always compares as different and raises IsCompensatedChanged.
        /// </summary>
        private bool? _isCompensated;
        private ValidationStatus _validationStatus;
        private bool _isDispose;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompensatedProduct" /> class.
        /// </summary>
        /// <param name="product">The product.</param>
        /// <param name="editableCompensationDraft">The editable compensation draft.</param>
        /// <param name="activity">Customer activity</param>
        /// <param name="isDispose">Is Dispose</param>
        internal CompensatedProduct(Product product, EditableCompensationDraft editableCompensationDraft, CustomerActivity activity, bool isDispose) : base(product, editableCompensationDraft, activity)
        {
            Type = CompensationDraftProductType.Compensated;
            // The flag is also handed to each item presenter built later, and while it is true no
            // event subscriptions are made.
            _isDispose = isDispose;
        }

        /// <summary>
        /// Event handler for IsCompensated as change parameter
        /// </summary>
        public event EventHandler<IsCompensatedChangedEventArgs> IsCompensatedChanged;

        /// <summary>
        /// Gets the editables the compensated items.
        /// </summary>
        /// <value>
        /// The editables the compensated items.
        /// </value>
        internal EditableCompensatedItemListPresenter EditableCompensatedItems => _editableCompensatedItems;

        /// <summary>
        /// Gets the editables the compensation drafts.
        /// </summary>
        /// <value>
        /// The editables the compensation drafts presenter.
        /// </value>
        public EditableCompensatedItemListPresenter EditableCompensatedItemListPresenter
        {
            get
            {

                // The old presenter is unsubscribed and disposed before it is replaced, so
                // handlers stay attached only to the newest one. Callers get a new instance on
                // every read, not a cached one.
                UnhookFromEditableCompensatedItemEvents();

                if (_editableCompensatedItems != null)
                {
                    _editableCompensatedItems.Dispose();
                }

                _editableCompensatedItems = new EditableCompensatedItemListPresenter(EditableCompensationDraft, Product, _isDispose);

                HookFromEditableCompensatedItemEvents();

                
                return _editableCompensatedItems;
            }
        }

        /// <summary>
        /// Gets the validation status.
        /// </summary>
        /// <returns>ValidationStatus</returns>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            var result = await GetItemsValidationStatusAsync();
            _validationStatus = result;
            return result;
        }
        /// <summary>
        /// Gets if compensated.
        /// </summary>
        /// <returns>bool</returns>
        public async Task<bool> GetIsCompensatedAsync()
        {
            var items = await EditableCompensationDraft.GetActualCompensatedItemsForProductAsync(Product);
            // The product counts as compensated if at least one of its actual items has a quantity
            // above zero; an empty item list gives false.
            _isCompensated = items.Any(editableCompensatedItem => editableCompensatedItem.Quantity > 0);
            return _isCompensated.Value;
        }
        /// <summary>
        ///  Dispose.
        /// </summary>
        internal void Dispose()
        {
            // Setting the flag first keeps HookFromEditableCompensatedItemEvents from subscribing
            // to any presenter built afterwards.
            _isDispose = true;
            UnhookFromEditableCompensatedItemEvents();

            if (_editableCompensatedItems != null)
            {
                _editableCompensatedItems.Dispose();
            }
        }
        private async void HandleEditableCompensatedItemOnCompensatedQuantityChanged(object sender, ItemQuantityChangedEventArgs eventArgs)
        {
            var handler = IsCompensatedChanged;
            if (handler != null)
            {
                // Only a change across zero can alter the compensated state: 3 to 0 or 0 to 2
                // triggers a recount, but 2 to 5 does not. With no subscribers, nothing is
                // computed at all.
                if ((eventArgs.NewQuantity == 0 && eventArgs.OldQuantity > 0) || (eventArgs.OldQuantity == 0 && eventArgs.NewQuantity > 0))
                {
                    var previousIsCompensated = _isCompensated;
                    // The recount reads every item of the draft for this product, because one item
                    // reaching zero leaves the product compensated if another item is still
                    // positive.
                    var isCompensatedNowBool = await GetIsCompensatedAsync();
                    if (isCompensatedNowBool != previousIsCompensated)
                    {
                        _isCompensated = isCompensatedNowBool;
                        // The event is raised on the UI context and carries the new value in its
                        // arguments.
                        ApplicationSessionContext.Instance.PostInUiContext(
                        () => handler(this, new IsCompensatedChangedEventArgs(isCompensatedNowBool)));
                    }

                }
            }

        }

        private async void HandleOnValidationStatusChanged(object sender, EventArgs e)
        {

            var newValidationStatus = await GetItemsValidationStatusAsync();

            // The status is recomputed from every item rather than taken from the sender. The
            // cache is updated after the comparison, so it holds the latest value either way.
            if (newValidationStatus != _validationStatus)
            {
                OnValidationStatusChanged();
            }

            _validationStatus = newValidationStatus;
        }

        private async Task<ValidationStatus> GetItemsValidationStatusAsync()
        {
            var validationStatuses = new List<ValidationStatus>();
            if (_editableCompensatedItems != null)
            {
            if (_editableCompensatedItems.EditableCompensatedItems != null)
            {
                foreach (var editableCompensatedItem in _editableCompensatedItems.EditableCompensatedItems)
                {
                    // Items are awaited one at a time, in presenter order.
                    validationStatuses.Add(await editableCompensatedItem.GetValidationStatusAsync());
                }
            }
            }

            // For example, FailedOnlyWarningValidations with OneOrMoreErrorValidationsFailed gives
            // OneOrMoreErrorValidationsFailed, and FailedOnlyWarningValidations with IsValid gives
            // FailedOnlyWarningValidations. An empty list gives IsValid.
            var validationStatus = ValidationStatus.IsValid;
            // Any error outranks warnings. If there are no errors but at least one warning, the
            // result is FailedOnlyWarningValidations.
            if (validationStatuses.Any(x => x == ValidationStatus.OneOrMoreErrorValidationsFailed))
            {
                validationStatus = ValidationStatus.OneOrMoreErrorValidationsFailed;
            }
            else if (validationStatuses.Any(x => x == ValidationStatus.FailedOnlyWarningValidations))
            {
                validationStatus = ValidationStatus.FailedOnlyWarningValidations;
            }

            return validationStatus;
        }

        private void HookFromEditableCompensatedItemEvents()
        {
            if (!_isDispose)
            {
            if (_editableCompensatedItems != null)
            {
                _editableCompensatedItems.CompensatedQuantityChanged += HandleEditableCompensatedItemOnCompensatedQuantityChanged;
                _editableCompensatedItems.BarcodeScannerQuantityChanged += HandleOnBarcodeScannerQuantityChanged;
                _editableCompensatedItems.ValidationStatusChanged += HandleOnValidationStatusChanged;
            }
            }
        }

        private void UnhookFromEditableCompensatedItemEvents()
        {
            // Unsubscribing does no harm when the handlers were never attached, because removing
            // an absent delegate leaves the event unchanged.
            if (_editableCompensatedItems != null)
            {
                _editableCompensatedItems.CompensatedQuantityChanged -= HandleEditableCompensatedItemOnCompensatedQuantityChanged;
                _editableCompensatedItems.BarcodeScannerQuantityChanged -= HandleOnBarcodeScannerQuantityChanged;
                _editableCompensatedItems.ValidationStatusChanged -= HandleOnValidationStatusChanged;
            }
        }
    }
}
