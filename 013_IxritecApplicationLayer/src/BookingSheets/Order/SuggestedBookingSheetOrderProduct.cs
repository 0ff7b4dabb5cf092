/*
 * Wraps a business-layer suggested booking sheet order product for the application layer, exposing
 * its quantities, rebates, unit, codelist and free input fields, and its validation results.
 * Instances come only from the static Create method, which builds the codelist wrappers and picks
 * a unit before the object is handed out. After that, the quantity and unit setters write to the
 * business object through CustomTaskScheduler.Schedule and raise change events once the write is
 * done, while validation and rebate events are posted to the UI context. Validation state is
 * filled lazily: the first status or failure query awaits the owner-supplied
 * RefreshValidationResultTask, and RefreshValidationResultAsync rebuilds the budget failures and
 * the product's own failures before deriving the status from them. Rebate events from the business
 * object are forwarded until UnHookEvents is called.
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
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.ProductBasket;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Products;
using BlSuggestedBookingSheetOrderProduct = Ixritec.BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrderProduct;
using BlBookingSheetOrderProduct = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct;
using BlBookingSheetOrderProductValidation = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProductValidation;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    /// <summary>
    /// Represents suggested order product in booking sheet.
    /// </summary>
    public class SuggestedBookingSheetOrderProduct : EditableBookingSheetOrderProduct, IProductBasketItem
    {
        #region Private And Internal Fields, Constructors

        /// <summary>
        /// Business object behind every quantity, rebate, free input field and unit property; the
        /// codelist and unit wrapper fields below mirror parts of it.
        /// </summary>
        private readonly BlSuggestedBookingSheetOrderProduct _suggestedBookingSheetOrderProduct;

        /// <summary>
        /// This field and the five below hold application-layer wrappers of the business
        /// Codelist1Value to Codelist6Value. Create fills them from the business object, and each
        /// setter updates the field and the business value together, so the two stay in step only
        /// while changes go through these properties.
        /// </summary>
        private CodelistItem _bookingSheetCodelist1Value;

        private CodelistItem _bookingSheetCodelist2Value;

        private CodelistItem _bookingSheetCodelist3Value;

        private CodelistItem _bookingSheetCodelist4Value;

        private CodelistItem _bookingSheetCodelist5Value;

        private CodelistItem _bookingSheetCodelist6Value;

        /// <summary>
        /// Wrapper of the business Unit. Create sets it after a unit has been chosen and
        /// SetUnitAsync replaces it; the basket properties and the quantity conversions read it.
        /// </summary>
        private ProductPackage _unit;

        /// <summary>
        /// Budget failures from the last refresh. It stays null until RefreshValidationResultAsync
        /// first runs, and InitValidationsIfNeededAsync treats null as the signal to refresh.
        /// </summary>
        private CollectionPresenter<BookingSheetOrderValidationResult> _failedValidations;

        /// <summary>
        /// Status derived from the last refresh; null means not yet computed, and
        /// SetValidationStatus raises no event when the first value is set.
        /// </summary>
        private ValidationStatus? _validationStatus;

        /// <summary>
        /// Cached budget wrapper, created by GetBudgetAsync the first time the business object has
        /// a budget.
        /// </summary>
        private Budget _budget;

        /// <summary>
        /// Product's own validation from the last refresh. It is always replaced together with
        /// _failedValidations, so IsValidationsCollectionChanged can read it whenever the old
        /// collection is non-null.
        /// </summary>
        private BlBookingSheetOrderProductValidation _bookingSheetOrderProductValidation;

        private SuggestedBookingSheetOrderProductGroup _productGroup;

        private readonly BookingSheetDefinition _bookingSheetDefinition;

        /// <summary>
        /// Evaluated on every read of CanAddToBasket, so the answer follows whatever state the
        /// supplied delegate reads.
        /// </summary>
        private readonly Func<bool> _canAddToBasket;

        /// <summary>
        /// Private so that instances come only from Create, which finishes the setup. The rebate
        /// subscriptions made here keep this wrapper referenced by the business object until
        /// UnHookEvents removes them.
        /// </summary>
        private SuggestedBookingSheetOrderProduct(BlSuggestedBookingSheetOrderProduct suggestedBookingSheetOrderProduct, SuggestedBookingSheetOrderProductGroup productGroup, BookingSheetDefinition bookingSheetDefinition, Func<bool> canAddToBasket)
            : base(suggestedBookingSheetOrderProduct, bookingSheetDefinition, productGroup.Unit)
        {
            _productGroup = productGroup;
            _bookingSheetDefinition = bookingSheetDefinition;
            _canAddToBasket = canAddToBasket;
            _suggestedBookingSheetOrderProduct = suggestedBookingSheetOrderProduct;
            _suggestedBookingSheetOrderProduct.ConfirmedRebateChanged += HandleOnConfirmedRebateChanged;
            _suggestedBookingSheetOrderProduct.SuggestedRebateChanged += HandeSuggestedRebateChanged;
        }

        #endregion

        #region Public Events And Event Raisers

        /// <summary>
        /// Occours when ConfirmedRebate property changed;
        /// </summary>
        public event EventHandler ConfirmedRebateChanged;

        /// <summary>
        /// Occours when SuggestedRebate property changed;
        /// </summary>
        public event EventHandler SuggestedRebateChanged;

        /// <summary>
        /// Occours when ValidationStatus property changed.
        /// </summary>
        public event EventHandler ValidationStatusChanged;

        /// <summary>
        /// Occours when FailedValidationCollection property changed.
        /// </summary>
        public event EventHandler FailedValidationCollectionChanged;

        /// <summary>
        /// Suggested quantity changed
        /// </summary>
        public event EventHandler SuggestedQtyChanged;

        /// <summary>
        /// Confirmed quantity changed
        /// </summary>
        public event EventHandler ConfirmedQtyChanged;

        /// <summary>
        /// Unit changed
        /// </summary>
        public event EventHandler UnitChanged;

        /// <summary>
        /// Suggested value changed
        /// </summary>
        public event EventHandler SuggestedValueChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Group in which this product is located.
        /// </summary>
        public SuggestedBookingSheetOrderProductGroup ProductGroup => _productGroup;

        /// <summary>
        /// Gets suggested quantity of a product in a booking sheet.
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9999999.999)]
        public decimal SuggestedQty => _suggestedBookingSheetOrderProduct.SuggestedQty ?? default(decimal);

        /// <summary>
        /// Sets suggested quantity of a product in a booking sheet.
        /// </summary>
        /// <param name="quantity">New quantity value.</param>
        /// <returns>void</returns>
        public async Task SetSuggestedQtyAsync(decimal quantity)
        {
            // Zero is stored as null, so setting 0 and clearing the quantity are the same thing.
            // For example, passing 0 while the business value is already null makes the next line
            // return without raising any event.
            var newValue = quantity != default(decimal) ? quantity : (decimal?)null;
            if (_suggestedBookingSheetOrderProduct.SuggestedQty == newValue) return;
            // The limit is read by reflection from the MaxAllowedPropertyValue attribute on
            // SuggestedQty, currently 9999999.999, so changing the attribute changes this check.
            // Null always passes, and negative values are not rejected here.
            if (newValue == null || newValue <= ((MaxAllowedPropertyValueAttribute)typeof(SuggestedBookingSheetOrderProduct).GetRuntimeProperty("SuggestedQty").GetCustomAttribute(typeof(MaxAllowedPropertyValueAttribute), false)).MaxAllowedValue)
            {
                // The business write goes through the scheduler and is awaited before any event
                // fires, so handlers that read SuggestedQty or SuggestedValue see the stored
                // value.
                await CustomTaskScheduler.Schedule(() => { _suggestedBookingSheetOrderProduct.SuggestedQty = newValue; });
                // Raised directly on the thread that resumes after the await, not posted to the UI
                // context.
                OnSuggestedQtyChanged();
                OnSuggestedValueChanged();
            }
            else
            {
                // For example, 10000000 exceeds 9999999.999 and throws; the business value is left
                // unchanged.
                throw new ArgumentOutOfRangeException(nameof(SuggestedQty));
            }
        }

        /// <summary>
        /// Gets confirmed quantity of a product in a booking sheet.
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9999999.999)]
        public decimal ConfirmedQty => _suggestedBookingSheetOrderProduct.ConfirmedQty ?? default(decimal);

        /// <summary>
        /// Sets confirmed quantity of a product in a booking sheet.
        /// </summary>
        /// <param name="quantity">New quantity value.</param>
        /// <returns>void</returns>
        public async Task SetConfirmedQtyAsync(decimal quantity)
        {
            // Same rules as SetSuggestedQtyAsync: zero is stored as null, and an unchanged value
            // returns without events.
            var newValue = quantity != default(decimal) ? quantity : (decimal?)null;
            if (_suggestedBookingSheetOrderProduct.ConfirmedQty == newValue) return;
            // The limit comes from the attribute on ConfirmedQty, checked the same way as the
            // suggested quantity.
            if (newValue == null || newValue <= ((MaxAllowedPropertyValueAttribute)typeof(SuggestedBookingSheetOrderProduct).GetRuntimeProperty("ConfirmedQty").GetCustomAttribute(typeof(MaxAllowedPropertyValueAttribute), false)).MaxAllowedValue)
            {
                // Awaited before OnConfirmedQtyChanged and OnConfirmedValueChanged run, so
                // handlers see the stored value.
                await CustomTaskScheduler.Schedule(() => { _suggestedBookingSheetOrderProduct.ConfirmedQty = newValue; });
                OnConfirmedQtyChanged();
                OnConfirmedValueChanged();
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(ConfirmedQty));
            }
        }

        /// <summary>
        /// Confirmed rebate in percents.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? ConfirmedRebate => _suggestedBookingSheetOrderProduct.ConfirmedRebate ?? default(decimal);

        /// <summary>
        /// Suggested rebate in percents.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? SuggestedRebate => _suggestedBookingSheetOrderProduct.SuggestedRebate ?? default(decimal);

        /// <summary>
        /// Suggested order value in local prices.
        /// </summary>
        public decimal? SuggestedValue => _suggestedBookingSheetOrderProduct.SuggestedValue;

        /// <summary>
        /// Booking sheet type.
        /// </summary>
        public override BookingSheetType BookingSheetType => BookingSheetType.Suggested;

        /// <summary>
        /// Additional codelist field value.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get => _bookingSheetCodelist1Value;
            set
            {
                // The wrapper is stored first and then the business value is written directly on
                // the caller's thread, without the scheduler used by the quantity setters; null
                // clears both.
                _bookingSheetCodelist1Value = value;
                _suggestedBookingSheetOrderProduct.Codelist1Value = value?.BlCodelistItem;
            }
        }

        /// <summary>
        /// Additional codelist field value.
        /// </summary>
        public CodelistItem Codelist2Value
        {
            get => _bookingSheetCodelist2Value;
            set
            {
                _bookingSheetCodelist2Value = value;
                _suggestedBookingSheetOrderProduct.Codelist2Value = value?.BlCodelistItem;
            }
        }

        /// <summary>
        /// Additional codelist field value.
        /// </summary>
        public CodelistItem Codelist3Value
        {
            get => _bookingSheetCodelist3Value;
            set
            {
                _bookingSheetCodelist3Value = value;
                _suggestedBookingSheetOrderProduct.Codelist3Value = value?.BlCodelistItem;
            }
        }

        /// <summary>
        /// Additional codelist field value.
        /// </summary>
        public CodelistItem Codelist4Value
        {
            get => _bookingSheetCodelist4Value;
            set
            {
                _bookingSheetCodelist4Value = value;
                _suggestedBookingSheetOrderProduct.Codelist4Value = value?.BlCodelistItem;
            }
        }

        /// <summary>
        /// Additional codelist field value.
        /// </summary>
        public CodelistItem Codelist5Value
        {
            get => _bookingSheetCodelist5Value;
            set
            {
                _bookingSheetCodelist5Value = value;
                _suggestedBookingSheetOrderProduct.Codelist5Value = value?.BlCodelistItem;
            }
        }

        /// <summary>
        /// Additional codelist field value.
        /// </summary>
        public CodelistItem Codelist6Value
        {
            get => _bookingSheetCodelist6Value;
            set
            {
                _bookingSheetCodelist6Value = value;
                _suggestedBookingSheetOrderProduct.Codelist6Value = value?.BlCodelistItem;
            }
        }

        /// <summary>
        /// Additional Input field.
        /// </summary>
        [StringLength(128)]
        public string TextField
        {
            // Reads and writes pass straight to the business object without scheduling. The
            // 128-character limit is stated only by the attribute on this property.
            get => _suggestedBookingSheetOrderProduct.TextField;
            set => _suggestedBookingSheetOrderProduct.TextField = value;
        }

        /// <summary>
        /// Additional Input field.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField
        {
            get => _suggestedBookingSheetOrderProduct.DecimalField;
            set => _suggestedBookingSheetOrderProduct.DecimalField = value;
        }

        /// <summary>
        /// Additional Input field.
        /// </summary>
        [StringLength(128)]
        public string TextField2
        {
            get => _suggestedBookingSheetOrderProduct.TextField2;
            set => _suggestedBookingSheetOrderProduct.TextField2 = value;
        }

        /// <summary>
        /// Additional Input field.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField2
        {
            get => _suggestedBookingSheetOrderProduct.DecimalField2;
            set => _suggestedBookingSheetOrderProduct.DecimalField2 = value;
        }

        /// <summary>
        /// Unit of product.
        /// </summary>
        public ProductPackage Unit => _unit;

        /// <summary>
        /// Additional Input field.
        /// </summary>
        public int? IntegerField
        {
            get => _suggestedBookingSheetOrderProduct.IntegerField;
            set => _suggestedBookingSheetOrderProduct.IntegerField = value;
        }

        /// <summary>
        /// Additional Input field.
        /// </summary>
        public int? IntegerField2
        {
            get => _suggestedBookingSheetOrderProduct.IntegerField2;
            set => _suggestedBookingSheetOrderProduct.IntegerField2 = value;
        }

        /// <summary>
        /// Lets base-class code reach the same business object this class holds.
        /// </summary>
        internal override BlBookingSheetOrderProduct BlBookingSheetOrderProduct => _suggestedBookingSheetOrderProduct;

        /// <summary>
        /// Assigned by the owner. InitValidationsIfNeededAsync awaits it when no results exist yet,
        /// and it has to leave _failedValidations and _validationStatus filled, or
        /// GetValidationStatusAsync throws when it reads Value.
        /// </summary>
        internal Func<Task> RefreshValidationResultTask { get; set; }

        #endregion

        #region Public And Internal Methods

        /// <summary>
        /// Gets validation status of this product. 
        /// If true, there are no failed validations. If false, there is failed at least one error validation (validation of type Warning does not affect validation status!).
        /// </summary>
        /// <returns>Task to wait for method to complete.</returns>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            // After this call _validationStatus is expected to have a value; reading Value on an
            // empty nullable throws InvalidOperationException.
            await InitValidationsIfNeededAsync();
            return _validationStatus.Value;
        }

        /// <summary>
        /// Gets all order product's failed validations.
        /// </summary>
        /// <returns>Task to wait for method to complete.</returns>
        public async Task<CollectionPresenter<BookingSheetOrderProductValidationResult>> GetOrderProductFailedValidationsAsync()
        {
            // The result lists the budget failure first and then the product's own failures.
            var failedValidations = new List<BookingSheetOrderProductValidationResult>();
            await InitValidationsIfNeededAsync();
            // Only the first overspent-budget entry is taken, and it is cast to the budget result
            // type, which holds because SetFailedValidationCollection stores only budget results
            // in that collection.
            var budgetFailedValidation = (BookingSheetOrderValidationBudgetResult)_failedValidations.FirstOrDefault(x => x.Identification.Equals(BookingSheetOrderValidationFailure.OverspentBudget));
            if (budgetFailedValidation != null)
            {
                // The budget result is converted asynchronously, unlike the product failures
                // below, which are wrapped directly.
                failedValidations.Add(await BookingSheetOrderProductValidationResult.CreateAsync(budgetFailedValidation));
            }
            // Reads the product validation stored by the same refresh as _failedValidations, so
            // both parts come from one consistent pass.
            failedValidations.AddRange(_bookingSheetOrderProductValidation.FailedValidations.Select(x => new BookingSheetOrderProductValidationResult(x)));
            // A new presenter is built on each call, so every caller gets its own snapshot.
            return new CollectionPresenter<BookingSheetOrderProductValidationResult>(failedValidations);
        }

        /// <summary>
        /// Gets all order product's failed validations.
        /// </summary>
        /// <returns>Task to wait for method to complete.</returns>
        public async Task<CollectionPresenter<BookingSheetOrderValidationResult>> GetFailedValidationsAsync()
        {
            await InitValidationsIfNeededAsync();
            // Returns the stored presenter itself. A later refresh replaces the field rather than
            // changing this instance, so a returned collection does not change afterwards.
            return _failedValidations;
        }

        /// <summary>
        /// Checks if can change product unit. Product can't change unit if order product has confirmed quantity from template.
        /// </summary>
        /// <returns>Can product's unit be changed?</returns>
        public bool CanChangeUnit()
        {
            // The unit can be changed only while the base DefaultUnit is null; SetUnitAsync
            // enforces this.
            return DefaultUnit == null;
        }

        /// <summary>
        /// Calculates product's quantity from group package number into product package.
        /// </summary>
        /// <param name="package">Package to calculate into.</param>
        /// <param name="quantity">Quantity to calculate.</param>
        /// <returns>Calculated quantity.</returns>
        public decimal CalculateQuantityToProductUnit(ProductPackage package, decimal quantity)
        {
            // Without a unit the divisor is 1. For example, package.Qty 12, quantity 2 and
            // Unit.Qty 6 give 24 / 6 = 4, and with no unit the result is 24. A Unit.Qty of 0 makes
            // the division throw DivideByZeroException.
            decimal value = Unit == null ? 1 : (decimal)Unit.Qty;
            return (package.Qty * quantity) / value;
        }

        /// <summary>
        /// Gets budget. Will return null if booking sheet doesn't have budgets.
        /// </summary>
        /// <returns>Async Task Result Budget.</returns>
        public async Task<Budget> GetBudgetAsync()
        {
            // Only a null cache triggers the lookup, so when the business object has no budget the
            // lookup runs again on every call and null is returned.
            if (_budget == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    if (_suggestedBookingSheetOrderProduct.Budget != null)
                    {
                        _budget = Budget.Create(_suggestedBookingSheetOrderProduct.Budget);
                    }
                });
            }
            return _budget;
        }

        /// <summary>
        /// Quantity of product within Unit package.
        /// </summary>
        public decimal? ProductBasketItemQuantity => Unit == null || SuggestedQty <= 0 ? (decimal?)null : SuggestedQty;

        /// <summary>
        /// Product package of Quantity value - unit.
        /// </summary>
        public ProductPackage ProductBasketItemPackage => Unit == null || SuggestedQty <= 0 ? null : Unit;

        /// <summary>
        /// Indicates whether or not the product can be added to basket.
        /// </summary>
        public bool CanAddToBasket => _canAddToBasket();

        /// <summary>
        /// Sets unit of the product. If unit won't be set to quantity, setter will throw an error.
        /// </summary>
        /// <param name="unit">Unit to set.</param>
        /// <returns>Task to await the method.</returns>
        public async Task SetUnitAsync(ProductPackage unit)
        {
            // Both checks run before any state changes, so a rejected call leaves _unit and the
            // business unit as they were.
            if (unit == null)
            {
                throw new InvalidOperationException("Can not set empty unit!");
            }
            if (!CanChangeUnit())
            {
                throw new InvalidOperationException("Can not set unit!");
            }
            // The wrapper field is updated before the scheduled business write, so Unit already
            // returns the new package while the write is pending.
            _unit = unit;
            await CustomTaskScheduler.Schedule(() =>
            {
                _suggestedBookingSheetOrderProduct.Unit = unit.BlProductPackage;
            });
            // Raised after the awaited write, directly on the resuming thread, followed by both
            // value events.
            OnUnitChanged();
            OnSuggestedValueChanged();
            OnConfirmedValueChanged();
        }

        /// <summary>
        /// Create reads and writes the business object directly, without
        /// CustomTaskScheduler.Schedule, unlike the instance methods. The steps run in a fixed
        /// order: construct, InitBaseProperties, codelist wrappers, unit selection, then the unit
        /// wrapper.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static SuggestedBookingSheetOrderProduct Create(BlSuggestedBookingSheetOrderProduct suggestedBookingSheetOrderDraftProduct, SuggestedBookingSheetOrderProductGroup productGroup, BookingSheetDefinition bookingSheetDefinition, Func<bool> canAddToBasket)
        {
            var product = new SuggestedBookingSheetOrderProduct(suggestedBookingSheetOrderDraftProduct, productGroup, bookingSheetDefinition, canAddToBasket);
            product.InitBaseProperties();
            product._bookingSheetCodelist1Value = suggestedBookingSheetOrderDraftProduct.Codelist1Value != null ? new CodelistItem(suggestedBookingSheetOrderDraftProduct.Codelist1Value) : null;
            product._bookingSheetCodelist2Value = suggestedBookingSheetOrderDraftProduct.Codelist2Value != null ? new CodelistItem(suggestedBookingSheetOrderDraftProduct.Codelist2Value) : null;
            product._bookingSheetCodelist3Value = suggestedBookingSheetOrderDraftProduct.Codelist3Value != null ? new CodelistItem(suggestedBookingSheetOrderDraftProduct.Codelist3Value) : null;
            product._bookingSheetCodelist4Value = suggestedBookingSheetOrderDraftProduct.Codelist4Value != null ? new CodelistItem(suggestedBookingSheetOrderDraftProduct.Codelist4Value) : null;
            product._bookingSheetCodelist5Value = suggestedBookingSheetOrderDraftProduct.Codelist5Value != null ? new CodelistItem(suggestedBookingSheetOrderDraftProduct.Codelist5Value) : null;
            product._bookingSheetCodelist6Value = suggestedBookingSheetOrderDraftProduct.Codelist6Value != null ? new CodelistItem(suggestedBookingSheetOrderDraftProduct.Codelist6Value) : null;
            // This step has to come before the next line. A null business unit is replaced by
            // DefaultUnit or, failing that, by the result of GetFirstUnitFromAllProductPackages,
            // so _unit wraps that choice. It writes to the business object while the product is
            // being created.
            InitProductUnitIfNeeded(suggestedBookingSheetOrderDraftProduct, product);
            // Null only if no unit could be chosen in the step above.
            product._unit = suggestedBookingSheetOrderDraftProduct.Unit != null ? new ProductPackage(suggestedBookingSheetOrderDraftProduct.Unit) : null;
            return product;
        }

        internal decimal GetConfirmedQuantyToGroupUnit()
        {
            var confirmedQty = ConfirmedQty;
            // Converts only when both packages exist and differ by ProductPackageInternalId;
            // otherwise the quantity is returned unchanged.
            if (_unit != null && GroupPackage != null && !_unit.BlProductPackage.ProductPackageInternalId.Equals(GroupPackage.BlProductPackage.ProductPackageInternalId))
            {
                // For example, ConfirmedQty 3 with a unit of 6 and a group package of 12 gives 3 *
                // 6 / 12 = 1.5.
                confirmedQty = ConfirmedQty * _unit.Qty / GroupPackage.Qty;
            }
            return confirmedQty;
        }

        internal decimal GetSuggestedQuantyToGroupUnit()
        {
            var suggestedQty = SuggestedQty;
            // Same conversion as GetConfirmedQuantyToGroupUnit, applied to SuggestedQty. For
            // example, 4 with a unit of 3 and a group package of 6 gives 2.
            if (_unit != null && GroupPackage != null && !_unit.BlProductPackage.ProductPackageInternalId.Equals(GroupPackage.BlProductPackage.ProductPackageInternalId))
            {
                suggestedQty = SuggestedQty * _unit.Qty / GroupPackage.Qty;
            }
            return suggestedQty;
        }

        #endregion

        #region Event Unhooking

        /// <summary>
        /// Removes the two handlers the constructor added. Call it when the wrapper is discarded,
        /// or the business object keeps invoking this wrapper and holding a reference to it.
        /// </summary>
        internal void UnHookEvents()
        {
            _suggestedBookingSheetOrderProduct.ConfirmedRebateChanged -= HandleOnConfirmedRebateChanged;
            _suggestedBookingSheetOrderProduct.SuggestedRebateChanged -= HandeSuggestedRebateChanged;
        }

        #endregion
        #region Public And internal methods

        /// <summary>
        /// Budget failures are kept only when the product has a budget, the group has a rebate and
        /// ConfirmedQty is non-zero, and then only those whose budget equals this product's. In
        /// every other case the list stays empty.
        /// </summary>
        internal async Task RefreshValidationResultAsync(bool groupHasRebate, IEnumerable<BookingSheetOrderValidationBudgetResult> failedValidations)
        {
            // Uses the cached budget; null means no budget, and the loop below is skipped.
            var defaultBudget = await GetBudgetAsync();
            var newFailedValidations = new List<BookingSheetOrderValidationBudgetResult>();
            if (defaultBudget != null && groupHasRebate && ConfirmedQty != default)
            {
                foreach (var failedValidation in failedValidations)
                {
                    // Each failure's budget is awaited in turn, so the comparisons run one after
                    // another.
                    var budget = await failedValidation.GetBudgetAsync();
                    if (defaultBudget.Equals(budget))
                    {
                        newFailedValidations.Add(failedValidation);
                    }
                }
            }
            BlBookingSheetOrderProductValidation newBookingSheetOrderProductValidation = null;
            // The business validation runs on the scheduler, and its result is captured in a local
            // for the next two steps.
            await CustomTaskScheduler.Schedule(() => { newBookingSheetOrderProductValidation = _suggestedBookingSheetOrderProduct.Validate(); });
            // The collection has to be set before the status, because GetNewValidationStatus reads
            // the fields this call writes.
            SetFailedValidationCollection(newFailedValidations, newBookingSheetOrderProductValidation);
            SetValidationStatus(groupHasRebate);
        }

        #endregion

        #region Protected Event Raisers

        /// <summary>
        /// Raises ValidationStatusChanged event.
        /// </summary>
        protected virtual void OnValidationStatusChanged()
        {
            // The handler is copied to a local before posting, so the posted action uses the
            // subscribers present at this moment.
            var handler = ValidationStatusChanged;
            if (handler != null)
            {
                // Validation events are posted to the UI context, so they run later on that
                // context and not on the calling thread.
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, EventArgs.Empty);
                });
            }
        }

        /// <summary>
        /// Raises FailedValidationCollectionChanged event.
        /// </summary>
        protected virtual void OnFailedValidationCollectionChanged()
        {
            var handler = FailedValidationCollectionChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, EventArgs.Empty);
                });
            }
        }

        /// <summary>
        /// Called through HandleOnConfirmedRebateChanged, which already posts to the UI context, so
        /// the event is invoked directly.
        /// </summary>
        protected virtual void OnConfirmedRebateChanged()
        {
            var handler = ConfirmedRebateChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected virtual void OnSuggestedRebateChanged()
        {
            var handler = SuggestedRebateChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        /// <summary>
        /// Raised directly on the caller's thread by the quantity and unit setters.
        /// </summary>
        protected virtual void OnSuggestedValueChanged()
        {
            var handler = SuggestedValueChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        protected virtual void OnUnitChanged()
        {
            var handler = UnitChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        protected virtual void OnConfirmedQtyChanged()
        {
            var handler = ConfirmedQtyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        protected virtual void OnSuggestedQtyChanged()
        {
            var handler = SuggestedQtyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region Private Methods

        private void SetValidationStatus(bool groupHasRebate)
        {
            // The new status is computed first. The event fires only when an earlier status
            // existed and differs from the new one, so the first computation is silent.
            var newValidationStatus = GetNewValidationStatus(groupHasRebate);
            if (_validationStatus != null && newValidationStatus != _validationStatus)
            {
                _validationStatus = newValidationStatus;
                OnValidationStatusChanged();
            }
            else
            {
                _validationStatus = newValidationStatus;
            }
        }

        private ValidationStatus GetNewValidationStatus(bool groupHasRebate)
        {
            ValidationStatus result;
            // Same condition RefreshValidationResultAsync uses to collect budget failures. When it
            // is false, _failedValidations is empty and only the product's own validation counts.
            if (groupHasRebate && ConfirmedQty != default)
            {
                //budget validation is valid
                if (!_failedValidations.Any() &&
                    !_bookingSheetOrderProductValidation.FailedValidations.Any())
                {
                    result = ValidationStatus.IsValid;
                }
                else
                {
                    // Any failure whose type is not Error, in either list, counts as a warning
                    // here, while a single Error in either list gives
                    // OneOrMoreErrorValidationsFailed.
                    if (_failedValidations.All(x => x.Type != ValidationResultType.Error) &&
                        _bookingSheetOrderProductValidation.FailedValidations.All(x => x.Type != Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Error))
                    {
                        result = ValidationStatus.FailedOnlyWarningValidations;
                    }
                    else
                    {
                        result = ValidationStatus.OneOrMoreErrorValidationsFailed;
                    }
                }
            }
            else
            {
                // For example, two Warning failures and no Error give
                // FailedOnlyWarningValidations, and no failures give IsValid.
                if (!_bookingSheetOrderProductValidation.FailedValidations.Any())
                {
                    result = ValidationStatus.IsValid;
                }
                else if (_bookingSheetOrderProductValidation.FailedValidations.All(x => x.Type != Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Error))
                {
                    result = ValidationStatus.FailedOnlyWarningValidations;
                }
                else
                {
                    result = ValidationStatus.OneOrMoreErrorValidationsFailed;
                }
            }
            return result;
        }

        private void SetFailedValidationCollection(List<BookingSheetOrderValidationBudgetResult> newFailedValidations, BlBookingSheetOrderProductValidation newBookingSheetOrderProductValidation)
        {
            // Both branches store the same new state; the check only decides whether
            // FailedValidationCollectionChanged is raised.
            if (IsValidationsCollectionChanged(_failedValidations, newFailedValidations, _bookingSheetOrderProductValidation, newBookingSheetOrderProductValidation))
            {
                // Budget results are upcast into a fresh presenter on each refresh, so a
                // collection handed out earlier by GetFailedValidationsAsync is not modified.
                _failedValidations = new CollectionPresenter<BookingSheetOrderValidationResult>(newFailedValidations.Select(x => (BookingSheetOrderValidationResult)x).ToList());
                _bookingSheetOrderProductValidation = newBookingSheetOrderProductValidation;
                OnFailedValidationCollectionChanged();
            }
            else
            {
                _failedValidations = new CollectionPresenter<BookingSheetOrderValidationResult>(newFailedValidations.Select(x => (BookingSheetOrderValidationResult)x).ToList());
                _bookingSheetOrderProductValidation = newBookingSheetOrderProductValidation;
            }
        }

        private bool IsValidationsCollectionChanged(CollectionPresenter<BookingSheetOrderValidationResult> oldCollection, List<BookingSheetOrderValidationBudgetResult> newFailedValidations,
            BlBookingSheetOrderProductValidation oldBookingSheetOrderProductValidation, BlBookingSheetOrderProductValidation newBookingSheetOrderProductValidation)
        {
            var collectionChanged = false;
            // A null old collection means this is the first refresh, which reports no change. A
            // non-null old collection implies a non-null old product validation, because both are
            // assigned together.
            if (oldCollection != null)
            {
                // Change is judged only by counts and overspent totals. For example, one error
                // replaced by a different single error with the same overspent sum counts as
                // unchanged.
                var countOfFailedValidationsChanged = newFailedValidations.Count != oldCollection.Count || newBookingSheetOrderProductValidation.FailedValidations.Count() != oldBookingSheetOrderProductValidation.FailedValidations.Count();
                var countOfWarningValidationsChanged = newFailedValidations.Count(x => x.Type == ValidationResultType.Warning) != oldCollection.Count(x => x.Type == ValidationResultType.Warning) ||
                                              newBookingSheetOrderProductValidation.FailedValidations.Count(x => x.Type == Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Warning) !=
                                              oldBookingSheetOrderProductValidation.FailedValidations.Count(x => x.Type == Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Warning);
                // Overspent amounts of the new budget results are compared with those of the old
                // overspent-budget entries; for example, an old total of 120 and a new total of
                // 150 marks a change.
                var budgetValueChanged = newFailedValidations.Sum(x => x.OverspentAmount) !=
                                         oldCollection.Where(x => x.Identification.Equals(BookingSheetOrderValidationFailure.OverspentBudget)).Sum(x => ((BookingSheetOrderValidationBudgetResult)x).OverspentAmount);
                collectionChanged = countOfFailedValidationsChanged || countOfWarningValidationsChanged || budgetValueChanged;
            }
            return collectionChanged;
        }

        private async Task InitValidationsIfNeededAsync()
        {
            // A missing value in either field triggers the refresh. Once both are set, later
            // queries return the stored results until the owner refreshes again.
            if (_failedValidations == null || !_validationStatus.HasValue)
            {
                await RefreshValidationResultTask();
            }
        }

        #endregion

        #region Private Methods

        private void HandeSuggestedRebateChanged(object sender, EventArgs e)
        {
            // The business rebate event is re-posted to the UI context before this wrapper raises
            // its own event.
            ApplicationSessionContext.Instance.PostInUiContext(OnSuggestedRebateChanged);
        }

        private void HandleOnConfirmedRebateChanged(object sender, EventArgs e)
        {
            ApplicationSessionContext.Instance.PostInUiContext(OnConfirmedRebateChanged);
        }

        /// <summary>
        /// Static helper that receives both objects because the fallback unit comes from the
        /// wrapper's GetFirstUnitFromAllProductPackages.
        /// </summary>
        private static void InitProductUnitIfNeeded(BlSuggestedBookingSheetOrderProduct suggestedBookingSheetOrderDraftProduct, SuggestedBookingSheetOrderProduct product)
        {
            // Only a missing unit is filled in; an existing business unit is kept as it is.
            if (suggestedBookingSheetOrderDraftProduct.Unit == null)
            {
                suggestedBookingSheetOrderDraftProduct.Unit = suggestedBookingSheetOrderDraftProduct.DefaultUnit ?? product.GetFirstUnitFromAllProductPackages();
            }
        }

        #endregion
    }
}
