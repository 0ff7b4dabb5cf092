/*
 * Wraps one booking-sheet order product as a row that can be added to or removed from a payment.
 * While the row is paid, the business-layer payment item is held in EditablePaymentItem; otherwise
 * that reference is null, so IsPaid and most pass-through properties depend on it.
 * AddToPaymentAsync, RemoveFromPaymentAsync and SetBudgetAsync update the shared
 * _previousBudgetInternalId and _newBudgetInternalId fields, and RaiseRequestBudgetValidation
 * sends whatever those two fields hold when it runs. Several business-layer reads and writes run
 * inside CustomTaskScheduler.Schedule and are awaited before the events that depend on them are
 * raised. Subclasses supply RebateType and Value and may hook EditablePaymentItemAssigned.
 */
using Ixritec.ApplicationLayer.Infrastructure;
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Payments;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Payments
{
    public abstract class EditablePaymentBookingSheetOrderItem : IEditableBudgetPaymentItem, IComparablePaymentItem
    {
        #region Private        
        private readonly BookingSheetOrderProduct _bookingSheetOrderProduct;
        private readonly EditablePaymentItemCollection _editablePaymentItemCollection;
        private readonly Customer _customer;
        private readonly SalesTeam _salesTeam;
        /// <summary>
        /// Budget id the item had before the latest add, remove or budget change, or null when it
        /// had none; it is sent as PreviousBudgetInternalId in RequestBudgetValidation.
        /// </summary>
        private int? _previousBudgetInternalId;
        /// <summary>
        /// Budget id set by the latest add or budget change and cleared on remove; it is sent as
        /// NewBudgetInternalId.
        /// </summary>
        private int? _newBudgetInternalId;
        /// <summary>
        /// Presentation-side copies of the six codelist selections; each setter also writes the
        /// underlying BlCodelistItem to the payment item.
        /// </summary>
        private CodelistItem _codelist1Value;
        private CodelistItem _codelist2Value;
        private CodelistItem _codelist3Value;
        private CodelistItem _codelist4Value;
        private CodelistItem _codelist5Value;
        private CodelistItem _codelist6Value;
        #endregion

        #region Abstracts
        /// <summary>
        /// Supplied by subclasses; the fixed-rate subclass returns FixedRate and reads Value from
        /// the payment item.
        /// </summary>
        public abstract RebateType RebateType { get; }
        public abstract decimal? Value { get; }
        #endregion
        /// <summary>
        /// Stores the references only; the labels stay null until InitBaseProperties runs, and the
        /// payment item stays null (unpaid) until AddToPaymentAsync.
        /// </summary>
        protected EditablePaymentBookingSheetOrderItem(BookingSheetOrderProduct bookingSheetOrderProduct, EditablePaymentItemCollection editablePaymentItemCollection, Customer customer, SalesTeam salesTeam)
        {
            _bookingSheetOrderProduct = bookingSheetOrderProduct;
            _editablePaymentItemCollection = editablePaymentItemCollection;
            _customer = customer;
            _salesTeam = salesTeam;
        }

        #region Events
        public event EventHandler ValidationResultTypeChanged;
        /// <summary>
        /// IsPaidChanged carries the new IsPaid value as its argument.
        /// </summary>
        public event EventHandler<bool> IsPaidChanged;
        public event EventHandler ValueChanged;
        public event EventHandler BudgetChanged;
        #endregion

        #region Properties
        /// <summary>
        /// These labels are set only by InitBaseProperties.
        /// </summary>
        public string Codelist1Label { get; private set; }
        public string Codelist2Label { get; private set; }
        public string Codelist3Label { get; private set; }
        public string Codelist4Label { get; private set; }
        public string Codelist5Label { get; private set; }
        public string Codelist6Label { get; private set; }
        public string TextFieldLabel { get; private set; }
        public string DecimalFieldLabel { get; private set; }
        public string IntegerFieldLabel { get; private set; }
        /// <summary>
        /// Paid means a business-layer payment item currently exists for this product;
        /// AddToPaymentAsync sets it and RemoveFromPaymentAsync clears it.
        /// </summary>
        public bool IsPaid
        {
            get
            {
                return EditablePaymentItem != null;
            }
        }
        /// <summary>
        /// Null while unpaid; otherwise the payment item's limit.
        /// </summary>
        public decimal? MaxValue
        {
            get
            {
                decimal? retVal = null;
                if (EditablePaymentItem != null)
                {
                    retVal = EditablePaymentItem.MaxValue;
                }
                return retVal;
            }
        }
        public BookingSheetOrderProduct BookingSheetOrderProduct
        {
            get
            {
                return _bookingSheetOrderProduct;
            }
        }
        public ValidationResultType? ValidationStatus
        {
            get
            {
                return _validationResultType;
            }
        }
        /// <summary>
        /// Null until SetValidationResultType is first called with a non-null value.
        /// </summary>
        private ValidationResultType? _validationResultType;
        /// <summary>
        /// False while unpaid, which is why RemoveFromPaymentAsync reads it before clearing the
        /// payment item.
        /// </summary>
        public bool BudgetIsReadOnly
        {
            get
            {
                bool retVal = false;
                if (EditablePaymentItem != null)
                {
                    retVal = EditablePaymentItem.BudgetIsReadOnly;
                }
                return retVal;
            }
        }
        public CodelistItem Codelist1Value
        {
            get
            {
                return _codelist1Value;
            }
            // Setting requires the item to be paid, because the write goes through
            // EditablePaymentItem, which is null otherwise; a null selection is passed down as
            // null. The other five codelist setters follow the same rule.
            set
            {
                _codelist1Value = value;
                EditablePaymentItem.Codelist1Value = value == null ? null : value.BlCodelistItem;
            }
        }
        public CodelistItem Codelist2Value
        {
            get
            {
                return _codelist2Value;
            }
            set
            {
                _codelist2Value = value;
                EditablePaymentItem.Codelist2Value = value == null ? null : value.BlCodelistItem;
            }
        }
        public CodelistItem Codelist3Value
        {
            get
            {
                return _codelist3Value;
            }
            set
            {
                _codelist3Value = value;
                EditablePaymentItem.Codelist3Value = value == null ? null : value.BlCodelistItem;
            }
        }
        public CodelistItem Codelist4Value
        {
            get
            {
                return _codelist4Value;
            }
            set
            {
                _codelist4Value = value;
                EditablePaymentItem.Codelist4Value = value == null ? null : value.BlCodelistItem;
            }
        }
        public CodelistItem Codelist5Value
        {
            get
            {
                return _codelist5Value;
            }
            set
            {
                _codelist5Value = value;
                EditablePaymentItem.Codelist5Value = value == null ? null : value.BlCodelistItem;
            }
        }
        public CodelistItem Codelist6Value
        {
            get
            {
                return _codelist6Value;
            }
            set
            {
                _codelist6Value = value;
                EditablePaymentItem.Codelist6Value = value == null ? null : value.BlCodelistItem;
            }
        }
        /// <summary>
        /// TextField, IntegerField and DecimalField pass straight through to the payment item, so
        /// reading or writing them also needs the item to be paid.
        /// </summary>
        public string TextField
        {
            get
            {
                return EditablePaymentItem.TextField;
            }
            set
            {
                EditablePaymentItem.TextField = value;
            }
        }
        public int? IntegerField
        {
            get
            {
                return EditablePaymentItem.IntegerField;
            }
            set
            {
                EditablePaymentItem.IntegerField = value;
            }
        }
        public decimal? DecimalField
        {
            get
            {
                return EditablePaymentItem.DecimalField;
            }
            set
            {
                EditablePaymentItem.DecimalField = value;
            }
        }
        /// <summary>
        /// Confirmed quantity of the product; only the FinalOfficial and FinalConfirmedSuggested
        /// sheet types are handled, and any other type throws.
        /// </summary>
        internal decimal Quantity
        {
            get
            {
                switch (_bookingSheetOrderProduct.BookingSheetType)
                {
                    case BookingSheetType.FinalOfficial:
                        return ((FinalOfficialBookingSheetOrderProduct)_bookingSheetOrderProduct).ConfirmedQty;
                    case BookingSheetType.FinalConfirmedSuggested:
                        return ((FinalConfirmedSuggestedBookingSheetOrderProduct)_bookingSheetOrderProduct).ConfirmedQty;
                    default:
                        throw new Exception("Unable to proces type '" + _bookingSheetOrderProduct.BookingSheetType.ToString() + "'!");
                }
            }
        }

        #endregion

        #region Properties - Not Bindable
        /// <summary>
        /// The business-layer payment item; null means unpaid. Subclasses read it for Value and
        /// related state.
        /// </summary>
        protected EditablePaymentBookingSheetItem EditablePaymentItem { get; set; }
        #endregion

        #region Methods
        #region Methods - CodelistValues
        /// <summary>
        /// The possible-values collection is read inside the scheduler, then converted to presenter
        /// items by awaiting GetCodelistValuesAsync outside it; this needs the item to be paid. The
        /// other five methods follow the same pattern for their codelist.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection possibleValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                possibleValues = EditablePaymentItem.Codelist1PossibleValues;
            });
            return await possibleValues.GetCodelistValuesAsync();
        }
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection possibleValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                possibleValues = EditablePaymentItem.Codelist2PossibleValues;
            });
            return await possibleValues.GetCodelistValuesAsync();
        }
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection possibleValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                possibleValues = EditablePaymentItem.Codelist3PossibleValues;
            });
            return await possibleValues.GetCodelistValuesAsync();
        }
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection possibleValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                possibleValues = EditablePaymentItem.Codelist4PossibleValues;
            });
            return await possibleValues.GetCodelistValuesAsync();
        }
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection possibleValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                possibleValues = EditablePaymentItem.Codelist5PossibleValues;
            });
            return await possibleValues.GetCodelistValuesAsync();
        }
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection possibleValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                possibleValues = EditablePaymentItem.Codelist6PossibleValues;
            });
            return await possibleValues.GetCodelistValuesAsync();
        }
        #endregion
        /// <summary>
        /// Adds the product to the payment collection and keeps the resulting payment item; throws
        /// if the item is already paid.
        /// </summary>
        public async Task AddToPaymentAsync()
        {
            if (IsPaid)
            {
                throw new InvalidOperationException("Can not add paid item to payment");
            }
            var hasBudget = false;
            // Assignment, the subclass hook and the budget check happen together in one scheduled
            // step, so EditablePaymentItemAssigned sees the new item before anything else reads
            // it.
            await CustomTaskScheduler.Schedule(() =>
            {
                EditablePaymentItem = _editablePaymentItemCollection.AddBookingSheetProductGroup(_bookingSheetOrderProduct.BlBookingSheetOrderProduct);
                EditablePaymentItemAssigned();
                hasBudget = this.EditablePaymentItem.Budget != null;
            });
            // Raised after the scheduled step completes, so handlers see IsPaid as true.
            RaiseIsPaidChangedEvent();
            // Only when the new item came with a budget are the ids updated and validation
            // requested: the new id becomes that budget's id and the previous id is cleared, so
            // budget 12 gives New 12, Previous null. Without a budget the ids keep their earlier
            // values and no validation is requested.
            if (hasBudget)
            {
                var budget = await GetBudgetAsync();
                _newBudgetInternalId = budget.BudgetInternalId;
                _previousBudgetInternalId = null;
                RaiseRequestBudgetValidation();
            }
        }
        public async Task RemoveFromPaymentAsync()
        {
            if (!IsPaid)
            {
                throw new InvalidOperationException("Can not remove unpaid item from payment");
            }
            // Captured before removal because BudgetIsReadOnly returns false once
            // EditablePaymentItem is null.
            bool storeBudgetIsReadOnly = BudgetIsReadOnly;

            _newBudgetInternalId = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The removed item's budget id becomes the previous id, and the new id was already
                // cleared, so the validation request reports that budget with a null new id.
                this._previousBudgetInternalId = this.EditablePaymentItem.Budget == null ? (int?)null : this.EditablePaymentItem.Budget.BudgetInternalId;
                _editablePaymentItemCollection.RemoveItem(EditablePaymentItem);
            });

            EditablePaymentItem = null;
            RaiseIsPaidChangedEvent();
            // BudgetChanged is raised only when the removed item's budget was editable.
            if (!storeBudgetIsReadOnly)
            {
                RaiseBudgetChanged();
            }
            // Validation is requested only if the removed item had a budget.
            if (_previousBudgetInternalId.HasValue)
            {
                RaiseRequestBudgetValidation();
            }
        }
        /// <summary>
        /// Runs GetBudget on the scheduler and returns its result, which may be null.
        /// </summary>
        public async Task<BudgetData> GetBudgetAsync()
        {
            BudgetData retVal = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                retVal = GetBudget();
            });
            return retVal;
        }
        /// <summary>
        /// Two rows match when they wrap the same business-layer order product; any other
        /// IComparablePaymentItem type gives false.
        /// </summary>
        public bool Equals(IComparablePaymentItem paymentItem)
        {
            var retVal = false;
            var item = paymentItem as EditablePaymentBookingSheetOrderItem;
            if (item != null)
            {
                retVal = item.BookingSheetOrderProduct.BlBookingSheetOrderProduct.Equals(this.BookingSheetOrderProduct.BlBookingSheetOrderProduct);
            }
            return retVal;
        }
        /// <summary>
        /// A paid item reports the payment item's budget, wrapped with Budget.Create. An unpaid
        /// item falls back to the budget stored on the booking-sheet product, wrapped with
        /// BudgetData.Create. The result is null when the chosen source has no budget.
        /// </summary>
        internal BudgetData GetBudget()
        {
            BudgetData retVal = null;
            if (EditablePaymentItem != null)
            {
                if (EditablePaymentItem.Budget != null)
                {
                    retVal = Budget.Create(this.EditablePaymentItem.Budget);
                }
            }
            else
            {
                if (GetBookingSheetProductBudget() != null)
                {
                    retVal = BudgetData.Create(GetBookingSheetProductBudget());
                }
            }
            return retVal;
        }
        /// <summary>
        /// Lists the budgets from the current user's collection that pass the filter. The filter
        /// checks the sales team if one was given, then the customer, then the product if the order
        /// product has one, then validity and spendability. It reads EditablePaymentItem and
        /// _customer, so the item must be paid and a customer must be set.
        /// </summary>
        public async Task<CollectionPresenter<Budget>> GetAvailableBudgetsAsync()
        {
            var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
            var filteredBudgets = new List<Budget>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var budgetCollectionFilter = new Ixritec.BusinessLayer.Budgets.BudgetCollectionFilterBuilder();
                if (_salesTeam != null)
                {
                    budgetCollectionFilter.FilterBudgetsWithSalesteam(_salesTeam.BlSalesTeam);
                }
                budgetCollectionFilter.FilterBudgetsForCustomer(_customer.BlCustomer);
                if (this.EditablePaymentItem.BookingSheetOrderProduct.Product != null)
                {
                    budgetCollectionFilter.FitlerBudgetsForProduct(this.EditablePaymentItem.BookingSheetOrderProduct.Product);
                }
                budgetCollectionFilter.FitlerValidBudgets();
                budgetCollectionFilter.FitlerSpendableBudgets();
                var blBudgets = user.Budgets;
                // The filter is applied when the user's budget collection loads its items; the
                // results are then wrapped as presentation budgets.
                blBudgets.LoadItems(budgetCollectionFilter);
                filteredBudgets = blBudgets.Select(Budget.Create).ToList();
            });
            return new CollectionPresenter<Budget>(filteredBudgets);


        } 
        /// <summary>
        /// Raises ValidationResultTypeChanged only when the status actually changes, so repeated
        /// identical results send no notification.
        /// </summary>
        void IEditableBudgetPaymentItem.SetValidationResultType(ValidationResultType? validationResultType)
        {
            if (validationResultType != _validationResultType)
            {
                _validationResultType = validationResultType;
                RaiseValidationResultTypeChanged();
            }
        }
        /// <summary>
        /// Copies the labels from static members of the business-layer EditablePaymentItem type, so
        /// every row reads them from the same source.
        /// </summary>
        internal void InitBaseProperties()
        {
            Codelist1Label = Ixritec.BusinessLayer.Payments.EditablePaymentItem.Codelist1Label;
            Codelist2Label = Ixritec.BusinessLayer.Payments.EditablePaymentItem.Codelist2Label;
            Codelist3Label = Ixritec.BusinessLayer.Payments.EditablePaymentItem.Codelist3Label;
            Codelist4Label = Ixritec.BusinessLayer.Payments.EditablePaymentItem.Codelist4Label;
            Codelist5Label = Ixritec.BusinessLayer.Payments.EditablePaymentItem.Codelist5Label; Codelist6Label = Ixritec.BusinessLayer.Payments.EditablePaymentItem.Codelist6Label;
            TextFieldLabel = Ixritec.BusinessLayer.Payments.EditablePaymentItem.TextFieldLabel;
            DecimalFieldLabel = Ixritec.BusinessLayer.Payments.EditablePaymentItem.DecimalFieldLabel;
            IntegerFieldLabel = Ixritec.BusinessLayer.Payments.EditablePaymentItem.IntegerFieldLabel;
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Carries the values of _previousBudgetInternalId and _newBudgetInternalId at the moment
        /// it is raised.
        /// </summary>
        internal event EventHandler<RequestBudgetValidationEventArgs> RequestBudgetValidation;
        #endregion

        #region Protected
        /// <summary>
        /// Called inside the scheduled step of AddToPaymentAsync right after EditablePaymentItem is
        /// assigned; it is empty here.
        /// </summary>
        protected virtual void EditablePaymentItemAssigned()
        {
        }
        /// <summary>
        /// Returns true only when the budget actually changes, and records the previous id first
        /// even when nothing changes. A previous id of 7 with a budget of id 7, or a null previous
        /// id with a null budget, returns false with no event. A previous id of 7 with a null
        /// budget clears the budget, sets the new id to null, raises BudgetChanged and returns
        /// true. It does not request validation; callers do that based on the result.
        /// </summary>
        protected async Task<bool> SetBudgetAsync(Budget budget)
        {
            if (EditablePaymentItem == null)
            {
                throw new Exception("Can not set budget for this item! It's not selected for pay.");
            }
            await CustomTaskScheduler.Schedule(() =>
            {
                this._previousBudgetInternalId = this.EditablePaymentItem.Budget == null ? (int?)null : this.EditablePaymentItem.Budget.BudgetInternalId;
            });
            
            if (((!_previousBudgetInternalId.HasValue) && (budget == null)) || (_previousBudgetInternalId.HasValue && budget != null && budget.BudgetInternalId == _previousBudgetInternalId.Value))
            {
                return false;
            }
            // The read-only check comes after the no-change check, so re-selecting the current
            // budget on a read-only item returns false instead of throwing.
            if (EditablePaymentItem.BudgetIsReadOnly)
            {
                throw new InvalidOperationException("Can not set budget for this item! It's read only.");
            }
            if (budget != null)
            {
                EditablePaymentItem.Budget = budget.BlBudget;
                _newBudgetInternalId = budget.BudgetInternalId;
            }
            else
            {
                EditablePaymentItem.Budget = null;
                _newBudgetInternalId = null;
            }
            RaiseBudgetChanged();
            return true;
        }

        /// <summary>
        /// Each raiser skips the call when no handler is attached.
        /// </summary>
        protected void RaiseValueChangedEvent()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }
        protected void RaiseRequestBudgetValidation()
        {
            if (RequestBudgetValidation != null)
            {
                RequestBudgetValidation(this, new RequestBudgetValidationEventArgs
                {
                    NewBudgetInternalId = _newBudgetInternalId,
                    PreviousBudgetInternalId = _previousBudgetInternalId
                });
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Passes the current IsPaid, so it must be called after EditablePaymentItem has been
        /// changed.
        /// </summary>
        private void RaiseIsPaidChangedEvent()
        {
            if (IsPaidChanged != null)
            {
                IsPaidChanged(this, IsPaid);
            }
        }
        private void RaiseBudgetChanged()
        {
            if (BudgetChanged != null)
            {
                BudgetChanged(this, EventArgs.Empty);
            }
        }
        private void RaiseValidationResultTypeChanged()
        {
            if (ValidationResultTypeChanged != null)
            {
                ValidationResultTypeChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Reads the budget from the business-layer order product of the matching sheet type; other
        /// types give null here instead of throwing, unlike Quantity.
        /// </summary>
        private Ixritec.BusinessLayer.Budgets.BudgetData GetBookingSheetProductBudget()
        {
            Ixritec.BusinessLayer.Budgets.BudgetData retVal = null;
            switch (_bookingSheetOrderProduct.BookingSheetType)
            {
                case BookingSheetType.FinalOfficial:
                    retVal = ((Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProduct)_bookingSheetOrderProduct.BlBookingSheetOrderProduct).Budget;
                    break;
                case BookingSheetType.FinalConfirmedSuggested:
                    retVal = ((Ixritec.BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrderProduct) _bookingSheetOrderProduct.BlBookingSheetOrderProduct).Budget;
                    break;
            }
            return retVal;
        }
        #endregion
    }
}
