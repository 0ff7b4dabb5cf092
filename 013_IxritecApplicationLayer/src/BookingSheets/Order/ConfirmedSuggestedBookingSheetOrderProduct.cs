/*
 * Wraps a business-layer booking sheet order product that holds suggested and confirmed quantities
 * and rebates, and exposes them to the application layer along with codelist values, free-form
 * fields and the unit. Writes to quantity and unit go through CustomTaskScheduler and raise change
 * events afterwards. Instances come only from Create, which fills the cached codelist wrappers and
 * the unit. Validation state starts empty and is built on first request by invoking
 * RefreshValidationResultTask, which the owner must assign. RefreshValidationResultAsync merges
 * budget failures from the group with the product's own Validate result and then recomputes the
 * status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.ProductBasket;
using Ixritec.ApplicationLayer.Infrastructure;
using BlBookingSheetOrderProduct = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct;
using BlBookingSheetOrderProductValidation = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProductValidation;
using BlBookingSheetOrderProductValidationResult = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProductValidationResult;
using BlConfirmedSuggestedBookingSheetOrderProduct = Ixritec.BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrderProduct;
using BlValidationResultType = Ixritec.BusinessLayer.Infrastructure.ValidationResultType;
using CustomTaskScheduler = Ixritec.ApplicationLayer.Core.AyncSupport.CustomTaskScheduler;
using Product = Ixritec.ApplicationLayer.Products.Product;
using ProductPackage = Ixritec.ApplicationLayer.Products.ProductPackage;


namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    /// <summary>
    /// As an IProductBasketItem, it offers its suggested quantity and unit to the basket, and only
    /// when both are usable.
    /// </summary>
    public class ConfirmedSuggestedBookingSheetOrderProduct : EditableBookingSheetOrderProduct, IProductBasketItem
    {
        #region Fields

        /// <summary>
        /// All values except the cached codelist items and unit are read from and written to this
        /// object. The rebate event subscription made in the constructor stays until UnhookEvents
        /// removes it.
        /// </summary>
        private readonly BlConfirmedSuggestedBookingSheetOrderProduct _confirmedSuggestedBookingSheetOrderProduct;
        /// <summary>
        /// Evaluated again on every CanAddToBasket read, so the answer follows the owner's current
        /// state.
        /// </summary>
        private readonly Func<bool> _canAddToBasket;

        /// <summary>
        /// Application-layer wrappers cached next to the business values. Create fills them, and
        /// each CodelistNValue setter keeps them in step.
        /// </summary>
        private CodelistItem _bookingSheetCodelist1Value;
        private CodelistItem _bookingSheetCodelist2Value;
        private CodelistItem _bookingSheetCodelist3Value;
        private CodelistItem _bookingSheetCodelist4Value;
        private CodelistItem _bookingSheetCodelist5Value;
        private CodelistItem _bookingSheetCodelist6Value;
        /// <summary>
        /// Set in Create, after InitProductUnitIfNeeded may have filled the business unit, and
        /// replaced by SetUnitAsync.
        /// </summary>
        private ProductPackage _unit;
        /// <summary>
        /// Null until the first refresh. Together with _validationStatus, a null here makes
        /// InitValidationsIfNeededAsync run RefreshValidationResultTask.
        /// </summary>
        private CollectionPresenter<BookingSheetOrderValidationResult> _failedValidations;
        private ValidationStatus? _validationStatus;
        /// <summary>
        /// Cached by GetBudgetAsync. It stays null when the business product has no budget, so that
        /// lookup is repeated on every call.
        /// </summary>
        private Budget _budget;
        /// <summary>
        /// Business validation result from the latest refresh. Each refresh replaces it together
        /// with _failedValidations.
        /// </summary>
        private BlBookingSheetOrderProductValidation _bookingSheetOrderProductValidation;
        private ConfirmedSuggestedBookingSheetOrderProductGroup _productGroup;

        #endregion
        #region Constructors

        /// <summary>
        /// productGroup must be non-null, because its Unit is read while calling the base
        /// constructor.
        /// </summary>
        private ConfirmedSuggestedBookingSheetOrderProduct(BlConfirmedSuggestedBookingSheetOrderProduct confirmedSuggestedBookingSheetOrderProduct, 
            ConfirmedSuggestedBookingSheetOrderProductGroup productGroup, BookingSheetDefinition bookingSheetDefinition, Func<bool> canAddToBasket)
            : base(confirmedSuggestedBookingSheetOrderProduct, bookingSheetDefinition, productGroup.Unit)
        {
            _productGroup = productGroup;
            _canAddToBasket = canAddToBasket;
            _confirmedSuggestedBookingSheetOrderProduct = confirmedSuggestedBookingSheetOrderProduct;
            // This subscription lets the business object reach this instance through the handler
            // until UnhookEvents is called.
            _confirmedSuggestedBookingSheetOrderProduct.ConfirmedRebateChanged += HandleConfirmedRebateChanged;
        }

        #endregion
        #region Events and Delegates

        /// <summary>
        /// Posted to the UI context. It is raised only when a later refresh changes the status,
        /// never on the first computation.
        /// </summary>
        public event EventHandler ValidationStatusChanged;

        public event EventHandler FailedValidationCollectionChanged;

        /// <summary>
        /// Re-raised on the UI context whenever the wrapped business object raises its own rebate
        /// event.
        /// </summary>
        public event EventHandler ConfirmedRebateChanged;

        /// <summary>
        /// Raised synchronously by SetConfirmedQtyAsync after the scheduled write completes.
        /// </summary>
        public event EventHandler ConfirmedQtyChanged;

        public event EventHandler UnitChanged;
        #endregion
        #region Properties

        public ConfirmedSuggestedBookingSheetOrderProductGroup ProductGroup => _productGroup;

        /// <summary>
        ///     Str.060
        ///     Udávané pokud je specifikováno v načítaném souboru. V závislosti na nastavení objednávací knihy je minimálně jedno množství ze Str.060 a Str.070 vyplněné.
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal SuggestedQty
        {
            // A missing suggested quantity reads as 0, so callers cannot tell it apart from an
            // explicit zero.
            get => _confirmedSuggestedBookingSheetOrderProduct.SuggestedQty == null ? 0 : _confirmedSuggestedBookingSheetOrderProduct.SuggestedQty.Value;
        }

        /// <summary>
        ///     Str.070
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9999999.999)]
        public decimal ConfirmedQty => _confirmedSuggestedBookingSheetOrderProduct.ConfirmedQty.GetValueOrDefault();

        /// <summary>
        /// Zero is stored as null. If the stored value already equals the result, nothing happens
        /// and no event is raised. For example, 5 is written as 5, 0 is written as null, and
        /// 10000000 throws because it exceeds 9999999.999.
        /// </summary>
        public async Task SetConfirmedQtyAsync(decimal quantity)
        {
            decimal? result = quantity == decimal.Zero ? null : (decimal?)quantity;
            if (_confirmedSuggestedBookingSheetOrderProduct.ConfirmedQty != result)
            {
                // The upper bound is read by reflection from the MaxAllowedPropertyValue attribute
                // on ConfirmedQty, so editing that attribute changes this limit. A null result
                // skips the comparison.
                if (result == null || result <=
                    typeof(ConfirmedSuggestedBookingSheetOrderProduct).GetRuntimeProperty(nameof(ConfirmedQty)).GetCustomAttribute<MaxAllowedPropertyValueAttribute>().MaxAllowedValue)
                {
                    // Both events below fire only after this scheduled write has finished.
                    await CustomTaskScheduler.Schedule(() => { _confirmedSuggestedBookingSheetOrderProduct.ConfirmedQty = result; });

                    OnConfirmedQtyChanged();
                    OnConfirmedValueChanged();
                }
                else
                {
                    throw new ArgumentOutOfRangeException(nameof(ConfirmedQty));
                }
            }
        }

        /// <summary>
        ///     Str.030
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? ConfirmedRebate => _confirmedSuggestedBookingSheetOrderProduct.ConfirmedRebate.GetValueOrDefault();

        /// <summary>
        ///     Str.040
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? SuggestedRebate => _confirmedSuggestedBookingSheetOrderProduct.SuggestedRebate.GetValueOrDefault();

        /// <summary>
        /// Reads the same wrapped object through the BlBookingSheetOrderProduct override.
        /// </summary>
        public decimal? SuggestedValue => BlBookingSheetOrderProduct.SuggestedValue;

        public override BookingSheetType BookingSheetType => BookingSheetType.ConfirmedSuggested;

        /// <summary>
        /// Assigning null clears both the cached wrapper and the business value.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get => _bookingSheetCodelist1Value;
            set
            {
                _bookingSheetCodelist1Value = value;
                _confirmedSuggestedBookingSheetOrderProduct.Codelist1Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist2Value
        {
            get => _bookingSheetCodelist2Value;
            set
            {
                _bookingSheetCodelist2Value = value;
                _confirmedSuggestedBookingSheetOrderProduct.Codelist2Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist3Value
        {
            get => _bookingSheetCodelist3Value;
            set
            {
                _bookingSheetCodelist3Value = value;
                _confirmedSuggestedBookingSheetOrderProduct.Codelist3Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist4Value
        {
            get => _bookingSheetCodelist4Value;
            set
            {
                _bookingSheetCodelist4Value = value;
                _confirmedSuggestedBookingSheetOrderProduct.Codelist4Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist5Value
        {
            get => _bookingSheetCodelist5Value;
            set
            {
                _bookingSheetCodelist5Value = value;
                _confirmedSuggestedBookingSheetOrderProduct.Codelist5Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist6Value
        {
            get => _bookingSheetCodelist6Value;
            set
            {
                _bookingSheetCodelist6Value = value;
                _confirmedSuggestedBookingSheetOrderProduct.Codelist6Value = value?.BlCodelistItem;
            }
        }

        /// <summary>
        /// The attribute states the length limit, but the setter passes any string straight to the
        /// business object.
        /// </summary>
        [StringLength(128)]
        public string TextField
        {
            get => _confirmedSuggestedBookingSheetOrderProduct.TextField;
            set => _confirmedSuggestedBookingSheetOrderProduct.TextField = value;
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField
        {
            get => _confirmedSuggestedBookingSheetOrderProduct.DecimalField;
            set => _confirmedSuggestedBookingSheetOrderProduct.DecimalField = value;
        }

        [StringLength(128)]
        public string TextField2
        {
            get => _confirmedSuggestedBookingSheetOrderProduct.TextField2;
            set => _confirmedSuggestedBookingSheetOrderProduct.TextField2 = value;
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField2
        {
            get => _confirmedSuggestedBookingSheetOrderProduct.DecimalField2;
            set => _confirmedSuggestedBookingSheetOrderProduct.DecimalField2 = value;
        }

        /// <summary>
        ///     Str.080, just getter, for setter use SetUnitAsync method
        /// </summary>
        public ProductPackage Unit => _unit;

        /// <summary>
        /// Rejects null and any call while CanChangeUnit is false. The cached unit is set before
        /// the scheduled business write, and both events fire after that write.
        /// </summary>
        public async Task SetUnitAsync(ProductPackage unit)
        {
            if (unit == null) throw new InvalidOperationException("Can not set empty unit!");

            if (!CanChangeUnit()) throw new InvalidOperationException("Can not set unit!");

            _unit = unit;
            await CustomTaskScheduler.Schedule(() => { _confirmedSuggestedBookingSheetOrderProduct.Unit = unit.BlProductPackage; });
            OnUnitChanged();
            OnConfirmedValueChanged();
        }

        internal override BlBookingSheetOrderProduct BlBookingSheetOrderProduct => _confirmedSuggestedBookingSheetOrderProduct;

        /// <summary>
        /// Must be assigned before the first status or failed-validation request.
        /// InitValidationsIfNeededAsync invokes it without a null check.
        /// </summary>
        internal Func<Task> RefreshValidationResultTask { get; set; }

        /// <summary>
        /// With a unit and SuggestedQty 4 this returns 4. With SuggestedQty 0 or no unit it returns
        /// null.
        /// </summary>
        public decimal? ProductBasketItemQuantity
            => Unit != null && SuggestedQty > decimal.Zero
                ? SuggestedQty : (decimal?)null;

        /// <summary>
        /// Follows the same condition as ProductBasketItemQuantity, so quantity and package are
        /// either both set or both null.
        /// </summary>
        public ProductPackage ProductBasketItemPackage
            => Unit != null && SuggestedQty > decimal.Zero
                ? Unit : null;

        public bool CanAddToBasket => _canAddToBasket();

        public int? IntegerField { get => _confirmedSuggestedBookingSheetOrderProduct.IntegerField; set => _confirmedSuggestedBookingSheetOrderProduct.IntegerField = value; }

        public int? IntegerField2 { get => _confirmedSuggestedBookingSheetOrderProduct.IntegerField2; set => _confirmedSuggestedBookingSheetOrderProduct.IntegerField2 = value; }

        #endregion
        #region Methods

        /// <summary>
        /// The Budget wrapper is built inside the scheduler and cached. Later calls return the
        /// cached instance without scheduling.
        /// </summary>
        public async Task<Budget> GetBudgetAsync()
        {
            if (_budget == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    if (_confirmedSuggestedBookingSheetOrderProduct.Budget != null)
                    {
                        _budget = Budget.Create(_confirmedSuggestedBookingSheetOrderProduct.Budget);
                    }
                });
            }

            return _budget;
        }

        /// <summary>
        /// A unit may be changed only when no default unit exists and the suggested quantity is
        /// zero.
        /// </summary>
        public bool CanChangeUnit()
        {
            return DefaultUnit == null && SuggestedQty == decimal.Zero;
        }

        /// <summary>
        /// Value throws InvalidOperationException if the refresh delegate did not leave a status
        /// set.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            await InitValidationsIfNeededAsync();
            return _validationStatus.Value;
        }

        /// <summary>
        /// Builds a new list on every call. The first overspent-budget failure, if any, comes
        /// first, followed by each of the product's own business failures.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetOrderProductValidationResult>> GetOrderProductFailedValidationsAsync()
        {
            var result = new List<BookingSheetOrderProductValidationResult>();
            await InitValidationsIfNeededAsync();
            // The cast holds because _failedValidations is built only from
            // BookingSheetOrderValidationBudgetResult items.
            var overspentBudgetValidation = (BookingSheetOrderValidationBudgetResult)_failedValidations.FirstOrDefault(x => x.Identification.Equals(BookingSheetOrderValidationFailure.OverspentBudget));
            if (overspentBudgetValidation != null)
            {
                result.Add(await BookingSheetOrderProductValidationResult.CreateAsync(overspentBudgetValidation));
            }
            foreach (var item in _bookingSheetOrderProductValidation.FailedValidations)
            {
                result.Add(new BookingSheetOrderProductValidationResult(item));
            }

            return new CollectionPresenter<BookingSheetOrderProductValidationResult>(result);
        }

        /// <summary>
        /// Returns the cached presenter instance, which stays the same until the next refresh
        /// replaces it.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetOrderValidationResult>> GetFailedValidationsAsync()
        {
            await InitValidationsIfNeededAsync();
            return _failedValidations;
        }

        /// <summary>
        /// Example: a package Qty of 12, quantity 2 and Unit.Qty 6 give 12 * 2 / 6 = 4. Without a
        /// unit the divisor is 1. A Unit.Qty of 0 makes the decimal division throw
        /// DivideByZeroException.
        /// </summary>
        public decimal CalculateQuantityToProductUnit(ProductPackage package, decimal quantity)
        {
            var groupPackageQty = Unit == null ? 1 : Unit.Qty;
            return package.Qty * quantity / groupPackageQty;
        }

        /// <summary>
        /// Group budget failures are kept only when the product has a budget, the group has a
        /// rebate, ConfirmedQty is nonzero, and the failure's budget equals this product's budget.
        /// </summary>
        internal async Task RefreshValidationResultAsync(bool groupHasRebate, IEnumerable<BookingSheetOrderValidationBudgetResult> failedValidations)
        {
            var budget = await GetBudgetAsync();
            var newFailedValidations = new List<BookingSheetOrderValidationBudgetResult>();
            if (budget != null && groupHasRebate && ConfirmedQty != decimal.Zero)
            {
                foreach (var failedValidation in failedValidations)
                {
                    var failedValidationBudget = await failedValidation.GetBudgetAsync();
                    if (budget.Equals(failedValidationBudget))
                    {
                        newFailedValidations.Add(failedValidation);
                    }
                }
            }

            BlBookingSheetOrderProductValidation newBookingSheetOrderProductValidation = null;
            await CustomTaskScheduler.Schedule(() => { newBookingSheetOrderProductValidation = _confirmedSuggestedBookingSheetOrderProduct.Validate(); });

            // This step must come before SetValidationStatus, because GetNewValidationStatus reads
            // the fields it assigns.
            SetFailedValidationCollection(newFailedValidations, newBookingSheetOrderProductValidation);

            SetValidationStatus(groupHasRebate);
        }

        /// <summary>
        /// Copying the handler to a local prevents an unsubscribe between the null check and the
        /// post from leaving a null delegate.
        /// </summary>
        protected virtual void OnValidationStatusChanged()
        {
            var handler = ValidationStatusChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        protected virtual void OnFailedValidationCollectionChanged()
        {
            var handler = FailedValidationCollectionChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Invoked directly here. HandleConfirmedRebateChanged is what moves it onto the UI
        /// context.
        /// </summary>
        protected virtual void OnConfirmedRebateChanged()
        {
            ConfirmedRebateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnUnitChanged()
        {
            UnitChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnConfirmedQtyChanged()
        {
            ConfirmedQtyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The first computation only stores the status. Later computations raise
        /// ValidationStatusChanged only when the value differs.
        /// </summary>
        private void SetValidationStatus(bool groupHasRebate)
        {
            var newValidationStatus = GetNewValidationStatus(groupHasRebate);
            if (_validationStatus != null)
            {
                if (newValidationStatus != _validationStatus)
                {
                    _validationStatus = newValidationStatus;
                    OnValidationStatusChanged();
                }
            }
            else
            {
                _validationStatus = newValidationStatus;
            }
        }

        /// <summary>
        /// With a group rebate and a nonzero ConfirmedQty, both budget and product failures count.
        /// Otherwise only product failures count. For example, one warning budget failure and no
        /// product failures gives FailedOnlyWarningValidations, and any Error gives
        /// OneOrMoreErrorValidationsFailed.
        /// </summary>
        private ValidationStatus GetNewValidationStatus(bool groupHasRebate)
        {
            ValidationStatus newValidationStatus;
            if (groupHasRebate && ConfirmedQty != decimal.Zero)
            {
                if (!_failedValidations.Any() && !_bookingSheetOrderProductValidation.FailedValidations.Any())
                {
                    newValidationStatus = ValidationStatus.IsValid;
                }
                else if (_failedValidations
                             .All(x => x.Type != ValidationResultType.Error)
                         && _bookingSheetOrderProductValidation.FailedValidations.All(x => x.Type != BlValidationResultType.Error))
                {
                    newValidationStatus = ValidationStatus.FailedOnlyWarningValidations;
                }
                else
                {
                    newValidationStatus = ValidationStatus.OneOrMoreErrorValidationsFailed;
                }
            }
            else if (!_bookingSheetOrderProductValidation.FailedValidations.Any())
            {
                newValidationStatus = ValidationStatus.IsValid;
            }
            else if (_bookingSheetOrderProductValidation.FailedValidations.All(x => x.Type != BlValidationResultType.Error))
            {
                newValidationStatus = ValidationStatus.FailedOnlyWarningValidations;
            }
            else
            {
                newValidationStatus = ValidationStatus.OneOrMoreErrorValidationsFailed;
            }

            return newValidationStatus;
        }

        /// <summary>
        /// Both branches assign the same new state. The only difference is whether
        /// FailedValidationCollectionChanged is raised.
        /// </summary>
        private void SetFailedValidationCollection(List<BookingSheetOrderValidationBudgetResult> newFailedValidations,
            BlBookingSheetOrderProductValidation newBookingSheetOrderProductValidation)
        {
            if (IsValidationsCollectionChanged(_failedValidations, newFailedValidations, _bookingSheetOrderProductValidation, newBookingSheetOrderProductValidation))
            {
                _failedValidations = new CollectionPresenter<BookingSheetOrderValidationResult>(
                    newFailedValidations.Select(x => (BookingSheetOrderValidationResult)x).ToList());
                _bookingSheetOrderProductValidation = newBookingSheetOrderProductValidation;
                OnFailedValidationCollectionChanged();
            }
            else
            {
                _failedValidations = new CollectionPresenter<BookingSheetOrderValidationResult>(
                    newFailedValidations.Select(x => (BookingSheetOrderValidationResult)x).ToList());
                _bookingSheetOrderProductValidation = newBookingSheetOrderProductValidation;
            }
        }

        /// <summary>
        /// Returns false when there is no previous collection, so the first fill raises no event.
        /// Changes are detected only through totals: failure counts, warning counts and the
        /// overspent sum. For example, an overspend moving from 100 to 150 counts as a change, but
        /// swapping one failure for another with equal counts and sums does not.
        /// </summary>
        private bool IsValidationsCollectionChanged(CollectionPresenter<BookingSheetOrderValidationResult> oldCollection, 
            List<BookingSheetOrderValidationBudgetResult> newFailedValidations, BlBookingSheetOrderProductValidation oldBookingSheetOrderProductValidation,
            BlBookingSheetOrderProductValidation newBookingSheetOrderProductValidation)
        {
            var result = false;
            if (oldCollection != null)
            {
                // When oldCollection exists, the old business validation was assigned alongside
                // it, so dereferencing it here relies on that pairing.
                var newFailedValidationsCountIsDifferent = newFailedValidations.Count != oldCollection.Count
                                                           || newBookingSheetOrderProductValidation.FailedValidations.Count() 
                                                           != oldBookingSheetOrderProductValidation.FailedValidations.Count();
                var failedValidationWarningCountIsDifferent = newFailedValidations.Count(x => x.Type == ValidationResultType.Warning) !=
                                                              oldCollection.Count(x => x.Type == ValidationResultType.Warning)
                                                              || newBookingSheetOrderProductValidation.FailedValidations.Count(fv => fv.Type == BlValidationResultType.Warning) !=
                                                              oldBookingSheetOrderProductValidation.FailedValidations.Count(fv => fv.Type == BlValidationResultType.Warning);
                var overspentAmountIsDifferent =
                    newFailedValidations.Sum(x => x.OverspentAmount) != oldCollection.Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget).Sum(x => ((BookingSheetOrderValidationBudgetResult)x).OverspentAmount);

                result = newFailedValidationsCountIsDifferent || failedValidationWarningCountIsDifferent || overspentAmountIsDifferent;
            }

            return result;
        }

        /// <summary>
        /// Runs the refresh only while either cached validation field is still unset. Afterwards
        /// both getters read the cached state.
        /// </summary>
        private async Task InitValidationsIfNeededAsync()
        {
            if (_failedValidations == null || _validationStatus == null)
            {
                await RefreshValidationResultTask();
            }
        }

        #endregion
        #region Infrastructure

        /// <summary>
        /// Reads and writes the business object directly, so it needs the scheduler context named
        /// by the attribute. The base properties are initialized before the codelist wrappers and
        /// the unit are filled.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static ConfirmedSuggestedBookingSheetOrderProduct Create(BlConfirmedSuggestedBookingSheetOrderProduct suggestedBookingSheetOrderProduct, 
            ConfirmedSuggestedBookingSheetOrderProductGroup productGroup, BookingSheetDefinition bookingSheetDefinition, Func<bool> canAddToBasket)
        {
            var result = new ConfirmedSuggestedBookingSheetOrderProduct(suggestedBookingSheetOrderProduct, productGroup, bookingSheetDefinition, canAddToBasket);
            result.InitBaseProperties();
            result._bookingSheetCodelist1Value = suggestedBookingSheetOrderProduct.Codelist1Value != null ? new CodelistItem(suggestedBookingSheetOrderProduct.Codelist1Value) : null;
            result._bookingSheetCodelist2Value = suggestedBookingSheetOrderProduct.Codelist2Value != null ? new CodelistItem(suggestedBookingSheetOrderProduct.Codelist2Value) : null;
            result._bookingSheetCodelist3Value = suggestedBookingSheetOrderProduct.Codelist3Value != null ? new CodelistItem(suggestedBookingSheetOrderProduct.Codelist3Value) : null;
            result._bookingSheetCodelist4Value = suggestedBookingSheetOrderProduct.Codelist4Value != null ? new CodelistItem(suggestedBookingSheetOrderProduct.Codelist4Value) : null;
            result._bookingSheetCodelist5Value = suggestedBookingSheetOrderProduct.Codelist5Value != null ? new CodelistItem(suggestedBookingSheetOrderProduct.Codelist5Value) : null;
            result._bookingSheetCodelist6Value = suggestedBookingSheetOrderProduct.Codelist6Value != null ? new CodelistItem(suggestedBookingSheetOrderProduct.Codelist6Value) : null;
            // This must run before _unit is read, so that a missing business unit is first
            // replaced by the default or the first package.
            InitProductUnitIfNeeded(suggestedBookingSheetOrderProduct, result);
            result._unit = suggestedBookingSheetOrderProduct.Unit != null ?  new ProductPackage(suggestedBookingSheetOrderProduct.Unit) : null;
                        
            return result;
        }

        /// <summary>
        /// Converts only when both units exist and differ by internal id. Example: ConfirmedQty 3,
        /// unit Qty 10 and group package Qty 5 give 3 * 10 / 5 = 6.
        /// </summary>
        internal decimal GetConfirmedQuantyToGroupUnit()
        {
            var result = ConfirmedQty;
            if (_unit != null && GroupPackage != null && _unit.BlProductPackage.ProductPackageInternalId != GroupPackage.BlProductPackage.ProductPackageInternalId)
            {
                result = ConfirmedQty * _unit.Qty / GroupPackage.Qty;
            }

            return result;
        }

        /// <summary>
        /// Uses the same conversion rule as GetConfirmedQuantyToGroupUnit, applied to SuggestedQty.
        /// </summary>
        internal decimal GetSuggestedQuantyToGroupUnit()
        {
            var result = SuggestedQty;
            if (_unit != null && GroupPackage != null && _unit.BlProductPackage.ProductPackageInternalId != GroupPackage.BlProductPackage.ProductPackageInternalId)
            {
                result = SuggestedQty * _unit.Qty / GroupPackage.Qty;
            }

            return result;
        }

        /// <summary>
        /// Fills only a missing business unit, preferring DefaultUnit and then the first unit from
        /// all product packages.
        /// </summary>
        private static void InitProductUnitIfNeeded(BlConfirmedSuggestedBookingSheetOrderProduct suggestedBookingSheetOrderProduct, ConfirmedSuggestedBookingSheetOrderProduct result)
        {
            if (suggestedBookingSheetOrderProduct.Unit == null)
            {
                suggestedBookingSheetOrderProduct.Unit = suggestedBookingSheetOrderProduct.DefaultUnit ?? result.GetFirstUnitFromAllProductPackages();
            }
        }

        /// <summary>
        /// The business event may be raised off the UI thread, so the re-raise is posted to the UI
        /// context.
        /// </summary>
        private void HandleConfirmedRebateChanged(object sender, EventArgs e)
        {
            ApplicationSessionContext.Instance.PostInUiContext(OnConfirmedRebateChanged);
        }

        /// <summary>
        /// The owner calls this to detach from the business object. Otherwise the rebate
        /// subscription from the constructor keeps this instance referenced.
        /// </summary>
        internal void UnhookEvents()
        {
            _confirmedSuggestedBookingSheetOrderProduct.ConfirmedRebateChanged -= HandleConfirmedRebateChanged;
        }
        #endregion
    }
}
