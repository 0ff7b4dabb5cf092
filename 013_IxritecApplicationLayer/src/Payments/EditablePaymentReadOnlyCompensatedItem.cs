/*
 * Lets a presenter put a read-only compensated item into a payment, edit its value, budget,
 * codelist values and free fields there, and take it out again. The item counts as paid exactly
 * while a business-layer editable compensated item is held: AddToPaymentAsync gets one from the
 * shared payment item collection, and RemoveFromPaymentAsync hands it back and drops the
 * reference. Several getters fall back to null while unpaid, but the codelist, text, integer and
 * decimal members, the possible-value loaders and GetAvailableBudgetsAsync use the editable item
 * directly, so they need a paid item. Budget changes record the previous and new budget internal
 * ids and raise RequestBudgetValidation with both. The validation outcome comes back through
 * SetValidationResultType, and business-layer calls run inside CustomTaskScheduler.Schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Compensations;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Payments;
using Ixritec.ApplicationLayer.Core;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Users;
using Budget = Ixritec.ApplicationLayer.Budgets.Budget;
using BudgetData = Ixritec.ApplicationLayer.Budgets.BudgetData;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;

namespace Ixritec.ApplicationLayer.Payments
{
    /// <summary>
    /// Two instances are equal when they wrap equal business-layer read-only items, so a fresh
    /// wrapper of the same source item compares equal to an existing one (see Equals).
    /// </summary>
    public class EditablePaymentReadOnlyCompensatedItem : IEditableBudgetPaymentItem
    {
        #region Private Fields

        /// <summary>
        /// Source item, set once in the constructor; used for equality and as the budget source in
        /// GetBudget while the item is unpaid.
        /// </summary>
        private readonly ReadOnlyCompensatedItem _readOnlyCompensatedItem;
        /// <summary>
        /// Collection the item joins and leaves; AddCompensatedItem and RemoveItem on it are the
        /// only places where the paid state changes.
        /// </summary>
        private readonly EditablePaymentItemCollection _loadedEditablePaymentItemCollection;
        /// <summary>
        /// Customer and sales team are used only to filter budgets in GetAvailableBudgetsAsync; the
        /// sales team filter is skipped when it is null, while the customer is always dereferenced.
        /// </summary>
        private readonly Customer _customer;
        private readonly SalesTeam _salesTeam;
        /// <summary>
        /// Budget ids sent with RequestBudgetValidation. After adding with a budget of id 7 they
        /// are previous null and new 7; after removing that item they are previous 7 and new null.
        /// </summary>
        private int? _previousBudgetInternalId;
        private int? _newBudgetInternalId;        
        /// <summary>
        /// Presentation-layer copies of the chosen codelist items; the editable business item holds
        /// the matching BlCodelistItem values. These fields are not cleared on removal.
        /// </summary>
        private CodelistItem _codelist1Value;
        private CodelistItem _codelist2Value;
        private CodelistItem _codelist3Value;
        private CodelistItem _codelist4Value;
        private CodelistItem _codelist5Value;
        private CodelistItem _codelist6Value;
        /// <summary>
        /// Null means the item is not in the payment; IsPaid, Value, MaxValue, BudgetIsReadOnly and
        /// ValueWithVat all test this reference.
        /// </summary>
        private EditablePaymentCompensatedItem _editablePaymentCompensatedItem;
        /// <summary>
        /// Stays null until SetValidationResultType is first called with a non-null value.
        /// </summary>
        private ValidationResultType? _validationResultType;

        #endregion Private Fields

        #region Constructors

        internal EditablePaymentReadOnlyCompensatedItem(
            ReadOnlyCompensatedItem readOnlyCompensatedItem, 
            EditablePaymentItemCollection loadedEditablePaymentItemCollection,
            Customer customer,
            SalesTeam salesTeam)
        {                        
            _loadedEditablePaymentItemCollection = loadedEditablePaymentItemCollection;
            _readOnlyCompensatedItem = readOnlyCompensatedItem;
            _customer = customer;
            _salesTeam = salesTeam;
        }

        #endregion Constructors

        #region Events

        public event EventHandler<Boolean> IsPaidChanged;
        public event EventHandler ValidationResultTypeChanged;
        public event EventHandler BudgetChanged;
        public event EventHandler ValueChanged;

        /// <summary>
        /// Internal, so only application-layer code can subscribe; the arguments carry the previous
        /// and new budget internal ids at the moment of raising.
        /// </summary>
        internal event EventHandler<RequestBudgetValidationEventArgs> RequestBudgetValidation;

        #endregion Events

        #region Public Properties

        public ReadOnlyCompensatedItem ReadOnlyCompensatedItem
        {
            get { return _readOnlyCompensatedItem; }
        }

        public bool BudgetIsReadOnly
        {
            get 
            {
                // An unpaid item reports an editable budget, since there is no business item to
                // ask.
                bool budgetIsReadOnly = false;
                if (_editablePaymentCompensatedItem != null)
                {
                    budgetIsReadOnly = _editablePaymentCompensatedItem.BudgetIsReadOnly;
                }
                return budgetIsReadOnly;
            }
        }

        /// <summary>
        /// Returns the business item's value without VAT, or null while unpaid; the attributes
        /// bound it to 14 digits, 4 of them decimal places.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? Value
        {
            get
            {
                decimal? result = null;
                if (_editablePaymentCompensatedItem != null)
                {
                    result = _editablePaymentCompensatedItem.ValueWithoutVAT;
                }
                return result;
            }
        }

        public ValidationResultType? ValidationStatus
        {
            get { return _validationResultType; }
        }

        public bool IsPaid
        {
            get { return _editablePaymentCompensatedItem != null; }
        }

        /// <summary>
        /// Upper limit for the value without VAT, taken from the business item; null while unpaid.
        /// </summary>
        public decimal? MaxValue
        {
            get 
            {
                decimal? result = null;
                if (_editablePaymentCompensatedItem != null)
                {
                    result = _editablePaymentCompensatedItem.MaxValueWithoutVAT;
                }
                return result;
            }
        }

        /// <summary>
        /// The label properties stay null until InitBaseProperties fills them.
        /// </summary>
        public String Codelist1Label 
        {
            get; 
            private set;
        }

        public String Codelist2Label
        {
            get; 
            private set;
        }

        public String Codelist3Label
        {
            get; 
            private set;
        }

        public String Codelist4Label
        {
            get; 
            private set;
        }

        public String Codelist5Label
        {
            get; 
            private set;
        }

        public String Codelist6Label
        {
            get; 
            private set;
        }

        public String TextFieldLabel
        {
            get; 
            private set;
        }

        public String DecimalFieldLabel
        {
            get; 
            private set;
        }

        public String IntegerFieldLabel
        {
            get; 
            private set;
        }

        public CodelistItem Codelist1Value
        {
            get { return _codelist1Value; }
            // Requires a paid item, because the value is written through to the editable business
            // item; assigning null clears the business value too.
            set
            {                
                _codelist1Value = value;
                _editablePaymentCompensatedItem.Codelist1Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem Codelist2Value
        {
            get { return _codelist2Value; }
            set
            {                            
                _codelist2Value = value;
                _editablePaymentCompensatedItem.Codelist2Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem Codelist3Value
        {
            get { return _codelist3Value; }
            set
            {                            
                _codelist3Value = value;
                _editablePaymentCompensatedItem.Codelist3Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem Codelist4Value
        {
            get { return _codelist4Value; }
            set
            {                            
                _codelist4Value = value;
                _editablePaymentCompensatedItem.Codelist4Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem Codelist5Value
        {
            get { return _codelist5Value; }
            set
            {                            
                _codelist5Value = value;
                _editablePaymentCompensatedItem.Codelist5Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem Codelist6Value
        {
            get { return _codelist6Value; }
            set
            {                            
                _codelist6Value = value;
                _editablePaymentCompensatedItem.Codelist6Value = value == null ? null : value.BlCodelistItem;
            }
        }

        /// <summary>
        /// Text, integer and decimal fields have no local copy: both get and set go straight to the
        /// editable business item, so they require a paid item.
        /// </summary>
        public String TextField
        {
            get { return _editablePaymentCompensatedItem.TextField; }
            set { _editablePaymentCompensatedItem.TextField = value; }
        }

        public int? IntegerField
        {
            get { return _editablePaymentCompensatedItem.IntegerField; }
            set { _editablePaymentCompensatedItem.IntegerField = value; }
        }

        public decimal? DecimalField
        {
            get { return _editablePaymentCompensatedItem.DecimalField; }
            set { _editablePaymentCompensatedItem.DecimalField = value; }
        }

        /// <summary>
        /// Sums the value without VAT with VAT and the optional VAT2 and VAT3, treating a null VAT2
        /// or VAT3 as zero: 100 + 20 + null + 5 gives 125. Null while unpaid.
        /// </summary>
        internal decimal? ValueWithVat
        {
            get 
            {
                decimal? result = null;
                if (_editablePaymentCompensatedItem != null)
                {
                    result = _editablePaymentCompensatedItem.ValueWithoutVAT + 
                        _editablePaymentCompensatedItem.VAT + 
                        (_editablePaymentCompensatedItem.VAT2 ?? 0m) + 
                        (_editablePaymentCompensatedItem.VAT3 ?? 0m);
                }
                return result;
            }
        }

        #endregion Public Properties        

        #region Public Methods

        /// <summary>
        /// Reads the possible-values collection from the business item on the scheduler, then loads
        /// its values after the scheduled step has finished; the item must be paid. The other five
        /// loaders follow the same steps for their own codelist.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePaymentCompensatedItem.Codelist1PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePaymentCompensatedItem.Codelist2PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePaymentCompensatedItem.Codelist3PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePaymentCompensatedItem.Codelist4PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    codelistItemCollection = _editablePaymentCompensatedItem.Codelist5PossibleValues;
                });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    codelistItemCollection = _editablePaymentCompensatedItem.Codelist6PossibleValues;
                });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Throws when already paid, so one source item is never added twice through this wrapper.
        /// </summary>
        public async Task AddToPaymentAsync()
        {
            if (IsPaid)
            {
                throw new InvalidOperationException("Can not add paid item to payment");
            }

            BusinessLayer.Budgets.Budget budget = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    // The collection builds the editable item from the business read-only item;
                    // its budget is read in the same scheduled step.
                    _editablePaymentCompensatedItem = _loadedEditablePaymentItemCollection.AddCompensatedItem(
                        _readOnlyCompensatedItem.BlReadOnlyCompensatedItem);
                    budget = _editablePaymentCompensatedItem.Budget;                        
                });

            // IsPaidChanged fires before validation is requested, so subscribers already see
            // IsPaid true.
            RaiseIsPaidChangedEvent();

            if (budget!=null)
            {
                // GetBudgetAsync now takes the paid branch of GetBudget, so the new id comes from
                // the editable item's budget.
                var internalBudget = await GetBudgetAsync();
                _newBudgetInternalId = internalBudget.BudgetInternalId;
                // The item had no budget in the payment before, so validation sees only a new
                // budget.
                _previousBudgetInternalId = null;
                // Validation is requested only when the added item came with a budget; an item
                // without one joins silently apart from IsPaidChanged.
                RaiseRequestBudgetValidation();
            }                       
        }

        /// <summary>
        /// Throws when unpaid. The previous budget id is taken before removal and the new id is
        /// cleared, so validation sees the budget released.
        /// </summary>
        public async Task RemoveFromPaymentAsync()
        {
            if (!IsPaid)
            {
                throw new InvalidOperationException("Can not remove unpaid item from payment");
            }

            // Read before removal, because once the reference is cleared BudgetIsReadOnly reports
            // false.
            bool budgetIsReadOnly = BudgetIsReadOnly;

            _newBudgetInternalId = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    // Captured in the same scheduled step, just before RemoveItem, while the
                    // editable item is still in the collection.
                    _previousBudgetInternalId = _editablePaymentCompensatedItem.Budget == null ? (int?)null : _editablePaymentCompensatedItem.Budget.BudgetInternalId; 
                    _loadedEditablePaymentItemCollection.RemoveItem(_editablePaymentCompensatedItem);                        
                });

            // Clearing the reference is what makes IsPaid false for the event raised next.
            _editablePaymentCompensatedItem = null;            
            RaiseIsPaidChangedEvent();

            // BudgetChanged is raised only when the removed budget was editable.
            if (budgetIsReadOnly == false)
            {
                RaiseBudgetChanged();        
            }
            
            // Validation runs only if the removed item had a budget.
            if (_previousBudgetInternalId != null)
            {
                RaiseRequestBudgetValidation();
            }
        }

        /// <summary>
        /// Sets the value first, which throws when unpaid, and then the budget. When the budget
        /// changes, SetBudgetAsync has already requested validation and it is requested again here;
        /// a change of value alone is validated only by this call.
        /// </summary>
        public async Task SetValueAndBudgetAsync(decimal value, Budget newBudget)
        {
            var valueIsSet = SetValueWithoutVAT(value);
            var budgetIsSet = await SetBudgetAsync(newBudget);

            if (valueIsSet || budgetIsSet)
            {
                RaiseRequestBudgetValidation();
            }            
        }

        /// <summary>
        /// Runs GetBudget on the scheduler and returns its result; null when there is no budget.
        /// </summary>
        public async Task<BudgetData> GetBudgetAsync()
        {
            BudgetData result = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    result = GetBudget();
                });

            return result;
        } 

        /// <summary>
        /// Any other kind of payment item is never equal, even if it refers to the same business
        /// data.
        /// </summary>
        public bool Equals(IComparablePaymentItem paymentItem)
        {
            bool result = false;

            var otherItem = paymentItem as EditablePaymentReadOnlyCompensatedItem;
            if (otherItem != null)
            {
                result = ReadOnlyCompensatedItem.BlReadOnlyCompensatedItem.Equals(
                    otherItem.ReadOnlyCompensatedItem.BlReadOnlyCompensatedItem);
            }            

            return result;
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// A paid item reports only its editable item's budget, as a Budget, and returns null when
        /// that is empty without falling back. An unpaid item reports the read-only item's budget
        /// as plain BudgetData.
        /// </summary>
        internal BudgetData GetBudget()
        {            
            BudgetData result = null;
            if (_editablePaymentCompensatedItem != null)
            {
                if (_editablePaymentCompensatedItem.Budget!=null)
                {
                    result = Budget.Create(_editablePaymentCompensatedItem.Budget);    
                }                                
            }
            else if (_readOnlyCompensatedItem.BlReadOnlyCompensatedItem.Budget != null)
            {
                result = BudgetData.Create(_readOnlyCompensatedItem.BlReadOnlyCompensatedItem.Budget);    
            }            

            return result;
        }

        /// <summary>
        /// Builds a filter from sales team, customer and product, keeps only valid and spendable
        /// budgets, and loads the current user's budget collection with it. Requires a paid item
        /// because the product is read from the editable item.
        /// </summary>
        public async Task<CollectionPresenter<Budget>> GetAvailableBudgetsAsync()
        {
            // The user is read from the session context before scheduling, outside the scheduled
            // step.
            var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;            
            var budgets = new List<Budget>();

            await CustomTaskScheduler.Schedule(() =>
                {
                    var budgetCollectionFilterBuilder = new BudgetCollectionFilterBuilder();
                    if (_salesTeam != null)
                    {
                        budgetCollectionFilterBuilder.FilterBudgetsWithSalesteam(_salesTeam.BlSalesTeam);
                    }                    
                    budgetCollectionFilterBuilder.FilterBudgetsForCustomer(_customer.BlCustomer);
                    if (_editablePaymentCompensatedItem.ReadOnlyCompensatedItem.Product != null)
                    {
                        budgetCollectionFilterBuilder.FitlerBudgetsForProduct(
                            _editablePaymentCompensatedItem.ReadOnlyCompensatedItem.Product);
                    }
                    budgetCollectionFilterBuilder.FitlerValidBudgets();
                    budgetCollectionFilterBuilder.FitlerSpendableBudgets();
                    var blBudgets = user.Budgets;
                    blBudgets.LoadItems(budgetCollectionFilterBuilder);
                    // Every loaded business budget is wrapped by Budget.Create; the result is a
                    // new list passed to the presenter.
                    budgets = blBudgets.Select(Budget.Create).ToList();
                });
                        
            return new CollectionPresenter<Budget>(budgets);
        }

        /// <summary>
        /// Raises ValidationResultTypeChanged only on an actual change, so repeating the same
        /// result, including null, is silent.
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
        /// Copies the field labels from EditablePaymentItem; call before the labels are shown,
        /// otherwise they read null.
        /// </summary>
        internal void InitBaseProperties()
        {
            Codelist1Label = EditablePaymentItem.Codelist1Label;
            Codelist2Label = EditablePaymentItem.Codelist2Label;
            Codelist3Label = EditablePaymentItem.Codelist3Label;
            Codelist4Label = EditablePaymentItem.Codelist4Label;
            Codelist5Label = EditablePaymentItem.Codelist5Label;
            Codelist6Label = EditablePaymentItem.Codelist6Label;
            TextFieldLabel = EditablePaymentItem.TextFieldLabel;
            DecimalFieldLabel = EditablePaymentItem.DecimalFieldLabel;
            IntegerFieldLabel = EditablePaymentItem.IntegerFieldLabel;
        }

        #endregion Internal Methods

        #region Private Methods  

        /// <summary>
        /// Each raiser checks for subscribers first, because invoking an event with no handlers
        /// throws.
        /// </summary>
        private void RaiseBudgetChanged()
        {
            if (BudgetChanged != null)
            {
                BudgetChanged(this, EventArgs.Empty);
            }
        }

        private void RaiseIsPaidChangedEvent()
        {
            if (IsPaidChanged != null)
            {
                // The event argument is the paid state at the moment of raising, read after the
                // reference has been set or cleared.
                IsPaidChanged(this, IsPaid);
            }
        }

        protected void RaiseValueChangedEvent()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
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
        /// Reads both id fields when raised, so callers must set them before calling this.
        /// </summary>
        private void RaiseRequestBudgetValidation()
        {
            if (RequestBudgetValidation != null)
            {
                RequestBudgetValidation(
                    this,
                    new RequestBudgetValidationEventArgs
                        {                            
                            NewBudgetInternalId = _newBudgetInternalId,
                            PreviousBudgetInternalId = _previousBudgetInternalId
                        });
            }
        }

        /// <summary>
        /// Throws when unpaid. Returns true and raises ValueChanged only when the value differs
        /// from the business item's current value; an equal value changes nothing.
        /// </summary>
        private bool SetValueWithoutVAT(decimal value)
        {
            if (!IsPaid)
            {
                throw new InvalidOperationException("Can not change value in unpaid item!");
            }

            var valueIsSet = false;
            if (value != _editablePaymentCompensatedItem.ValueWithoutVAT)
            {                
                _editablePaymentCompensatedItem.ValueWithoutVAT = value;
                RaiseValueChangedEvent();
                valueIsSet = true;
            }

            return valueIsSet;
        }

        /// <summary>
        /// Throws when unpaid. Refreshes the previous budget id on the scheduler, returns false
        /// when the budget is unchanged, and otherwise sets it, updates the new id, and raises
        /// BudgetChanged followed by RequestBudgetValidation.
        /// </summary>
        private async Task<bool> SetBudgetAsync(Budget budget)
        {
            if (_editablePaymentCompensatedItem == null)
            {
                throw new InvalidOperationException("Can not set budget for this item!");
            }

            await CustomTaskScheduler.Schedule(() =>
                {
                    // Refreshed on every call, including calls that end as unchanged.
                    _previousBudgetInternalId = _editablePaymentCompensatedItem.Budget == null ?
                        (int?)null :_editablePaymentCompensatedItem.Budget.BudgetInternalId;    
                });

            // Unchanged means both are null, or both have the same internal id: previous 7 with a
            // budget of id 7 returns false, while previous 7 with null goes on and clears the
            // budget.
            if (_previousBudgetInternalId == null && budget == null ||
                _previousBudgetInternalId != null && budget != null && budget.BudgetInternalId == _previousBudgetInternalId.Value)
            {
                return false;
            }

            // Checked after the unchanged test, so passing the current budget to an item with a
            // read-only budget returns false instead of throwing.
            if (_editablePaymentCompensatedItem.BudgetIsReadOnly)            
            {                
                throw new InvalidOperationException("Can not set budget for this item!");
            }

            // A null budget clears the business item's budget and the new id together, so
            // validation sees only the previous one.
            if (budget != null)
            {
                _editablePaymentCompensatedItem.Budget = budget.BlBudget;
                _newBudgetInternalId = budget.BudgetInternalId;
            }
            else
            {
                _editablePaymentCompensatedItem.Budget = null;
                _newBudgetInternalId = null;
            }

            // BudgetChanged is raised before validation is requested, and both fire only after the
            // business item already holds the new budget.
            RaiseBudgetChanged();
            RaiseRequestBudgetValidation();             
            
            return true;
        }

        #endregion Private Methods
    }
}
