/*
 * Wraps a business-layer compensated item for the UI. Price, quantity and VAT values are read
 * straight from the wrapped item. Lookups for labels, codelists, budget, unit and product, and the
 * setters, run their business-layer work inside CustomTaskScheduler.Schedule and hand back
 * presentation wrappers. Edits revalidate the item, cache the newest validation result and compare
 * it with the previous one to decide which change events to post to the UI context. The owning
 * document supplies callbacks at construction so it can refresh header, budget and total state,
 * and Dispose drops them. A separately held budget overspend result is merged into the failure
 * list and the validation status while Quantity is above zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Compensations.Data;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.BusinessLayer.Documents.Compensations;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// Presentation counterpart of the business-layer item of the same name. It is created
    /// internally with the parent's callbacks and with the base price loaded when the item was
    /// opened, which stays fixed for the object's lifetime.
    /// </summary>
    public class EditableCompensatedItem
    {
        /// <summary>
        /// The business-layer item that all reads and writes go to; exposed to the assembly through
        /// BlEditableCompensatedItem.
        /// </summary>
        private readonly BusinessLayer.Documents.Compensations.EditableCompensatedItem _editableCompensatedItem;
        /// <summary>
        /// Price captured at construction. SetBasePriceAsync rejects anything above it, and both
        /// percentage conversions use it as the 100% reference.
        /// </summary>
        private readonly decimal _originalLoadedBasePrice;
        /// <summary>
        /// Used by SetEditableCompensatedItemDataAsync to skip fields whose incoming value matches
        /// the current one.
        /// </summary>
        private readonly ValueComparer _valueComparer;
        /// <summary>
        /// Budget overspend result pushed in by the parent and kept apart from the item's own
        /// validation; null means no overspend. It counts toward failures and status only while
        /// Quantity is above zero.
        /// </summary>
        private CompensationValidationBudgetResult _budgetOverspendValidationResultType;
        /// <summary>
        /// Result of the latest Validate call, cached so that later revalidations can be compared
        /// against it; null until the first validation.
        /// </summary>
        private BusinessLayer.Documents.Compensations.CompensatedItemValidation _compensatedItemValidationResult;
        /// <summary>
        /// The three parent callbacks are set at construction and cleared together by Dispose.
        /// </summary>
        private Action<BusinessLayer.Budgets.Budget, EditableCompensatedItem> _refreshHeaderValidationStatus;
        private Action<BusinessLayer.Budgets.Budget, EditableCompensatedItem> _refreshBudgetValidationStatus;
        private Action _totalValuesChangedExecuted;
        /// <summary>
        /// Lower bound for SetQuantityAsync. It is null until GetMinimalAllowedQuantityAsync
        /// computes it or SetMinimalAllowedQuantity sets it, and it is reused after that.
        /// </summary>
        private decimal? _minimalAllowedQuantity;
        private readonly BlobUploader _blobManger;
        /// <summary>
        /// The batch presenter most recently returned by GetCompensationItemBatchPresenterAsync;
        /// SetQuantityAsync pushes new quantities to it.
        /// </summary>
        private CompensationItemBatchPresenter _currentBatch;

        /// <summary>
        /// Only stores its arguments and runs no validation, so _compensatedItemValidationResult
        /// stays null until a status request or an edit triggers one.
        /// </summary>
        internal EditableCompensatedItem(BlobUploader blobManger, BusinessLayer.Documents.Compensations.EditableCompensatedItem editableCompensatedItem, CompensationValidationBudgetResult budgetOverspendValidationResultType,
            Action totalValuesChangedExecuted, Action<BusinessLayer.Budgets.Budget, EditableCompensatedItem> refreshHeaderValidationStatus, Action<BusinessLayer.Budgets.Budget, EditableCompensatedItem> refreshBudgetValidationStatus, decimal originalBasePrice)
        {
            _blobManger = blobManger;
            _editableCompensatedItem = editableCompensatedItem;
            _budgetOverspendValidationResultType = budgetOverspendValidationResultType;
            _totalValuesChangedExecuted = totalValuesChangedExecuted;
            _originalLoadedBasePrice = originalBasePrice;
            _refreshHeaderValidationStatus = refreshHeaderValidationStatus;
            _refreshBudgetValidationStatus = refreshBudgetValidationStatus;
            _valueComparer = new ValueComparer();
        }

        /// <summary>
        /// Except QuantityChanged, which SetQuantityAsync raises directly, these events are posted
        /// through ApplicationSessionContext.Instance.PostInUiContext instead of being invoked on
        /// the calling thread.
        /// </summary>
        public event EventHandler BarcodeScannerQuantityChanged;
        public event EventHandler FailedValidationsChanged;
        public event EventHandler TotalValuesChanged;
        public event EventHandler ValidationStatusChanged;
        public event EventHandler<ItemQuantityChangedEventArgs> QuantityChanged;

        /// <summary>
        /// Within this class, the only one of these numeric attributes that gets read is the
        /// maximum on Quantity, which SetQuantityAsync reads.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal BasePrice
        {
            get { return _editableCompensatedItem.BasePrice; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal OriginalBasePrice
        {
            get { return _originalLoadedBasePrice; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal PercentOffBasePrice
        {
            // Recomputed on every read from the current base price; see
            // RecalculatePercentOffBasePrice.
            get { return RecalculatePercentOffBasePrice(_editableCompensatedItem.BasePrice); }
        }

        /// <summary>
        /// SetQuantityAsync reads this MaxAllowedPropertyValue attribute by reflection as its
        /// inclusive upper bound, so editing the attribute changes the accepted range.
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9999999.999)]
        public decimal Quantity
        {
            get { return _editableCompensatedItem.Quantity; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal ValueWithoutVAT
        {
            get { return _editableCompensatedItem.ValueWithoutVAT; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT
        {
            get { return _editableCompensatedItem.VAT; }
        }

        [MaxCountOfDigits(6)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VATRate
        {
            get { return _editableCompensatedItem.VATRate; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT2
        {
            get { return _editableCompensatedItem.VAT2; }
        }

        [MaxCountOfDigits(6)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT2Rate
        {
            get { return _editableCompensatedItem.VAT2Rate; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT3
        {
            get { return _editableCompensatedItem.VAT3; }
        }

        [MaxCountOfDigits(6)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT3Rate
        {
            get { return _editableCompensatedItem.VAT3Rate; }
        }

        internal BusinessLayer.Documents.Compensations.EditableCompensatedItem BlEditableCompensatedItem
        {
            get { return _editableCompensatedItem; }
        }

        /// <summary>
        /// Cuts the links to the parent by clearing its callbacks. After that, the null checks in
        /// the refresh and total-change paths skip them. Event subscribers are not unhooked here.
        /// </summary>
        internal void Dispose()
        {
            _refreshHeaderValidationStatus = null;
            _refreshBudgetValidationStatus = null;
            _totalValuesChangedExecuted = null;
        }

        /// <summary>
        /// Returns null when the item has no budget; otherwise it returns a new Budget wrapper
        /// built inside the scheduler.
        /// </summary>
        public async Task<Budget> GetBudgetAsync()
        {
            Budget result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_editableCompensatedItem.Budget != null)
                {
                    result = Budget.Create(_editableCompensatedItem.Budget);
                }
            });

            return result;
        }

        /// <summary>
        /// The label comes from a static member of the business-layer type, so every item gets the
        /// same value. The read still goes through the scheduler. Codelists 2 to 6 and the text,
        /// integer and decimal field labels use the same pattern.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.EditableCompensatedItem.Codelist1Label; });

            return result;
        }

        /// <summary>
        /// Reads the allowed-values collection inside the scheduler, then converts it to
        /// presentation items through GetCodelistValuesAsync outside it. Codelists 2 to 6 repeat
        /// this two-step shape.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = _editableCompensatedItem.Codelist1PossibleValues; });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<string> GetCodelist2LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.EditableCompensatedItem.Codelist2Label; });

            return result;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = _editableCompensatedItem.Codelist2PossibleValues; });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<string> GetCodelist3LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.EditableCompensatedItem.Codelist3Label; });

            return result;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = _editableCompensatedItem.Codelist3PossibleValues; });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<string> GetCodelist4LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.EditableCompensatedItem.Codelist4Label; });

            return result;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = _editableCompensatedItem.Codelist4PossibleValues; });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<string> GetCodelist5LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.EditableCompensatedItem.Codelist5Label; });

            return result;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = _editableCompensatedItem.Codelist5PossibleValues; });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<string> GetCodelist6LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.EditableCompensatedItem.Codelist6Label; });

            return result;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = _editableCompensatedItem.Codelist6PossibleValues; });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.EditableCompensatedItem.DecimalFieldLabel; });

            return result;
        }

        /// <summary>
        /// Builds a snapshot for an edit form. The budget and the six codelist values are wrapped
        /// when present and left null when absent, and the data object also receives the blob
        /// uploader and the business-layer item. SetEditableCompensatedItemDataAsync takes such an
        /// object back.
        /// </summary>
        public async Task<EditableCompensatedItemData> GetEditableCompensatedItemDataAsync()
        {
            EditableCompensatedItemData result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                Budget budget = null;
                if (_editableCompensatedItem.Budget != null)
                {
                    budget = Budget.Create(_editableCompensatedItem.Budget);
                }

                CodelistItem codelist1Value = null;
                if (_editableCompensatedItem.Codelist1Value != null)
                {
                    codelist1Value = new CodelistItem(_editableCompensatedItem.Codelist1Value);
                }

                CodelistItem codelist2Value = null;
                if (_editableCompensatedItem.Codelist2Value != null)
                {
                    codelist2Value = new CodelistItem(_editableCompensatedItem.Codelist2Value);
                }

                CodelistItem codelist3Value = null;
                if (_editableCompensatedItem.Codelist3Value != null)
                {
                    codelist3Value = new CodelistItem(_editableCompensatedItem.Codelist3Value);
                }

                CodelistItem codelist4Value = null;
                if (_editableCompensatedItem.Codelist4Value != null)
                {
                    codelist4Value = new CodelistItem(_editableCompensatedItem.Codelist4Value);
                }

                CodelistItem codelist5Value = null;
                if (_editableCompensatedItem.Codelist5Value != null)
                {
                    codelist5Value = new CodelistItem(_editableCompensatedItem.Codelist5Value);
                }

                CodelistItem codelist6Value = null;
                if (_editableCompensatedItem.Codelist6Value != null)
                {
                    codelist6Value = new CodelistItem(_editableCompensatedItem.Codelist6Value);
                }

                result = new EditableCompensatedItemData(_blobManger, _editableCompensatedItem, budget, codelist1Value, codelist2Value, codelist3Value, codelist4Value, codelist5Value, codelist6Value);
            });


            return result;
        }

        /// <summary>
        /// Synchronous and does not revalidate. It reads the cached result, so it reflects the most
        /// recent refresh or GetValidationStatusAsync call. When Quantity is zero or below the list
        /// is empty, which is why SetQuantityAsync raises FailedValidationsChanged when the
        /// quantity crosses zero.
        /// </summary>
        public CollectionPresenter<CompensatedItemValidationResult> GetFailedValidations()
        {
            var result = new List<CompensatedItemValidationResult>();

            if (_compensatedItemValidationResult != null && Quantity > 0)
            {
                foreach (BusinessLayer.Documents.Compensations.CompensatedItemValidationResult result1 in _compensatedItemValidationResult.FailedValidations)
                {
                    // Minimal unit-of-measure failures have their own business-layer result type.
                    // They are cast to it and wrapped in the matching subclass; every other
                    // failure gets the generic wrapper.
                    if (result1.Identification == BusinessLayer.Documents.Compensations.CompensatedItemValidationFailure.TakenProductIsInDifferentThanMinimalUom)
                    {
                        result.Add(new CompensatedItemMinimalUomValidationResult(
                        (BusinessLayer.Documents.Compensations.CompensatedItemMinimalUomValidationResult)result1));
                    }
                    else
                    {
                        result.Add(new CompensatedItemValidationResult(result1));
                    }
                }
            }

            // The overspend result is appended after the item's own failures, which adds at most
            // one budget entry.
            if (_budgetOverspendValidationResultType != null && Quantity > 0)
            {
                result.Add(new CompensatedItemBudgetValidationResult(_budgetOverspendValidationResultType));
            }


            return new CollectionPresenter<CompensatedItemValidationResult>(result);
        }

        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.EditableCompensatedItem.IntegerFieldLabel; });

            return result;
        }

        /// <summary>
        /// Returns null when no reason is set; otherwise it returns a new wrapper around it.
        /// </summary>
        public async Task<CodelistItem> GetReasonAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() => { result = _editableCompensatedItem.Reason != null ? new CodelistItem(_editableCompensatedItem.Reason) : null; });

            return result;
        }

        public async Task<string> GetTextFieldLabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.EditableCompensatedItem.TextFieldLabel; });

            return result;
        }

        /// <summary>
        /// When no unit is set, falls back to the first package of the product's package
        /// collection, which is loaded first. Returns null if there are no packages. The fallback
        /// is not written back to the item.
        /// </summary>
        public async Task<ProductPackage> GetUnitAsync()
        {
            ProductPackage result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_editableCompensatedItem.Unit != null)
                {
                    result = new ProductPackage(_editableCompensatedItem.Unit);
                }
                else
                {
                    BusinessLayer.Products.ProductPackageCollection pCollection = _editableCompensatedItem.Product.GetAllPackages();
                    pCollection.LoadItems();
                    if (pCollection.Count > 0)
                    {
                        result = new ProductPackage(pCollection.GetProductPackageAtIndex(0));
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Revalidates and replaces the cached result without raising any event, so the next
        /// refresh compares against this result.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            await CustomTaskScheduler.Schedule(() => { _compensatedItemValidationResult = _editableCompensatedItem.Validate(); });

            return ValidationResultToValidationStatus(_compensatedItemValidationResult);
        }

        /// <summary>
        /// Turns a percentage of the original price into a price. For example, 25 with an original
        /// of 200 gives 25 / 100 * 200 = 50, and 100 returns the original itself.
        /// </summary>
        public decimal RecalculateBasePrice(decimal percentOffBasePrice)
        {
            return percentOffBasePrice / 100 * _originalLoadedBasePrice;
        }

        /// <summary>
        /// Inverse of RecalculateBasePrice. For example, 150 against an original of 200 gives 100 *
        /// (150 / 200) = 75. An original of zero or below returns 100, so no division by zero takes
        /// place.
        /// </summary>
        public decimal RecalculatePercentOffBasePrice(decimal basePrice)
        {
            if (_originalLoadedBasePrice <= 0)
            {
                return 100;
            }

            return 100 * (basePrice / _originalLoadedBasePrice);
        }

        /// <summary>
        /// Throws ArgumentException for a price above the original loaded price. When the price
        /// differs from the current one, it writes it, revalidates through
        /// RefreshHeaderValidationStatus, notifies totals and returns the matching percentage. When
        /// the price is unchanged nothing happens and the result is 0, not the current percentage.
        /// </summary>
        public async Task<decimal> SetBasePriceAsync(decimal basePrice)
        {
            decimal result = default(decimal);

            if (_originalLoadedBasePrice < basePrice)
            {
                throw new ArgumentException("basePrice");
            }

            if (_editableCompensatedItem.BasePrice != basePrice)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _editableCompensatedItem.BasePrice = basePrice;

                    RefreshHeaderValidationStatus();
                });

                

                // Computed from the argument, which equals the value just written, so there is no
                // need to read it back.
                result = RecalculatePercentOffBasePrice(basePrice);

                OnTotalValueChanged();
            }

            return result;
        }

        /// <summary>
        /// Copies an edited snapshot back field by field. Only fields the comparer reports as
        /// different are assigned on the business-layer item. Everything runs inside one scheduled
        /// block and revalidates once at the end, after all fields are applied.
        /// </summary>
        public async Task SetEditableCompensatedItemDataAsync(EditableCompensatedItemData editableCompensatedItemData)
        {
            await CustomTaskScheduler.Schedule(() =>
            {

                if (!_valueComparer.Equals(_editableCompensatedItem.Budget, editableCompensatedItemData.Budget))
                {
                    if (editableCompensatedItemData.Budget != null)
                    {
                        _editableCompensatedItem.Budget = editableCompensatedItemData.Budget.BlBudget;
                    }
                    else
                    {
                        // Clearing the budget also drops any overspend result, which
                        // GetFailedValidations and the status would otherwise keep reporting. The
                        // event is raised only when there was a result to drop.
                        _editableCompensatedItem.Budget = null;
                        if (_budgetOverspendValidationResultType != null)
                        {
                            _budgetOverspendValidationResultType = null;
                            OnRaiseFailedValidationsChangedEvent();
                        }
                    }
                }

                if (!_valueComparer.Equals(_editableCompensatedItem.Codelist1Value, editableCompensatedItemData.Codelist1Value))
                {
                    if (editableCompensatedItemData.Codelist1Value != null)
                    {
                        _editableCompensatedItem.Codelist1Value = editableCompensatedItemData.Codelist1Value.BlCodelistItem;
                    }
                    else
                    {
                        _editableCompensatedItem.Codelist1Value = null;
                    }
                }

                if (!_valueComparer.Equals(_editableCompensatedItem.Codelist2Value, editableCompensatedItemData.Codelist2Value))
                {
                    if (editableCompensatedItemData.Codelist2Value != null)
                    {
                        _editableCompensatedItem.Codelist2Value = editableCompensatedItemData.Codelist2Value.BlCodelistItem;
                    }
                    else
                    {
                        _editableCompensatedItem.Codelist2Value = null;
                    }
                }

                if (!_valueComparer.Equals(_editableCompensatedItem.Codelist3Value, editableCompensatedItemData.Codelist3Value))
                {
                    if (editableCompensatedItemData.Codelist3Value != null)
                    {
                        _editableCompensatedItem.Codelist3Value = editableCompensatedItemData.Codelist3Value.BlCodelistItem;
                    }
                    else
                    {
                        _editableCompensatedItem.Codelist3Value = null;
                    }
                }

                if (!_valueComparer.Equals(_editableCompensatedItem.Codelist4Value, editableCompensatedItemData.Codelist4Value))
                {
                    if (editableCompensatedItemData.Codelist4Value != null)
                    {
                        _editableCompensatedItem.Codelist4Value = editableCompensatedItemData.Codelist4Value.BlCodelistItem;
                    }
                    else
                    {
                        _editableCompensatedItem.Codelist4Value = null;
                    }
                }

                if (!_valueComparer.Equals(_editableCompensatedItem.Codelist5Value, editableCompensatedItemData.Codelist5Value))
                {
                    if (editableCompensatedItemData.Codelist5Value != null)
                    {
                        _editableCompensatedItem.Codelist5Value = editableCompensatedItemData.Codelist5Value.BlCodelistItem;
                    }
                    else
                    {
                        _editableCompensatedItem.Codelist5Value = null;
                    }
                }

                if (!_valueComparer.Equals(_editableCompensatedItem.Codelist6Value, editableCompensatedItemData.Codelist6Value))
                {
                    if (editableCompensatedItemData.Codelist6Value != null)
                    {
                        _editableCompensatedItem.Codelist6Value = editableCompensatedItemData.Codelist6Value.BlCodelistItem;
                    }
                    else
                    {
                        _editableCompensatedItem.Codelist6Value = null;
                    }
                }

                if (!_valueComparer.Equals(_editableCompensatedItem.TextField, editableCompensatedItemData.TextField))
                {
                    _editableCompensatedItem.TextField = editableCompensatedItemData.TextField;
                }

                if (!_valueComparer.Equals(_editableCompensatedItem.IntegerField, editableCompensatedItemData.IntegerField))
                {
                    _editableCompensatedItem.IntegerField = editableCompensatedItemData.IntegerField;
                }

                if (!_valueComparer.Equals(_editableCompensatedItem.DecimalField, editableCompensatedItemData.DecimalField))
                {
                    _editableCompensatedItem.DecimalField = editableCompensatedItemData.DecimalField;
                }

                if (!_valueComparer.Equals(_editableCompensatedItem.Note, editableCompensatedItemData.Note))
                {
                    _editableCompensatedItem.Note = editableCompensatedItemData.Note;
                }

                if (!_valueComparer.Equals(_editableCompensatedItem.PhotoName, editableCompensatedItemData.PhotoName))
                {
                    _editableCompensatedItem.PhotoName = editableCompensatedItemData.PhotoName;
                }
                // Runs even when no field changed, so every call ends with a fresh validation and
                // the parent's header callback.
                RefreshHeaderValidationStatus();
            });
        }

        /// <summary>
        /// Only values above 100 are rejected, so with a positive original the new price is at most
        /// the original. Unlike SetBasePriceAsync, this always writes, revalidates and notifies
        /// totals, even when the price stays the same. It returns the new base price: 80 with an
        /// original of 50 gives 40.
        /// </summary>
        public async Task<decimal> SetPercentOffBasePriceAsync(decimal percentOffBasePrice)
        {
            if (percentOffBasePrice > 100)
            {
                throw new ArgumentException("percentOffBasePrice");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                _editableCompensatedItem.BasePrice = RecalculateBasePrice(percentOffBasePrice);
                RefreshHeaderValidationStatus();
            });

            OnTotalValueChanged();

            // Read after the scheduled block has finished, so it is the price just computed.
            return _editableCompensatedItem.BasePrice;
        }

        /// <summary>
        /// Makes sure the minimum is known, then accepts quantities from that minimum up to the
        /// Quantity attribute's maximum, both ends inclusive; anything else throws
        /// ArgumentOutOfRangeException. With batches of 2 and 3 the minimum is 5, so 4 throws and 5
        /// is accepted. An unchanged quantity returns without raising events.
        /// </summary>
        public async Task SetQuantityAsync(decimal quantity)
        {
            if (!_minimalAllowedQuantity.HasValue)
            {
                // Fills _minimalAllowedQuantity, so .Value in the range check below has a value.
                await GetMinimalAllowedQuantityAsync();
            }

            if (quantity <= ((MaxAllowedPropertyValueAttribute)(RuntimeReflectionExtensions.GetRuntimeProperty(typeof(EditableCompensatedItem), "Quantity")
                    .GetCustomAttribute(typeof(MaxAllowedPropertyValueAttribute), false))).MaxAllowedValue &&
                quantity >= _minimalAllowedQuantity.Value)
            {
                if (_editableCompensatedItem.Quantity != quantity)
                {
                    // Captured before the write; it feeds the zero-crossing checks and the
                    // QuantityChanged arguments.
                    decimal oldQuantity = _editableCompensatedItem.Quantity;

                    await CustomTaskScheduler.Schedule(() =>
                    {
                        _editableCompensatedItem.Quantity = quantity;
                        // A single batch is kept equal to the item quantity before revalidation
                        // runs.
                        UpdateBatchQuantityIfNeeded(quantity);
                        RefreshHeaderValidationStatus();
                    });

                    // Runs after the scheduled block. It does nothing when no batch presenter has
                    // been requested yet.
                    UpdateCurrentBatchQuantityIfNeeded(quantity);

                    // The two checks below raise FailedValidationsChanged when the quantity
                    // crosses zero in either direction, because GetFailedValidations hides every
                    // failure at zero. They apply only when a budget is assigned or the freshly
                    // cached result has failures. For example, 0 to 3 raises it, while 3 to 5 does
                    // not.
                    if (_editableCompensatedItem.Budget != null || (_compensatedItemValidationResult != null && _compensatedItemValidationResult.FailedValidations.Any()))
                    {
                        if (Quantity > 0 && oldQuantity.Equals(0))
                        {
                            OnRaiseFailedValidationsChangedEvent();
                        }
                    }

                    if (_editableCompensatedItem.Budget != null || (_compensatedItemValidationResult != null && _compensatedItemValidationResult.FailedValidations.Any()))
                    {
                        if (oldQuantity > 0)
                        {
                            if (Quantity.Equals(0))
                            {
                                OnRaiseFailedValidationsChangedEvent();
                            }
                        }
                    }

                    // Raised directly with the old and new values, not posted to the UI context.
                    if (QuantityChanged != null)
                    {
                        QuantityChanged(this, new ItemQuantityChangedEventArgs(oldQuantity, quantity));
                    }

                    OnTotalValueChanged();
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Quantity");
            }
        }

        /// <summary>
        /// Loads the batches inside the scheduler, wraps each one and builds a presenter that is
        /// given this item. The presenter replaces _currentBatch, so only the latest one receives
        /// quantity updates from SetQuantityAsync.
        /// </summary>
        public async Task<CompensationItemBatchPresenter> GetCompensationItemBatchPresenterAsync()
        {
            var batches = new List<EditableCompensationItemBatch>();

            await CustomTaskScheduler.Schedule(() =>
            {
                _editableCompensatedItem.Batches.LoadItems();

                foreach (BusinessLayer.Documents.Compensations.EditableCompensationItemBatch batch in _editableCompensatedItem.Batches)
                {
                    batches.Add(new EditableCompensationItemBatch(batch));
                }
            });

            var presenter =new CompensationItemBatchPresenter(batches,this);
            
            _currentBatch = presenter;

            return presenter;
        }

        /// <summary>
        /// Cached after the first call. With more than one batch the minimum is the sum of the
        /// batch quantities, so batches of 2 and 3 give 5; with zero or one batch it is 0. The
        /// value is stored even when it is 0, and later batch changes are not picked up unless
        /// SetMinimalAllowedQuantity replaces it.
        /// </summary>
        public async Task<decimal> GetMinimalAllowedQuantityAsync()
        {
            decimal result = default(decimal);

            if (_minimalAllowedQuantity.HasValue)
            {
                result = _minimalAllowedQuantity.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _editableCompensatedItem.Batches.LoadItems();

                    if (_editableCompensatedItem.Batches.Count() > 1)
                    {
                        result = _editableCompensatedItem.Batches.Sum(x => x.Quantity);
                    }
                });

                _minimalAllowedQuantity = result;
            }


            return result;
        }

        /// <summary>
        /// Passing null clears the unit. Revalidation runs only while Quantity is above zero, but
        /// totals are notified in every case.
        /// </summary>
        public async Task SetUnitAsync(ProductPackage productPackage)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (productPackage == null)
                {
                    _editableCompensatedItem.Unit = null;
                }
                else
                {
                    _editableCompensatedItem.Unit = productPackage.BlProductPackage;
                }

                if ( Quantity > 0)
                {
                    RefreshHeaderValidationStatus();
                }
                
            });

            OnTotalValueChanged();
        }

        /// <summary>
        /// Returns null when the item has no product; otherwise it returns a new wrapper built
        /// inside the scheduler.
        /// </summary>
        public async Task<Product> GetProductAsync()
        {
            Product result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_editableCompensatedItem.Product != null)
                {
                    result = new Product(_editableCompensatedItem.Product);
                }
            });

            return result;
        }

        /// <summary>
        /// Takes the subscribers at call time and posts the invocation to the UI context. The null
        /// check runs inside the posted action.
        /// </summary>
        internal void OnBarcodeScannerQuantityChanged()
        {
            EventHandler handler = BarcodeScannerQuantityChanged;

            ApplicationSessionContext.Instance.PostInUiContext(() =>
            {
                if (handler != null)
                {
                    handler.Invoke(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Revalidates the item. When there was no cached result or the status level changed, it
        /// raises both events. When the level is the same but the set of failures differs, it
        /// raises only FailedValidationsChanged. The new result is cached after the comparison, and
        /// then the parent's budget callback is invoked with the item's budget.
        /// </summary>
        internal void RefreshValidationStatus()
        {
            BusinessLayer.Documents.Compensations.CompensatedItemValidation newValidationResult = _editableCompensatedItem.Validate();

            // Both statuses are computed with the same current overspend result and Quantity, so
            // only the item's own failures can make them differ.
            if (_compensatedItemValidationResult == null || ValidationResultToValidationStatus(_compensatedItemValidationResult) != ValidationResultToValidationStatus(newValidationResult))
            {
                OnRaiseValidationStatusChangedEvent();
                OnRaiseFailedValidationsChangedEvent();
            }
            else if (FailedValidationsResultWasChanged(newValidationResult))
            {
                OnRaiseFailedValidationsChangedEvent();
            }

            _compensatedItemValidationResult = newValidationResult;

            if (_refreshHeaderValidationStatus != null)
            {
                _refreshBudgetValidationStatus(_editableCompensatedItem.Budget, this);
            }
        }

        /// <summary>
        /// Stores the overspend result pushed by the parent. FailedValidationsChanged is raised
        /// whenever the result is not null, even if it equals the old one, and never when null is
        /// passed. Clearing with a notification goes through UpdateValidBudgetValidationStatus.
        /// </summary>
        internal void UpdateOverspendBudgetValidationStatus(CompensationValidationBudgetResult validationResultType)
        {
            _budgetOverspendValidationResultType = validationResultType;
            if (_budgetOverspendValidationResultType != null)
            {
                OnRaiseFailedValidationsChangedEvent();
            }
        }

        /// <summary>
        /// Clears the overspend result and raises FailedValidationsChanged only if a result was set
        /// before.
        /// </summary>
        internal void UpdateValidBudgetValidationStatus()
        {
            CompensationValidationBudgetResult savedBudgetOverspendValidationResultType = _budgetOverspendValidationResultType;

            _budgetOverspendValidationResultType = null;
            if (savedBudgetOverspendValidationResultType != null)
            {
                OnRaiseFailedValidationsChangedEvent();
            }
        }

        /// <summary>
        /// Same comparison and events as RefreshValidationStatus, but it ends by calling the
        /// parent's header callback instead of the budget one. Every setter in this class calls it.
        /// The assignment after the branches stores the new result whichever branch ran.
        /// </summary>
        internal void RefreshHeaderValidationStatus()
        {
            BusinessLayer.Documents.Compensations.CompensatedItemValidation newValidationResult = _editableCompensatedItem.Validate();

            if (_compensatedItemValidationResult == null || ValidationResultToValidationStatus(_compensatedItemValidationResult) != ValidationResultToValidationStatus(newValidationResult))
            {
                _compensatedItemValidationResult = newValidationResult;

                OnRaiseValidationStatusChangedEvent();
                OnRaiseFailedValidationsChangedEvent();
            }
            else if (FailedValidationsResultWasChanged(newValidationResult))
            {
                _compensatedItemValidationResult = newValidationResult;

                OnRaiseFailedValidationsChangedEvent();
            }

            _compensatedItemValidationResult = newValidationResult;

            if (_refreshHeaderValidationStatus != null)
            {
                _refreshHeaderValidationStatus(_editableCompensatedItem.Budget, this);
            }
        }

        /// <summary>
        /// Replaces the cached minimum, so GetMinimalAllowedQuantityAsync returns this value
        /// instead of computing the batch sum.
        /// </summary>
        internal void SetMinimalAllowedQuantity(decimal minimalAllowedQuantity)
        {
            _minimalAllowedQuantity = minimalAllowedQuantity;
        }

        /// <summary>
        /// Takes the subscribers first and posts to the UI context only if any exist at that
        /// moment.
        /// </summary>
        protected virtual void OnRaiseFailedValidationsChangedEvent()
        {
            EventHandler handler = FailedValidationsChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => { handler.Invoke(this, EventArgs.Empty); });
            }
        }

        protected virtual void OnRaiseValidationStatusChangedEvent()
        {
            EventHandler handler = ValidationStatusChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => { handler.Invoke(this, EventArgs.Empty); });
            }
        }

        /// <summary>
        /// Notifies the parent through its totals callback first, which is skipped once Dispose has
        /// cleared the callbacks. Then it posts TotalValuesChanged to the UI context.
        /// </summary>
        protected virtual void OnTotalValueChanged()
        {
            if (_refreshHeaderValidationStatus != null)
            {
                _totalValuesChangedExecuted();
            }

            EventHandler handler = TotalValuesChanged;

            ApplicationSessionContext.Instance.PostInUiContext(() =>
            {
                if (handler != null)
                {
                    handler.Invoke(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Compares the cached result with a new one. Different failure counts mean the result
        /// changed. Equal non-zero counts compare the two sets of wrapped failures, which relies on
        /// the wrapper's equality and hashing. For example, old {A, B} and new {A, C} leave {B}
        /// after removal, so the method returns true; two empty results return false.
        /// </summary>
        private bool FailedValidationsResultWasChanged(BusinessLayer.Documents.Compensations.CompensatedItemValidation compensatedItemValidationResult)
        {
            bool result = false;

            var oldValidationsCount = 0;
            var newValidationsCount = 0;

            if (_compensatedItemValidationResult != null)
            {
                oldValidationsCount = _compensatedItemValidationResult.FailedValidations.Count();
            }

            if (compensatedItemValidationResult != null)
            {
                newValidationsCount = compensatedItemValidationResult.FailedValidations.Count();
            }

            if (oldValidationsCount == newValidationsCount && oldValidationsCount > 0)
            {
                if (_compensatedItemValidationResult != null && compensatedItemValidationResult != null)
                {
                    var oldValidations = new HashSet<CompensatedItemValidationResult>();
                    foreach (BusinessLayer.Documents.Compensations.CompensatedItemValidationResult validationResult in _compensatedItemValidationResult.FailedValidations)
                    {
                        oldValidations.Add(new CompensatedItemValidationResult(validationResult));
                    }
                    var newValidations = new HashSet<CompensatedItemValidationResult>();
                    foreach (BusinessLayer.Documents.Compensations.CompensatedItemValidationResult validationResult in compensatedItemValidationResult.FailedValidations)
                    {
                        newValidations.Add(new CompensatedItemValidationResult(validationResult));
                    }

                    // Because the counts are equal, anything left in the old set means a failure
                    // was replaced by a different one.
                    oldValidations.ExceptWith(newValidations);

                    if (oldValidations.Count > 0)
                    {
                        result = true;
                    }
                }
            }
            else if (oldValidationsCount != newValidationsCount)
            {
                result = true;
            }


            return result;
        }

        /// <summary>
        /// Maps a result to one of three levels. Any error-type failure, or an error-type overspend
        /// while Quantity is above zero, gives OneOrMoreErrorValidationsFailed. Otherwise, any
        /// failure of any type, or a warning overspend with a positive quantity, gives
        /// FailedOnlyWarningValidations. A null result gives IsValid even when an overspend result
        /// is set.
        /// </summary>
        private ValidationStatus ValidationResultToValidationStatus(BusinessLayer.Documents.Compensations.CompensatedItemValidation compensatedItemValidation)
        {
            ValidationStatus result = ValidationStatus.IsValid;

            if (compensatedItemValidation != null)
            {
                if (compensatedItemValidation.FailedValidations.Any(x => x.Type == BusinessLayer.Infrastructure.ValidationResultType.Error) || (_budgetOverspendValidationResultType != null && _budgetOverspendValidationResultType.Type == ValidationResultType.Error && Quantity > 0))
                {
                    result = ValidationStatus.OneOrMoreErrorValidationsFailed;
                }
                else if (compensatedItemValidation.FailedValidations.Any() || (_budgetOverspendValidationResultType != null && _budgetOverspendValidationResultType.Type == ValidationResultType.Warning && Quantity > 0))
                {
                    result = ValidationStatus.FailedOnlyWarningValidations;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the batches if they are not loaded yet. When there is exactly one batch, its
        /// quantity is kept equal to the item's; with zero or several batches nothing changes.
        /// </summary>
        private void UpdateBatchQuantityIfNeeded(decimal quantity)
        {
            if (!_editableCompensatedItem.Batches.IsLoaded)
            {
                _editableCompensatedItem.Batches.LoadItems();
            }

            if (_editableCompensatedItem.Batches.Count() == 1)
            {
                BusinessLayer.Documents.Compensations.EditableCompensationItemBatch batch = _editableCompensatedItem.Batches.GetEditableCompensationItemBatchAtIndex(0);

                if (batch.Quantity != quantity)
                {
                    batch.Quantity = quantity;
                }
            }
        }

        /// <summary>
        /// Uses a null-conditional call, so nothing happens before
        /// GetCompensationItemBatchPresenterAsync has created a presenter.
        /// </summary>
        private void UpdateCurrentBatchQuantityIfNeeded(decimal quantity)
        {
            _currentBatch?.UpdateSingleBatchQuantity(quantity);
        }
    }
}
