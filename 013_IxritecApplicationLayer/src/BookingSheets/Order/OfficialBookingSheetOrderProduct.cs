/*
 * Wraps a business-layer official booking sheet order product for the application layer. Codelist
 * values, the unit, and the text and number fields are written through to the business object,
 * while the budget and delivery dates are loaded on the custom scheduler the first time they are
 * asked for and then cached. Validation state is built lazily: the first request for a status or
 * for failed validations awaits the externally supplied RefreshValidationResultTask, and
 * RefreshValidationResultAsync keeps only the budget failures for this product's budget and then
 * recomputes the status. Validation events and rebate changes from the business object are posted
 * to the UI context, whereas unit and quantity events are raised on the calling thread. The
 * constructor subscribes to the business object's rebate event, so UnhookEvents has to be called
 * to detach it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.BookingSheets.Order;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class OfficialBookingSheetOrderProduct : EditableBookingSheetOrderProduct
    {
        /// <summary>
        /// Business object behind every property in this class; the same instance is also passed to
        /// the base constructor.
        /// </summary>
        private readonly Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProduct _officialBookingSheetOrderProduct;

        /// <summary>
        /// Owning group; its Unit is handed to the base constructor at construction time.
        /// </summary>
        private readonly OfficialBookingSheetOrderProductGroup _productGroup;

        /// <summary>
        /// Application-layer wrappers for the six codelist slots. Create fills them from the
        /// business values, and each setter keeps them in step with the business object.
        /// </summary>
        private CodelistItem _bookingSheetCodelist1Value;
        private CodelistItem _bookingSheetCodelist2Value;
        private CodelistItem _bookingSheetCodelist3Value;
        private CodelistItem _bookingSheetCodelist4Value;
        private CodelistItem _bookingSheetCodelist5Value;
        private CodelistItem _bookingSheetCodelist6Value;

        /// <summary>
        /// Package chosen for this product. Create wraps whatever unit the business object holds
        /// once InitProductUnitIfNeeded has run, and afterwards it changes only through
        /// SetUnitAsync.
        /// </summary>
        private ProductPackage _unit;

        /// <summary>
        /// Null means the dates have not been loaded yet. GetAvailableDeliveryDatesAsync fills it
        /// once, and SetUnitAsync updates the unit of each entry already in it.
        /// </summary>
        private List<BookingSheetDeliveryDate> _bookingSheetDeliveryDates;
        /// <summary>
        /// Null until the first validation refresh; each refresh replaces it with a new presenter
        /// that holds only budget results.
        /// </summary>
        private CollectionPresenter<BookingSheetOrderValidationResult> _failedValidations;

        /// <summary>
        /// Null until the first refresh. That first assignment raises no ValidationStatusChanged
        /// event.
        /// </summary>
        private ValidationStatus? _validationStatus;

        /// <summary>
        /// Cached budget wrapper. It also stays null when the business object has no budget, so
        /// every later call tries the lookup again.
        /// </summary>
        private Budget _budget;

        #region Constructors

        /// <summary>
        /// The subscription made here keeps this wrapper referenced by the business object's event
        /// until UnhookEvents removes it.
        /// </summary>
        private OfficialBookingSheetOrderProduct(Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProduct officialBookingSheetOrderProduct, BookingSheetDefinition bookingSheetDefinition,
            OfficialBookingSheetOrderProductGroup productGroup) : base(officialBookingSheetOrderProduct, bookingSheetDefinition, productGroup.Unit)
        {
            _productGroup = productGroup;
            _officialBookingSheetOrderProduct = officialBookingSheetOrderProduct;

            _officialBookingSheetOrderProduct.ConfirmedRebateChanged += HandleConfirmedRebateChanged;
        }
 
        #endregion

        #region Properties

        public event EventHandler ConfirmedQtyChanged;
        public event EventHandler ConfirmedRebateChanged;
        public event EventHandler ValidationStatusChanged;
        public event EventHandler FailedValidationCollectionChanged;
        public event EventHandler UnitChanged;

        /// <summary>
        /// A missing business rebate reads as 0, so although the type is nullable this property
        /// never returns null.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? ConfirmedRebate => _officialBookingSheetOrderProduct.ConfirmedRebate ?? 0.0000m;

        public OfficialBookingSheetOrderProductGroup ProductGroup
        {
            get { return _productGroup; }
        }

        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9999999.999)]
        public decimal ConfirmedQty
        {
            // A null business quantity reads as 0. Validation treats a quantity of 0 as nothing
            // confirmed, and for such a product it always yields IsValid.
            get
            {
                decimal confirmedQty = 0;

                if (_officialBookingSheetOrderProduct.ConfirmedQty.HasValue)
                    confirmedQty = _officialBookingSheetOrderProduct.ConfirmedQty.Value;

                return confirmedQty;
            }
        }

        public override BookingSheetType BookingSheetType => BookingSheetType.Official;

        public CodelistItem Codelist1Value
        {
            get { return _bookingSheetCodelist1Value; }
            // Stores the wrapper and pushes its business item down; assigning null clears both.
            // The other five codelist setters follow the same pattern.
            set
            {
                _bookingSheetCodelist1Value = value;
                _officialBookingSheetOrderProduct.Codelist1Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist2Value
        {
            get { return _bookingSheetCodelist2Value; }
            set
            {
                _bookingSheetCodelist2Value = value;
                _officialBookingSheetOrderProduct.Codelist2Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist3Value
        {
            get { return _bookingSheetCodelist3Value; }
            set
            {
                _bookingSheetCodelist3Value = value;
                _officialBookingSheetOrderProduct.Codelist3Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist4Value
        {
            get { return _bookingSheetCodelist4Value; }
            set
            {
                _bookingSheetCodelist4Value = value;
                _officialBookingSheetOrderProduct.Codelist4Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist5Value
        {
            get { return _bookingSheetCodelist5Value; }
            set
            {
                _bookingSheetCodelist5Value = value;
                _officialBookingSheetOrderProduct.Codelist5Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist6Value
        {
            get { return _bookingSheetCodelist6Value; }
            set
            {
                _bookingSheetCodelist6Value = value;
                _officialBookingSheetOrderProduct.Codelist6Value = value?.BlCodelistItem;
            }
        }

        public ProductPackage Unit => _unit;

        [StringLength(128)]
        public string TextField
        {
            get { return _officialBookingSheetOrderProduct.TextField; }
            set { _officialBookingSheetOrderProduct.TextField = value; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField
        {
            get { return _officialBookingSheetOrderProduct.DecimalField; }
            set { _officialBookingSheetOrderProduct.DecimalField = value; }
        }

        [StringLength(128)]
        public string TextField2
        {
            get { return _officialBookingSheetOrderProduct.TextField2; }
            set { _officialBookingSheetOrderProduct.TextField2 = value; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField2
        {
            get { return _officialBookingSheetOrderProduct.DecimalField2; }
            set { _officialBookingSheetOrderProduct.DecimalField2 = value; }
        }

        public int? IntegerField
        {
            get { return _officialBookingSheetOrderProduct.IntegerField; }
            set { _officialBookingSheetOrderProduct.IntegerField = value; }
        }

        public int? IntegerField2
        {
            get { return _officialBookingSheetOrderProduct.IntegerField2; }
            set { _officialBookingSheetOrderProduct.IntegerField2 = value; }
        }

        /// <summary>
        /// Set from outside this class. While it is null, InitValidationsIfNeededAsync does
        /// nothing, and the validation fields stay unset.
        /// </summary>
        internal Func<Task> RefreshValidationResultTask { get; set; }

        internal override Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct BlBookingSheetOrderProduct => _officialBookingSheetOrderProduct; 

        #endregion

        #region Methods

        /// <summary>
        /// If no refresh has set a status (for example, when RefreshValidationResultTask is null),
        /// reading .Value throws InvalidOperationException.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            await InitValidationsIfNeededAsync();

            return _validationStatus.Value;
        }

        /// <summary>
        /// Returns at most one result, built from the first OverspentBudget failure. Any other kind
        /// of failure is ignored here.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetOrderProductValidationResult>> GetOrderProductFailedValidationsAsync()
        {
            var result = new List<BookingSheetOrderProductValidationResult>();

            await InitValidationsIfNeededAsync();

            // The 'as' cast yields null for an item that is not a budget result, and in that case
            // the returned collection is empty.
            var budgetValidation = _failedValidations.FirstOrDefault(x => x.Identification.Equals(BookingSheetOrderValidationFailure.OverspentBudget)) as BookingSheetOrderValidationBudgetResult;
            if (budgetValidation != null)
            {
                result.Add(await BookingSheetOrderProductValidationResult.CreateAsync(budgetValidation));
            }

            return new CollectionPresenter<BookingSheetOrderProductValidationResult>(result);
        }

        /// <summary>
        /// Returns the cached presenter itself. A later refresh replaces it with a new instance, so
        /// a caller holding the old one does not see the new results.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetOrderValidationResult>> GetFailedValidationsAsync()
        {
            await InitValidationsIfNeededAsync();

            return _failedValidations;
        }

        /// <summary>
        /// The unit can be changed only when the base class reports no default unit; SetUnitAsync
        /// enforces this rule.
        /// </summary>
        public bool CanChangeUnit()
        {
            return DefaultUnit == null;
        }

        /// <summary>
        /// The business lookup runs on the custom scheduler. Only a non-null result is cached.
        /// </summary>
        public async Task<Budget> GetBudgetAsync()
        {
            if (_budget == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    if (_officialBookingSheetOrderProduct.Budget != null)
                    {
                        _budget = Budget.Create(_officialBookingSheetOrderProduct.Budget);
                    }
                });
            }
            return _budget;
        }

        /// <summary>
        /// Each business date is wrapped with the current Unit and with OnConfirmedQtyChanged as a
        /// callback, so a change on a date raises this product's quantity events. Every call
        /// returns a new presenter over the same cached list.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetDeliveryDate>> GetAvailableDeliveryDatesAsync()
        {
            if (_bookingSheetDeliveryDates == null)
            {
                _bookingSheetDeliveryDates = new List<BookingSheetDeliveryDate>();

                await CustomTaskScheduler.Schedule(() =>
                {
                    var blBookingSheetDeliveryCollection = _officialBookingSheetOrderProduct.DeliveryDates;
                    // Items are loaded before they are enumerated so that the loop sees the whole
                    // collection.
                    blBookingSheetDeliveryCollection.LoadItems();

                    foreach (var blBookingSheetDate in blBookingSheetDeliveryCollection)
                    {
                        _bookingSheetDeliveryDates.Add(new BookingSheetDeliveryDate(blBookingSheetDate, Unit, OnConfirmedQtyChanged));
                    }
                });
            }
            return new CollectionPresenter<BookingSheetDeliveryDate>(_bookingSheetDeliveryDates);
        }

        /// <summary>
        /// Converts a quantity counted in the given package into units of this product's package,
        /// treating a null Unit as 1. For example, package Qty 12, quantity 2 and Unit.Qty 6 give
        /// 12*2/6 = 4. A Unit.Qty of 0 throws DivideByZeroException.
        /// </summary>
        public decimal CalculateQuantityToProductUnit(ProductPackage package, decimal quantity)
        {
            int unitQty = Unit == null ? 1 : Unit.Qty;
            return package.Qty * quantity / unitQty;
        }

        /// <summary>
        /// The steps run in this order: check the argument, store the local unit, push it to the
        /// business object on the scheduler, update the loaded delivery dates, raise UnitChanged,
        /// and then the base confirmed-value notification. Both guards throw before any state
        /// changes.
        /// </summary>
        public async Task SetUnitAsync(ProductPackage unit)
        {
            if (unit == null)
                throw new InvalidOperationException("Can not set empty unit!");

            if (!CanChangeUnit())
                throw new InvalidOperationException("Can not set unit!");

            _unit = unit;

            await CustomTaskScheduler.Schedule(() =>
            {
                _officialBookingSheetOrderProduct.Unit = unit.BlProductPackage;
            });

            UpdateDeliveryDatesPackage(unit);
            OnUnitChanged();
            OnConfirmedValueChanged();
        }

        /// <summary>
        /// A failure is kept only when the product has a budget, the group has a rebate, the
        /// confirmed quantity is non-zero, and the failure's budget equals this product's budget.
        /// Otherwise the new collection is empty.
        /// </summary>
        internal async Task RefreshValidationResultAsync(bool groupHasRebate, IEnumerable<BookingSheetOrderValidationBudgetResult> failedValidations)
        {
            var budget = await GetBudgetAsync();
            var newFailedValidations = new List<BookingSheetOrderValidationBudgetResult>();

            if (budget != null && groupHasRebate && ConfirmedQty != decimal.Zero)
            {
                foreach (var failedValidation in failedValidations)
                {
                    // Failures that belong to other budgets, which are presumably other products
                    // in the group, are skipped.
                    if (!budget.Equals(await failedValidation.GetBudgetAsync()))
                    {
                        continue;
                    }
                    newFailedValidations.Add(failedValidation);
                }
            }
            // The collection has to be replaced before the status is set, because
            // GetNewValidationStatus reads _failedValidations.Count.
            SetFailedValidationCollection(newFailedValidations);
            SetValidationStatus(groupHasRebate);
        }
        
        /// <summary>
        /// Must run on the scheduler, as the attribute states. InitProductUnitIfNeeded may write a
        /// unit into the business object, so it runs before _unit is wrapped; that way _unit
        /// reflects the filled-in unit.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static OfficialBookingSheetOrderProduct Create(Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProduct officialBookingSheetOrderDraftProduct, OfficialBookingSheetOrderProductGroup productGroup, BookingSheetDefinition bookingSheetDefinition)
        {
            var result = new OfficialBookingSheetOrderProduct(officialBookingSheetOrderDraftProduct, bookingSheetDefinition, productGroup);

            result.InitBaseProperties();
            result._bookingSheetCodelist1Value = officialBookingSheetOrderDraftProduct.Codelist1Value != null ? new CodelistItem(officialBookingSheetOrderDraftProduct.Codelist1Value) : null;
            result._bookingSheetCodelist2Value = officialBookingSheetOrderDraftProduct.Codelist2Value != null ? new CodelistItem(officialBookingSheetOrderDraftProduct.Codelist2Value) : null;
            result._bookingSheetCodelist3Value = officialBookingSheetOrderDraftProduct.Codelist3Value != null ? new CodelistItem(officialBookingSheetOrderDraftProduct.Codelist3Value) : null;
            result._bookingSheetCodelist4Value = officialBookingSheetOrderDraftProduct.Codelist4Value != null ? new CodelistItem(officialBookingSheetOrderDraftProduct.Codelist4Value) : null;
            result._bookingSheetCodelist5Value = officialBookingSheetOrderDraftProduct.Codelist5Value != null ? new CodelistItem(officialBookingSheetOrderDraftProduct.Codelist5Value) : null;
            result._bookingSheetCodelist6Value = officialBookingSheetOrderDraftProduct.Codelist6Value != null ? new CodelistItem(officialBookingSheetOrderDraftProduct.Codelist6Value) : null;
            InitProductUnitIfNeeded(officialBookingSheetOrderDraftProduct, result);
            result._unit = officialBookingSheetOrderDraftProduct.Unit != null ? new ProductPackage(officialBookingSheetOrderDraftProduct.Unit) : null;

            return result;
        }

        /// <summary>
        /// Expresses ConfirmedQty in the group's package. For example, 24 confirmed with Unit.Qty 6
        /// and group Qty 12 gives 24*6/12 = 12. If either package is null or both share the same
        /// internal id, the quantity is returned unchanged.
        /// </summary>
        internal decimal RecalculateConfirmedQuantyToGroupUnit()
        {
            var confirmedQuanity = ConfirmedQty;
            if (_unit != null && GroupPackage != null && _unit.BlProductPackage.ProductPackageInternalId != GroupPackage.BlProductPackage.ProductPackageInternalId)
            {
                confirmedQuanity = ConfirmedQty * _unit.Qty / GroupPackage.Qty;
            }

            return confirmedQuanity;
        }

        /// <summary>
        /// Detaches the handler that the constructor attached to the business object.
        /// </summary>
        internal void UnhookEvents()
        {
            _officialBookingSheetOrderProduct.ConfirmedRebateChanged -= HandleConfirmedRebateChanged;
        }

        #endregion

        #region OnEvent

        /// <summary>
        /// The handler is captured before posting, and it is invoked later on the UI context rather
        /// than on the calling thread.
        /// </summary>
        protected virtual void OnValidationStatusChanged()
        {
            var handler = ValidationStatusChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, EventArgs.Empty);
                });
            }
        }

        /// <summary>
        /// Raised synchronously on the calling thread, which includes the delivery-date callback,
        /// and then forwarded to the base confirmed-value notification.
        /// </summary>
        protected virtual void OnConfirmedQtyChanged()
        {
            var handler = ConfirmedQtyChanged;
            handler?.Invoke(this, EventArgs.Empty);
            OnConfirmedValueChanged();
        }

        /// <summary>
        /// Normally reached through HandleConfirmedRebateChanged, which has already moved the call
        /// onto the UI context.
        /// </summary>
        protected virtual void OnConfirmedRebateChanged()
        {
            var handler = ConfirmedRebateChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnUnitChanged()
        {
            var handler = UnitChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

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

        #endregion

        #region Helpers

        /// <summary>
        /// The first status is stored silently. After that, ValidationStatusChanged fires only when
        /// the computed status actually differs from the stored one.
        /// </summary>
        private void SetValidationStatus(bool groupHasRebate)
        {
            var newValidationStatus = GetNewValidationStatus(groupHasRebate);
            if (_validationStatus.HasValue)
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
        /// The result is IsValid unless the group has a rebate and the quantity is non-zero. In
        /// that case, an empty failure list gives IsValid, failures with no Error give
        /// FailedOnlyWarningValidations, and any Error gives OneOrMoreErrorValidationsFailed.
        /// </summary>
        private ValidationStatus GetNewValidationStatus(bool groupHasRebate)
        {
            ValidationStatus newValidationStatus;
            if (groupHasRebate && ConfirmedQty != decimal.Zero)
            {
                if (_failedValidations.Count > 0)
                {
                    if (_failedValidations.All(x => x.Type != ValidationResultType.Error))
                    {
                        newValidationStatus = ValidationStatus.FailedOnlyWarningValidations;
                    }
                    else
                    {
                        newValidationStatus = ValidationStatus.OneOrMoreErrorValidationsFailed;
                    }
                }
                else
                {
                    newValidationStatus = ValidationStatus.IsValid;
                }
            }
            else
            {
                newValidationStatus = ValidationStatus.IsValid;
            }
            return newValidationStatus;
        }

        /// <summary>
        /// Both branches store the same new presenter, with the budget results upcast. The only
        /// difference is whether FailedValidationCollectionChanged is raised.
        /// </summary>
        private void SetFailedValidationCollection(List<BookingSheetOrderValidationBudgetResult> newFailedValidations)
        {
            if (IsValidationsCollectionChanged(_failedValidations, newFailedValidations))
            {
                _failedValidations = new CollectionPresenter<BookingSheetOrderValidationResult>(newFailedValidations.Select(x => (BookingSheetOrderValidationResult)x).ToList());
                OnFailedValidationCollectionChanged();
            } 
            else
            {
                _failedValidations = new CollectionPresenter<BookingSheetOrderValidationResult>(newFailedValidations.Select(x => (BookingSheetOrderValidationResult)x).ToList());
            }
        }

        /// <summary>
        /// Reports a change when the total count, the warning count or the summed overspent amount
        /// differs. For example, one warning overspent by 50 replaced by one warning overspent by
        /// 80 counts as changed. Two collections from different budgets with equal counts and sums
        /// count as unchanged.
        /// </summary>
        private bool IsValidationsCollectionChanged(CollectionPresenter<BookingSheetOrderValidationResult> oldCollection, List<BookingSheetOrderValidationBudgetResult> newFailedValidations)
        {
            var isCollectionChanged = false;
            // When there is no previous collection, the result is false, so the initial fill
            // raises no event.
            if (oldCollection != null)
            {
                var isCountChanged = newFailedValidations.Count != oldCollection.Count;
                var isWarningCountChanged = newFailedValidations.Count(x => x.Type == ValidationResultType.Warning) != oldCollection.Count(x => x.Type == ValidationResultType.Warning);
                var isOverspentBudgetAmountChanged = newFailedValidations.Sum(x => x.OverspentAmount) != oldCollection.Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget).Sum(x => ((BookingSheetOrderValidationBudgetResult)x).OverspentAmount);

                isCollectionChanged = isCountChanged || isWarningCountChanged || isOverspentBudgetAmountChanged;
            }
            return isCollectionChanged;
        }

        /// <summary>
        /// The delegate runs only when the collection or the status is still missing. Once both are
        /// set, further refreshes come only from direct calls to RefreshValidationResultAsync.
        /// </summary>
        private async Task InitValidationsIfNeededAsync()
        {
            if ((_failedValidations == null || !_validationStatus.HasValue) && RefreshValidationResultTask != null)
                await RefreshValidationResultTask();
        }

        /// <summary>
        /// The business event can arrive on any thread, so it is re-posted to the UI context before
        /// subscribers are notified.
        /// </summary>
        private void HandleConfirmedRebateChanged(object sender, EventArgs e)
        {
            ApplicationSessionContext.Instance.PostInUiContext(OnConfirmedRebateChanged);
        }

        /// <summary>
        /// Only dates that are already loaded are updated here. Dates loaded later pick up the
        /// current Unit when they are constructed.
        /// </summary>
        private void UpdateDeliveryDatesPackage(ProductPackage unit)
        {
            if (_bookingSheetDeliveryDates != null)
            {
                foreach (var bookingSheetDeliveryDate in _bookingSheetDeliveryDates)
                {
                    bookingSheetDeliveryDate.Unit = unit;
                }
            }
        }

        /// <summary>
        /// Fills an empty business unit with DefaultUnit, or if that is null, with the first
        /// package from GetFirstUnitFromAllProductPackages. A unit that is already set is kept.
        /// </summary>
        private static void InitProductUnitIfNeeded(Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProduct officialBookingSheetOrderDraftProduct, OfficialBookingSheetOrderProduct result)
        {
            if (officialBookingSheetOrderDraftProduct.Unit == null)
            {
                officialBookingSheetOrderDraftProduct.Unit = officialBookingSheetOrderDraftProduct.DefaultUnit ?? result.GetFirstUnitFromAllProductPackages();
            }
        }

        #endregion
    }
}
