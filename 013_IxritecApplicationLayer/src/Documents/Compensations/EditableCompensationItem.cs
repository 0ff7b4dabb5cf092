/*
 * Wraps one business-layer compensation item for the application layer. Reads of its values,
 * labels and code lists run inside CustomTaskScheduler.Schedule, and the results are converted
 * into application-layer wrappers after the await. Writes copy only changed values back, then
 * re-validate. The latest validation result is cached and combined with a budget-overspent result
 * supplied by the owner to form a ValidationStatus. Changes are reported in two ways: events
 * posted to the UI context through ApplicationSessionContext, and owner callbacks for header,
 * budget and total recalculation, which Dispose clears. Quantity edits are bounded above by the
 * Quantity attribute and below by a minimum derived from the item's batches.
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
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Compensations;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// Instances are built only inside this assembly through the internal constructor and keep the
    /// same business-layer item for their whole life. The owner's callbacks let item-level changes
    /// trigger recalculation on the owner's side.
    /// </summary>
    public class EditableCompensationItem
    {
        /// <summary>
        /// Every property and async getter reads from this object, and every setter writes to it.
        /// </summary>
        private readonly BusinessLayer.Documents.Compensations.EditableCompensationItem _editableCompensationItem;
        /// <summary>
        /// Used by SetEditableCompensationItemDataAsync to skip assignments whose value has not
        /// changed, so business-layer setters run only on real differences.
        /// </summary>
        private readonly ValueComparer _valueComparer;
        
        /// <summary>
        /// Supplied by the owner; null means no budget problem. GetFailedValidations and
        /// ValidationResultToValidationStatus take it into account only while Quantity is above
        /// zero.
        /// </summary>
        private CompensationValidationBudgetResult _budgetOverspentValidationResultType;
        /// <summary>
        /// Last cached validation result. It stays null until GetValidationStatusAsync,
        /// RefreshValidationStatus or RefreshHeaderValidationStatus runs, and GetFailedValidations
        /// reports no item failures while it is null.
        /// </summary>
        private BusinessLayer.Documents.Compensations.CompensationItemValidation _compensationItemValidationResult;
        /// <summary>
        /// Owner callbacks. Dispose sets them to null, and they are invoked with a null check, so
        /// after Dispose they are skipped.
        /// </summary>
        private Action<BusinessLayer.Budgets.Budget, EditableCompensationItem> _refreshHeaderValidationStatus;
        private Action<BusinessLayer.Budgets.Budget, EditableCompensationItem> _refreshBudgetValidationStatus;
        private Action _totalValuesChangedExecuted;
        /// <summary>
        /// Unit captured at the start of the last SetUnitAsync. FailedValidationsResultWasChanged
        /// compares it with the current unit, so a unit change can force FailedValidationsChanged
        /// even when the set of failures is unchanged.
        /// </summary>
        private BusinessLayer.Products.ProductPackage _oldProductPackage;
        /// <summary>
        /// Quantity captured before the last effective SetQuantityAsync. It is used to detect
        /// crossings of zero and is passed as the old value in ItemQuantityChangedEventArgs.
        /// </summary>
        private decimal _oldQuantity;
        /// <summary>
        /// Lower bound for SetQuantityAsync. It is null until GetMinimalAllowedQuantityAsync
        /// computes it or SetMinimalAllowedQuantity sets it, and once set it is not recomputed
        /// here.
        /// </summary>
        private decimal? _minimalAllowedQuantity;
        /// <summary>
        /// Last presenter handed out by GetCompensationItemBatchPresenterAsync, kept so that later
        /// quantity edits can be pushed to it.
        /// </summary>
        private CompensationItemBatchPresenter _currentBatch;

        /// <summary>
        /// Only stores its arguments; none of the callbacks is called here. A null
        /// budgetOverspentValidationResultType starts the item with no budget failure.
        /// </summary>
        internal EditableCompensationItem(
            BusinessLayer.Documents.Compensations.EditableCompensationItem editableCompensationItem,
            CompensationValidationBudgetResult budgetOverspentValidationResultType,
            Action totalValuesChangedExecuted, 
            Action<BusinessLayer.Budgets.Budget, EditableCompensationItem> refreshHeaderValidationStatus,
            Action<BusinessLayer.Budgets.Budget, EditableCompensationItem> refreshBudgetValidationStatus)
        {
            _editableCompensationItem = editableCompensationItem;
            _totalValuesChangedExecuted = totalValuesChangedExecuted;
            _refreshHeaderValidationStatus = refreshHeaderValidationStatus;
            _refreshBudgetValidationStatus = refreshBudgetValidationStatus;
            _budgetOverspentValidationResultType = budgetOverspentValidationResultType;
            _valueComparer = new ValueComparer();
        }

        /// <summary>
        /// SetQuantityAsync reads MaxAllowedPropertyValue from this property by reflection, so
        /// changing that value changes the accepted upper bound directly. For example, 9999999.999
        /// has 10 digits and 3 decimal places, matching the other two attributes.
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9999999.999)]
        public decimal Quantity => _editableCompensationItem.Quantity;

        /// <summary>
        /// Read-only pass-through. The digit and decimal-place attributes are metadata for other
        /// code; nothing in this class checks them.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal BasePrice => _editableCompensationItem.BasePrice;

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal ValueWithoutVAT => _editableCompensationItem.ValueWithoutVAT;

        /// <summary>
        /// Nullable pass-through, so a missing VAT value reaches the caller as null rather than
        /// zero. The same holds for the other rates and VAT amounts below.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT => _editableCompensationItem.VAT;

        [MaxCountOfDigits(6)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VATRate => _editableCompensationItem.VATRate;
        
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT2 => _editableCompensationItem.VAT2;

        [MaxCountOfDigits(6)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT2Rate => _editableCompensationItem.VAT2Rate;
        
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT3 => _editableCompensationItem.VAT3;

        [MaxCountOfDigits(6)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT3Rate => _editableCompensationItem.VAT3Rate;

        /// <summary>
        /// Gives other application-layer types in the assembly access to the wrapped business
        /// object.
        /// </summary>
        internal BusinessLayer.Documents.Compensations.EditableCompensationItem BlEditableCompensationItem => _editableCompensationItem;

        /// <summary>
        /// QuantityChanged is raised synchronously on the thread that called SetQuantityAsync. The
        /// other four events are posted to the UI context.
        /// </summary>
        public event EventHandler BarcodeScannerQuantityChanged;
        public event EventHandler FailedValidationsChanged;
        public event EventHandler TotalValuesChanged;
        public event EventHandler ValidationStatusChanged;
        public event EventHandler<ItemQuantityChangedEventArgs> QuantityChanged;

        /// <summary>
        /// Only detaches the owner callbacks; event subscribers stay attached. Afterwards
        /// OnTotalValueChanged skips its callback branch, and both refresh methods skip their
        /// callback.
        /// </summary>
        internal void Dispose()
        {
            _totalValuesChangedExecuted = null;
            _refreshHeaderValidationStatus = null;
            _refreshBudgetValidationStatus = null;
        }

        /// <summary>
        /// Returns null when the item has no budget; otherwise it returns a fresh wrapper created
        /// by Budget.Create on each call.
        /// </summary>
        public async Task<Budget> GetBudgetAsync()
        {
            Budget budget = null;
            
            // The value is captured into a local inside the scheduled lambda and returned after
            // the await. The getters below all follow this pattern.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_editableCompensationItem.Budget != null)
                {
                    budget = Budget.Create(_editableCompensationItem.Budget);
                }
            });

            return budget;
        }

        /// <summary>
        /// The label is a static member of the business-layer class, so every item returns the same
        /// text. It is still read through the scheduler.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Documents.Compensations.EditableCompensationItem.Codelist1Label;
            });

            return label;
        }

        /// <summary>
        /// Two steps: the business-layer collection is fetched on the scheduler, then converted
        /// through GetCodelistValuesAsync after that await completes. Code lists 2 to 6 follow the
        /// same steps.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemColleciton = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemColleciton = _editableCompensationItem.Codelist1PossibleValues;
            });

            return await codelistItemColleciton.GetCodelistValuesAsync();
        }

        public async Task<string> GetCodelist2LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Documents.Compensations.EditableCompensationItem.Codelist2Label;
            });

            return label;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemColleciton = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemColleciton = _editableCompensationItem.Codelist2PossibleValues;
            });

            return await codelistItemColleciton.GetCodelistValuesAsync();
        }

        public async Task<string> GetCodelist3LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Documents.Compensations.EditableCompensationItem.Codelist3Label;
            });

            return label;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemColleciton = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemColleciton = _editableCompensationItem.Codelist3PossibleValues;
            });

            return await codelistItemColleciton.GetCodelistValuesAsync();
        }
        
        public async Task<string> GetCodelist4LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Documents.Compensations.EditableCompensationItem.Codelist4Label;
            });

            return label;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemColleciton = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemColleciton = _editableCompensationItem.Codelist4PossibleValues;
            });

            return await codelistItemColleciton.GetCodelistValuesAsync();
        }
        
        public async Task<string> GetCodelist5LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Documents.Compensations.EditableCompensationItem.Codelist5Label;
            });

            return label;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemColleciton = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemColleciton = _editableCompensationItem.Codelist5PossibleValues;
            });

            return await codelistItemColleciton.GetCodelistValuesAsync();
        }

        public async Task<string> GetCodelist6LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Documents.Compensations.EditableCompensationItem.Codelist6Label;
            });

            return label;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemColleciton = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemColleciton = _editableCompensationItem.Codelist6PossibleValues;
            });

            return await codelistItemColleciton.GetCodelistValuesAsync();
        }

        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Documents.Compensations.EditableCompensationItem.DecimalFieldLabel;
            });

            return label;
        }

        /// <summary>
        /// Builds a snapshot of the editable fields. Business values that are null become null
        /// wrappers rather than empty items, so the caller can tell "not set" apart.
        /// </summary>
        public async Task<EditableCompensationItemData> GetEditableCompensationItemDataAsync()
        {
            EditableCompensationItemData editableCompensationItemData = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                Budget budget = null;
                if (_editableCompensationItem.Budget != null)
                {
                    budget = Budget.Create(_editableCompensationItem.Budget);    
                }

                CodelistItem codelist1Value = null;
                if (_editableCompensationItem.Codelist1Value != null)
                {
                    codelist1Value = new CodelistItem(_editableCompensationItem.Codelist1Value);
                }

                CodelistItem codelist2Value = null;
                if (_editableCompensationItem.Codelist2Value != null)
                {
                    codelist2Value = new CodelistItem(_editableCompensationItem.Codelist2Value);
                }

                CodelistItem codelist3Value = null;
                if (_editableCompensationItem.Codelist3Value != null)
                {
                    codelist3Value = new CodelistItem(_editableCompensationItem.Codelist3Value);
                }

                CodelistItem codelist4Value = null;
                if (_editableCompensationItem.Codelist4Value != null)
                {
                    codelist4Value = new CodelistItem(_editableCompensationItem.Codelist4Value);
                }

                CodelistItem codelist5Value = null;
                if (_editableCompensationItem.Codelist5Value != null)
                {
                    codelist5Value = new CodelistItem(_editableCompensationItem.Codelist5Value);
                }
                
                CodelistItem codelist6Value = null;
                if (_editableCompensationItem.Codelist6Value != null)
                {
                    codelist6Value = new CodelistItem(_editableCompensationItem.Codelist6Value);
                }

                // The converted budget and six code-list values are passed together with the
                // business item itself.
                editableCompensationItemData = new EditableCompensationItemData(
                    _editableCompensationItem, 
                    budget, 
                    codelist1Value, 
                    codelist2Value, 
                    codelist3Value, 
                    codelist4Value, 
                    codelist5Value,
                    codelist6Value);
            });

            return editableCompensationItemData;
        }

        /// <summary>
        /// Synchronous: it reads only the cached result and the budget result and never
        /// re-validates, so call it after GetValidationStatusAsync or a refresh. With Quantity at 0
        /// it returns an empty presenter even when failures are cached. For example, a quantity of
        /// 0 with a cached failure and an overspent budget yields no entries.
        /// </summary>
        public CollectionPresenter<CompensationItemValidationResult> GetFailedValidations()
        {
            var failedValidations = new List<CompensationItemValidationResult>();

            if (_compensationItemValidationResult != null && Quantity > 0)
            {
                foreach (var compensationItemValidationResult in _compensationItemValidationResult.FailedValidations)
                {
                    // Failures with this identification are downcast to their business subtype so
                    // that the specialised wrapper can be built. The cast requires that this
                    // identification always arrives with that subtype; otherwise it throws
                    // InvalidCastException.
                    if (compensationItemValidationResult.Identification ==
                        BusinessLayer.Documents.Compensations.CompensationItemValidationFailure.GivenProductIsInDifferentThanDefaultUnit)
                    {
                        failedValidations.Add(new CompensationItemDefaultUomValidationResult(
                            (BusinessLayer.Documents.Compensations.CompensationItemDefaultUomValidationResult) compensationItemValidationResult));
                    }
                    else
                    {
                        failedValidations.Add(new CompensationItemValidationResult(compensationItemValidationResult));
                    }
                }
            }

            // The budget entry is appended after all item failures, so it is always last in the
            // list.
            if (_budgetOverspentValidationResultType != null && Quantity > 0)
            {
                failedValidations.Add(new CompensationItemBudgetValidationResult(_budgetOverspentValidationResultType));
            }

            return new CollectionPresenter<CompensationItemValidationResult>(failedValidations);
        }

        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Documents.Compensations.EditableCompensationItem.IntegerFieldLabel;
            });

            return label;
        }

        public async Task<CodelistItem> GetReasonAsync()
        {
            CodelistItem reason = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // A missing reason comes back as null, and a present one as a new wrapper on each
                // call.
                reason = _editableCompensationItem.Reason != null ? new CodelistItem(_editableCompensationItem.Reason) : null;
            });

            return reason;
        }

        public async Task<string> GetTextFieldLabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Documents.Compensations.EditableCompensationItem.TextFieldLabel;
            });

            return label;
        }

        /// <summary>
        /// When the item has no unit, this falls back to the first package of the product. The
        /// fallback is only returned, not assigned to the item, and the result is null when the
        /// product has no packages.
        /// </summary>
        public async Task<ProductPackage> GetUnitAsync()
        {
            Products.ProductPackage productPackage = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_editableCompensationItem.Unit != null)
                {
                    productPackage = new ProductPackage(_editableCompensationItem.Unit);
                }
                else
                {
                    var productPackageCollection = _editableCompensationItem.Product.GetAllPackages();
                    // Loads the packages first so that Count and GetProductPackageAtIndex see the
                    // loaded items.
                    productPackageCollection.LoadItems();

                    if (productPackageCollection.Count > 0)
                    {
                        productPackage = new ProductPackage(productPackageCollection.GetProductPackageAtIndex(0));    
                    }
                }
            });

            return productPackage;
        }

        /// <summary>
        /// Re-validates and overwrites the cache without raising any event. Unlike the refresh
        /// methods, it leaves change notification to the caller.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                _compensationItemValidationResult = _editableCompensationItem.Validate();
            });

            // The mapping runs after the await on the caller's context. It also reads Quantity and
            // the budget result as they are at that moment.
            return ValidationResultToValidationStatus(_compensationItemValidationResult);
        }

        /// <summary>
        /// Each field is compared with ValueComparer and assigned only when it differs. After all
        /// the assignments, one RefreshHeaderValidationStatus call validates the whole result and
        /// notifies the owner once.
        /// </summary>
        public async Task SetEditableCompensationItemDataAsync(EditableCompensationItemData editableCompensationItemData)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (!_valueComparer.Equals(_editableCompensationItem.Budget, editableCompensationItemData.Budget))
                {
                    // Assigning a new budget leaves the overspent result unchanged. That result
                    // changes only through UpdateOverspentBudgetValidationStatus or
                    // UpdateValidBudgetValidationStatus.
                    if (editableCompensationItemData.Budget != null)
                    {
                        _editableCompensationItem.Budget = editableCompensationItemData.Budget.BlBudget;
                    }
                    else
                    {
                        // Clearing the budget also clears any overspent result.
                        // FailedValidationsChanged is raised only if a result was actually
                        // present.
                        _editableCompensationItem.Budget = null;

                        if (_budgetOverspentValidationResultType != null)
                        {
                            _budgetOverspentValidationResultType = null;
                            OnRaiseFailedValidationsChangedEvent();
                        }
                    }
                }

                if (!_valueComparer.Equals(_editableCompensationItem.Codelist1Value, editableCompensationItemData.Codelist1Value))
                {
                    if (editableCompensationItemData.Codelist1Value != null)
                    {
                        _editableCompensationItem.Codelist1Value = editableCompensationItemData.Codelist1Value.BlCodelistItem;
                    }
                    else
                    {
                        _editableCompensationItem.Codelist1Value = null;
                    }
                }

                if (!_valueComparer.Equals(_editableCompensationItem.Codelist2Value, editableCompensationItemData.Codelist2Value))
                {
                    if (editableCompensationItemData.Codelist2Value != null)
                    {
                        _editableCompensationItem.Codelist2Value = editableCompensationItemData.Codelist2Value.BlCodelistItem;
                    }
                    else
                    {
                        _editableCompensationItem.Codelist2Value = null;
                    }
                }

                if (!_valueComparer.Equals(_editableCompensationItem.Codelist3Value, editableCompensationItemData.Codelist3Value))
                {
                    if (editableCompensationItemData.Codelist3Value != null)
                    {
                        _editableCompensationItem.Codelist3Value = editableCompensationItemData.Codelist3Value.BlCodelistItem;
                    }
                    else
                    {
                        _editableCompensationItem.Codelist3Value = null;
                    }
                }

                if (!_valueComparer.Equals(_editableCompensationItem.Codelist4Value, editableCompensationItemData.Codelist4Value))
                {
                    if (editableCompensationItemData.Codelist4Value != null)
                    {
                        _editableCompensationItem.Codelist4Value = editableCompensationItemData.Codelist4Value.BlCodelistItem;
                    }
                    else
                    {
                        _editableCompensationItem.Codelist4Value = null;
                    }
                }

                if (!_valueComparer.Equals(_editableCompensationItem.Codelist5Value, editableCompensationItemData.Codelist5Value))
                {
                    if (editableCompensationItemData.Codelist5Value != null)
                    {
                        _editableCompensationItem.Codelist5Value = editableCompensationItemData.Codelist5Value.BlCodelistItem;
                    }
                    else
                    {
                        _editableCompensationItem.Codelist5Value = null;
                    }
                }
                
                if (!_valueComparer.Equals(_editableCompensationItem.Codelist6Value, editableCompensationItemData.Codelist6Value))
                {
                    if (editableCompensationItemData.Codelist6Value != null)
                    {
                        _editableCompensationItem.Codelist6Value = editableCompensationItemData.Codelist6Value.BlCodelistItem;
                    }
                    else
                    {
                        _editableCompensationItem.Codelist6Value = null;
                    }
                }

                if (!_valueComparer.Equals(_editableCompensationItem.TextField, editableCompensationItemData.TextField))
                {
                    _editableCompensationItem.TextField = editableCompensationItemData.TextField;
                }

                if (!_valueComparer.Equals(_editableCompensationItem.IntegerField, editableCompensationItemData.IntegerField))
                {
                    _editableCompensationItem.IntegerField = editableCompensationItemData.IntegerField;
                }

                if (!_valueComparer.Equals(_editableCompensationItem.DecimalField, editableCompensationItemData.DecimalField))
                {
                    _editableCompensationItem.DecimalField = editableCompensationItemData.DecimalField;
                }
                
                if (!_valueComparer.Equals(_editableCompensationItem.Note, editableCompensationItemData.Note))
                {
                    _editableCompensationItem.Note = editableCompensationItemData.Note;
                }
                
                // Runs inside the scheduled lambda, so validation sees every assignment above.
                RefreshHeaderValidationStatus();
            });
        }

        /// <summary>
        /// Order of steps: make sure the lower bound is known, range-check the value, write the
        /// quantity and adjust batches on the scheduler, update the presenter, raise failure events
        /// on zero crossings, raise QuantityChanged, then notify totals.
        /// </summary>
        public async Task SetQuantityAsync(decimal quantity)
        {
            // Computed lazily on first use. For example, with two batches of 2 and 3 the minimum
            // becomes 5, so a later SetQuantityAsync(4) throws.
            if (!_minimalAllowedQuantity.HasValue)
            {
                await GetMinimalAllowedQuantityAsync();
            }
            
            // The attribute must stay on Quantity; without it, attribute is null and the
            // comparison below throws. The lookup by reflection runs on every call.
            var attribute = (MaxAllowedPropertyValueAttribute)typeof(EditableCompensationItem).GetRuntimeProperty(nameof(Quantity)).GetCustomAttribute(typeof(MaxAllowedPropertyValueAttribute), false);
            // Both bounds are inclusive. Setting 10000000 exceeds 9999999.999 and throws
            // ArgumentOutOfRangeException, while setting the current value passes the check but
            // returns without any event.
            if (quantity <= attribute.MaxAllowedValue && quantity >= _minimalAllowedQuantity.Value)
            {
                if (_editableCompensationItem.Quantity != quantity)
                {
                    // Captured before the write so that the event arguments and the crossing
                    // checks see the previous value. The refresh inside the lambda also reads it:
                    // at that point it differs from the new Quantity, so
                    // FailedValidationsResultWasChanged reports a change whenever the failure
                    // count is equal and non-zero.
                    _oldQuantity = _editableCompensationItem.Quantity;
                    
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        _editableCompensationItem.Quantity = quantity;

                        // Batches are adjusted before validation runs, so the validation sees the
                        // item and its single batch in step.
                        UpdateBatchQuantityIfNeeded(quantity);
                        RefreshHeaderValidationStatus();
                    });

                    // The presenter is updated outside the scheduler, on the caller's context.
                    UpdateCurrentBatchQuantityIfNeeded(quantity);

                    // GetFailedValidations hides everything at quantity 0, so a crossing of zero
                    // in either direction changes what it returns. These two blocks announce that
                    // change only when there is a budget or a cached failure. For example, going
                    // from 0 to 2 with a budget raises the event, while going from 2 to 5 does
                    // not.
                    if (_editableCompensationItem.Budget != null || (_compensationItemValidationResult != null && _compensationItemValidationResult.FailedValidations.Any()))
                    {
                        if (Quantity > 0 && _oldQuantity.Equals(0))
                        {
                            OnRaiseFailedValidationsChangedEvent();
                        }
                    }
                    
                    if (_editableCompensationItem.Budget != null || (_compensationItemValidationResult != null && _compensationItemValidationResult.FailedValidations.Any()))
                    {
                        if (_oldQuantity > 0 && Quantity.Equals(0))
                        {
                            OnRaiseFailedValidationsChangedEvent();
                        }
                    }

                    // Raised synchronously, unlike the other events, with the old and new
                    // quantity.
                    if (QuantityChanged != null)
                    {
                        QuantityChanged(this, new ItemQuantityChangedEventArgs(_oldQuantity, quantity));
                    }

                    // Runs for every effective change, after all the validation events have been
                    // queued.
                    OnTotalValueChanged();
                }    
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(Quantity));
            }
        }
        
        /// <summary>
        /// Each call reloads the batches and creates a new presenter, replacing the stored one.
        /// Only the most recent presenter receives later quantity updates.
        /// </summary>
        public async Task<CompensationItemBatchPresenter> GetCompensationItemBatchPresenterAsync()
        {
            var batches = new List<EditableCompensationItemBatch>();
            await CustomTaskScheduler.Schedule(() =>
            {
                _editableCompensationItem.Batches.LoadItems();
                foreach (var compensationItemBatch in _editableCompensationItem.Batches)
                {
                    batches.Add(new EditableCompensationItemBatch(compensationItemBatch));
                }
            });
            var compensationItemBatchPresenter = new CompensationItemBatchPresenter(batches, this);
            _currentBatch = compensationItemBatchPresenter;
            return compensationItemBatchPresenter; 
        }

        /// <summary>
        /// Returns the cached bound when one exists. Otherwise, with zero or one batch the result
        /// stays at 0, and with two or more it is the sum of their quantities. For example, batches
        /// of 1.5 and 2 give 3.5. The value is then cached, so later batch changes do not affect it
        /// unless SetMinimalAllowedQuantity is called.
        /// </summary>
        public async Task<decimal> GetMinimalAllowedQuantityAsync()
        {
            if (_minimalAllowedQuantity.HasValue)
            {
                return _minimalAllowedQuantity.Value;
            }

            var result = new decimal();
            await CustomTaskScheduler.Schedule(() =>
            {
                _editableCompensationItem.Batches.LoadItems();
                if (_editableCompensationItem.Batches.Count() > 1)
                {
                    result = _editableCompensationItem.Batches.Sum(x => x.Quantity);
                }
            });
            _minimalAllowedQuantity = result;
            return result;
        }

        /// <summary>
        /// Records the previous unit for FailedValidationsResultWasChanged, then assigns the new
        /// one, which may be null. Validation is refreshed only while Quantity is above zero, but
        /// totals are notified on every call, even when the unit is unchanged.
        /// </summary>
        public async Task SetUnitAsync(ProductPackage productPackage)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                _oldProductPackage = _editableCompensationItem.Unit;
                if (productPackage == null)
                {
                    _editableCompensationItem.Unit = null;
                }
                else
                {
                    _editableCompensationItem.Unit = productPackage.BlProductPackage;
                }

                if (Quantity > 0)
                {
                    RefreshHeaderValidationStatus();
                }
            });
            
            OnTotalValueChanged();
        }

        public async Task<Product> GetProductAsync()
        {
            // Returns null when the item has no product; otherwise it returns a new wrapper on
            // each call.
            Product product = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_editableCompensationItem.Product != null)
                {
                    product = new Product(_editableCompensationItem.Product);
                }
            });

            return product;
        }

        /// <summary>
        /// The handler is captured before posting, so subscription changes made after this call do
        /// not affect this notification. The null check runs inside the posted action.
        /// </summary>
        internal void OnBarcodeScannerQuantityChanged()
        {
            var evtHandler = BarcodeScannerQuantityChanged;
            ApplicationSessionContext.Instance.PostInUiContext(() =>
            {
                if (evtHandler != null)
                {
                    evtHandler(this, EventArgs.Empty);                    
                }
            });
        }

        /// <summary>
        /// Uses the same comparison as RefreshHeaderValidationStatus but notifies the budget
        /// callback instead of the header callback. A change in ValidationStatus raises both
        /// events; an equal status raises only FailedValidationsChanged, and only if the failures
        /// changed.
        /// </summary>
        internal void RefreshValidationStatus()
        {
            var compensationItemValidation = _editableCompensationItem.Validate();
            if (_compensationItemValidationResult == null ||
                ValidationResultToValidationStatus(_compensationItemValidationResult) !=
                ValidationResultToValidationStatus(compensationItemValidation))
            {
                _compensationItemValidationResult = compensationItemValidation;
                OnRaiseValidationStatusChangedEvent();
                OnRaiseFailedValidationsChangedEvent();
            }
            else
            {
                if (FailedValidationsResultWasChanged(compensationItemValidation))
                {
                    _compensationItemValidationResult = compensationItemValidation;
                    OnRaiseFailedValidationsChangedEvent();
                }
            }

            // The cache ends up holding the new result in every branch.
            _compensationItemValidationResult = compensationItemValidation;
            // Passes the current budget, which may be null, together with this item.
            _refreshBudgetValidationStatus?.Invoke(_editableCompensationItem.Budget, this);
        }

        /// <summary>
        /// A null argument clears the result silently. Only a non-null result raises
        /// FailedValidationsChanged.
        /// </summary>
        internal void UpdateOverspentBudgetValidationStatus(CompensationValidationBudgetResult validationResultType)
        {
            _budgetOverspentValidationResultType = validationResultType;

            if (_budgetOverspentValidationResultType != null)
            {
                OnRaiseFailedValidationsChangedEvent();
            }
        }

        /// <summary>
        /// The event is raised only when a result was previously present, so repeated calls produce
        /// no further events.
        /// </summary>
        internal void UpdateValidBudgetValidationStatus()
        {
            var oldValidationResultType = _budgetOverspentValidationResultType;
            _budgetOverspentValidationResultType = null;
            if (oldValidationResultType != null)
            {
                OnRaiseFailedValidationsChangedEvent();
            }
        }

        /// <summary>
        /// The old cached result must be compared before it is overwritten further down.
        /// Overwriting it first would make the status comparison always equal and suppress both
        /// events.
        /// </summary>
        internal void RefreshHeaderValidationStatus()
        {
            var compensationItemValidation = _editableCompensationItem.Validate();
            if (_compensationItemValidationResult == null ||
                ValidationResultToValidationStatus(_compensationItemValidationResult) !=
                ValidationResultToValidationStatus(compensationItemValidation))
            {
                OnRaiseValidationStatusChangedEvent();
                OnRaiseFailedValidationsChangedEvent();
            }
            else
            {
                if (FailedValidationsResultWasChanged(compensationItemValidation))
                {
                    OnRaiseFailedValidationsChangedEvent();
                }
            }

            _compensationItemValidationResult = compensationItemValidation;
            // The callback runs after the cache is updated, so the owner reading this item's
            // status sees the new result.
            _refreshHeaderValidationStatus?.Invoke(_editableCompensationItem.Budget, this);
        }

        /// <summary>
        /// Overrides the lower bound. GetMinimalAllowedQuantityAsync then returns this value
        /// without loading the batches.
        /// </summary>
        internal void SetMinimalAllowedQuantity(decimal minimalAllowedQuantity)
        {
            _minimalAllowedQuantity = minimalAllowedQuantity;
        }

        /// <summary>
        /// The handler is captured at call time and posted to the UI context; nothing is posted
        /// when there are no subscribers. OnRaiseValidationStatusChangedEvent below works the same
        /// way.
        /// </summary>
        protected virtual void OnRaiseFailedValidationsChangedEvent()
        {
            var evtHandler = FailedValidationsChanged;

            if (evtHandler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    evtHandler(this, EventArgs.Empty);
                });
            }
        }

        protected virtual void OnRaiseValidationStatusChangedEvent()
        {
            var evtHandler = ValidationStatusChanged;

            if (evtHandler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    evtHandler(this, EventArgs.Empty);                    
                });
            }
        }

        /// <summary>
        /// The owner callback runs synchronously, before the post, and only while
        /// _refreshBudgetValidationStatus is non-null, which means until Dispose. The event post is
        /// queued on every call, with the null check inside it.
        /// </summary>
        protected virtual void OnTotalValueChanged()
        {
            if (_refreshBudgetValidationStatus != null)
            {
                _totalValuesChangedExecuted();    
            }
            
            var evtHandler = TotalValuesChanged;
            ApplicationSessionContext.Instance.PostInUiContext(() =>
            {
                if (evtHandler != null)
                {
                    evtHandler(this, EventArgs.Empty);                    
                }
            });
        }
        
        /// <summary>
        /// Decision rule: differing failure counts mean a change, and equal counts of zero mean no
        /// change. With equal non-zero counts, the result is a change if any old failure is missing
        /// from the new set, or if the unit or quantity differs from the value captured by the last
        /// set call. For example, old A,B against new A,C leaves B, so a change is reported.
        /// </summary>
        private bool FailedValidationsResultWasChanged(BusinessLayer.Documents.Compensations.CompensationItemValidation compensationItemValidationResult)
        {
            var eventNeedsRaised = false;
            var currentFailedValidationsCount = 0;
            var newValidationsCount = 0;
            if (_compensationItemValidationResult != null)
            {
                currentFailedValidationsCount = _compensationItemValidationResult.FailedValidations.Count();
            }
            if (compensationItemValidationResult != null)
            {
                newValidationsCount = compensationItemValidationResult.FailedValidations.Count();
            }

            if (currentFailedValidationsCount == newValidationsCount && currentFailedValidationsCount > 0)
            {
                if (_compensationItemValidationResult != null && compensationItemValidationResult != null)
                {
                    // Membership relies on the equality that CompensationItemValidationResult
                    // defines, because fresh wrappers are built for both sets.
                    var failedValidations1 = new HashSet<CompensationItemValidationResult>();
                    var failedValidations2 = new HashSet<CompensationItemValidationResult>();
                    foreach (var failedValidation in _compensationItemValidationResult.FailedValidations)
                    {
                        failedValidations1.Add(new CompensationItemValidationResult(failedValidation));
                    }
                    foreach (var failedValidation in compensationItemValidationResult.FailedValidations)
                    {
                        failedValidations2.Add(new CompensationItemValidationResult(failedValidation));
                    }
                    
                    failedValidations1.ExceptWith(failedValidations2);
                    // Neither captured value is reset here, so these comparisons reflect the most
                    // recent SetUnitAsync or SetQuantityAsync rather than the most recent refresh.
                    if (failedValidations1.Count > 0 || _oldProductPackage != _editableCompensationItem.Unit || _oldQuantity != _editableCompensationItem.Quantity)
                    {
                        eventNeedsRaised = true;
                    }
                }
            }
            else if (currentFailedValidationsCount != newValidationsCount)
            {
                eventNeedsRaised = true;
            }

            return eventNeedsRaised;
        }
        
        /// <summary>
        /// Precedence is error, then warning, then valid. A null result maps to IsValid even when
        /// the budget result is an error, because the budget check sits inside the null check. For
        /// example, with no item failures and a budget warning, Quantity 3 gives
        /// FailedOnlyWarningValidations while Quantity 0 gives IsValid.
        /// </summary>
        private ValidationStatus ValidationResultToValidationStatus(BusinessLayer.Documents.Compensations.CompensationItemValidation compensationItemValidation)
        {
            var validationStatus = ValidationStatus.IsValid;
            
            if (compensationItemValidation != null)
            {
                // Item failures use the business-layer ValidationResultType, while the budget
                // result uses the application-layer enum of the same name.
                if (compensationItemValidation.FailedValidations.Any(x => x.Type == BusinessLayer.Infrastructure.ValidationResultType.Error) ||
                    (_budgetOverspentValidationResultType != null 
                     && _budgetOverspentValidationResultType.Type == ApplicationLayer.Infrastructure.ValidationResultType.Error 
                     && Quantity > 0))
                {
                    validationStatus = ValidationStatus.OneOrMoreErrorValidationsFailed;
                }
                else if (compensationItemValidation.FailedValidations.Any() || 
                         (_budgetOverspentValidationResultType != null && 
                          _budgetOverspentValidationResultType.Type == ApplicationLayer.Infrastructure.ValidationResultType.Warning 
                          && Quantity > 0))
                {
                    validationStatus = ValidationStatus.FailedOnlyWarningValidations;
                }
            }
            
            return validationStatus;
        }

        /// <summary>
        /// Runs on the scheduler inside SetQuantityAsync. Only when there is exactly one batch does
        /// that batch follow the item quantity; with several batches they are left alone, and their
        /// sum acts as the lower bound instead.
        /// </summary>
        private void UpdateBatchQuantityIfNeeded(decimal quantity)
        {
            if (!_editableCompensationItem.Batches.IsLoaded)
            {
                _editableCompensationItem.Batches.LoadItems();
            }
            
            if (_editableCompensationItem.Batches.Count() == 1)
            {
                var batch = _editableCompensationItem.Batches.GetEditableCompensationItemBatchAtIndex(0);
                if (batch.Quantity != quantity)
                {
                    batch.Quantity = quantity;
                }
            }
        }

        /// <summary>
        /// Copies the field and uses a null-conditional call, so nothing happens before any
        /// presenter has been requested.
        /// </summary>
        private void UpdateCurrentBatchQuantityIfNeeded(decimal quantity)
        {
            var currentBatch = _currentBatch;
            currentBatch?.UpdateSingleBatchQuantity(quantity);
        }
    }
}
