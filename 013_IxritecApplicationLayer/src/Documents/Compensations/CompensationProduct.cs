/*
 * Represents one product in a compensation draft and tracks whether the product is currently
 * compensated and how valid its compensation items are. Each read of
 * EditableCompensationItemListPresenter swaps in a fresh item list presenter and moves the event
 * handlers onto it, so events always come from the latest list. Quantity changes that cross zero
 * re-query the draft and raise IsCompensationChanged on the UI context when the yes/no answer
 * changes. Validation changes re-aggregate the item statuses and notify only when the aggregate
 * differs. Dispose sets a flag that stops further handlers from being attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Documents.Compensations.Data;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class CompensationProduct : CompensationDraftProduct
    {
        private EditableCompensationItemListPresenter _editableCompensationItems;
        /// <summary>
        /// Null until GetIsCompensationAsync first runs, so the first zero crossing always counts
        /// as a change.
        /// </summary>
        private bool? _isCompensation;

        private ValidationStatus _validationStatus;

        /// <summary>
        /// Once true, presenters created later are still returned but get no event handlers.
        /// </summary>
        private bool _isDispose;

        internal CompensationProduct(Product product, EditableCompensationDraft editableCompensationDraft, CustomerActivity activity, bool isDispose)
            : base(product, editableCompensationDraft, activity)
        {
            Type = CompensationDraftProductType.Compensation;

            _validationStatus = ValidationStatus.IsValid;

            _isDispose = isDispose;
        }

        internal EditableCompensationItemListPresenter EditableCompensationItems => _editableCompensationItems;

        public EditableCompensationItemListPresenter EditableCompensationItemListPresenter
        {
            get
            {
                // The old presenter is unhooked and disposed before the new one is built, so its
                // events no longer reach this product.
                UnhookFromEditableCompensationItemEvents();

                _editableCompensationItems?.Dispose();

                _editableCompensationItems = new EditableCompensationItemListPresenter(EditableCompensationDraft, Product, _isDispose);

                HookFromEditableCompensationItemEvents();

                return _editableCompensationItems;
            }
        }

        public event EventHandler<IsCompensationChangedEventArgs> IsCompensationChanged;

        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            var itemValidationStatus = await GetItemsValidationStatusAsync();

            _validationStatus = itemValidationStatus;

            return itemValidationStatus;
        }

        public async Task<bool> GetIsCompensationAsync()
        {
            var compensationItems =
                await EditableCompensationDraft.GetActualCompensationItemsForProductAsync(Product);

            // True when at least one of the draft's actual compensation items for this product has
            // a positive quantity. The result is also cached for the change handler to compare
            // against.
            _isCompensation = compensationItems.Any(editableCompensationItem => editableCompensationItem.Quantity > 0);

            return (bool)_isCompensation;
        }

        internal void Dispose()
        {
            _isDispose = true;

            UnhookFromEditableCompensationItemEvents();
        }

        private async void HandleEditableCompensationItemOnCompensationQuantityChanged(object sender, ItemQuantityChangedEventArgs eventArgs)
        {
            var handler = IsCompensationChanged;

            // Only a quantity moving from zero to positive, or from positive to zero, can flip the
            // compensation state. For example, 2 to 5 is ignored, while 0 to 1 triggers a
            // re-query.
            if (handler != null &&
                ((eventArgs.NewQuantity == 0 && eventArgs.OldQuantity > 0) || (eventArgs.OldQuantity == 0 && eventArgs.NewQuantity > 0)))
            {
                var previousIsCompensation = _isCompensation;

                var isCompensation = await GetIsCompensationAsync();

                // Compared as nullable values, so a first result of either true or false differs
                // from the initial null.
                if (isCompensation != previousIsCompensation)
                {
                    _isCompensation = isCompensation;

                    // The handler captured before the await is the one invoked, posted to the UI
                    // context.
                    ApplicationSessionContext.Instance.PostInUiContext(() => { handler(this, new IsCompensationChangedEventArgs(isCompensation)); });
                }
            }
        }

        private async void HandleOnValidationStatusChanged(object sender, EventArgs eventArgs)
        {
            var itemValidationStatus = await GetItemsValidationStatusAsync();

            // The event is raised only when the aggregate status changes, but the cached status is
            // updated either way.
            if (itemValidationStatus != _validationStatus)
            {
                OnValidationStatusChanged();
            }

            _validationStatus = itemValidationStatus;
        }

        /// <summary>
        /// Any error wins; otherwise any warning yields warnings only, and IsValid results when
        /// no item reports a failure.
        /// </summary>
        private async Task<ValidationStatus> GetItemsValidationStatusAsync()
        {
            // Items are awaited one at a time. With no presenter or no items the list stays empty
            // and the result is IsValid.
            var validationStatuses = new List<ValidationStatus>();

            if (_editableCompensationItems != null && _editableCompensationItems.EditableCompensationItems != null)
            {
                foreach (var editableCompensationItem in _editableCompensationItems.EditableCompensationItems)
                {
                    validationStatuses.Add(await editableCompensationItem.GetValidationStatusAsync());
                }
            }

            var validationStatus = ValidationStatus.IsValid;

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

        private void HookFromEditableCompensationItemEvents()
        {
            // Nothing is attached after Dispose, or while no presenter exists.
            if (!_isDispose && _editableCompensationItems != null)
            {
                _editableCompensationItems.CompensationQuantityChanged += HandleEditableCompensationItemOnCompensationQuantityChanged;

                _editableCompensationItems.BarcodeScannerQuantityChanged += HandleOnBarcodeScannerQuantityChanged;

                _editableCompensationItems.ValidationStatusChanged += HandleOnValidationStatusChanged;
            }
        }

        private void UnhookFromEditableCompensationItemEvents()
        {
            // Removing a handler that was never added has no effect in C#, so this may run even
            // when the hook step attached nothing.
            if (_editableCompensationItems != null)
            {
                _editableCompensationItems.CompensationQuantityChanged -= HandleEditableCompensationItemOnCompensationQuantityChanged;

                _editableCompensationItems.BarcodeScannerQuantityChanged -= HandleOnBarcodeScannerQuantityChanged;

                _editableCompensationItems.ValidationStatusChanged -= HandleOnValidationStatusChanged;
            }
        }
    };
}
