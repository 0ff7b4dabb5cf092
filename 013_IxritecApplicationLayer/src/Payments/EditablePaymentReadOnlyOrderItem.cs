/*
 * Lets a read-only order item be added to or removed from a payment, and lets the user edit its
 * payment fields and budget while it is part of that payment. The item counts as paid exactly
 * while `_editablePaymenOrdertItem` holds the business-layer payment item that the loaded
 * collection created for it. The codelist, text, integer and decimal properties read and write
 * through that item, so callers must add the item to the payment before using them. Budget changes
 * from `SetBudget`, `AddToPaymentAsync` and `RemoveFromPaymentAsync` record the previous and new
 * budget ids, then raise `RequestBudgetValidation`. The owner answers through
 * `SetValidationResultType`, which raises `ValidationResultTypeChanged`. Business-layer reads and
 * writes run inside `CustomTaskScheduler.Schedule`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Infrastructure;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Payments
{
    public class EditablePaymentReadOnlyOrderItem : IEditableBudgetPaymentItem
    {
        private readonly ReadOnlyOrderItem _readOnlyOrderItem;
        private readonly BusinessLayer.Payments.EditablePaymentItemCollection _loadedEditablePaymentItemCollection;
        private readonly Customer _customer;
        private readonly SalesTeam _salesTeam;
        /// <summary>
        /// Null while the order item is not in the payment. `IsPaid`, `Value`, `ValueWithVat` and
        /// `GetBudget` test it for null. The field accessors and `GetAvailableBudgetsAsync` use it
        /// directly, so they need the item to be paid.
        /// </summary>
        private BusinessLayer.Payments.EditablePaymentOrderItem _editablePaymenOrdertItem;
        /// <summary>
        /// Changed only through the explicit `SetValidationResultType` implementation, which the
        /// budget validation owner calls.
        /// </summary>
        private ValidationResultType? _validationResultType;
        /// <summary>
        /// Budget id before the latest change; it is sent as `PreviousBudgetInternalId` in the
        /// validation request.
        /// </summary>
        private int? _previousBudgetInternalId;
        /// <summary>
        /// Budget id after the latest change; it is sent as `NewBudgetInternalId`, and is null when
        /// the budget was removed or the item left the payment.
        /// </summary>
        private int? _newBudgetInternalId;
        /// <summary>
        /// Cached application-layer wrappers for the chosen codelist values, while the business
        /// item keeps only the `BlCodelistItem`. `RemoveFromPaymentAsync` clears all six caches.
        /// </summary>
        private CodelistItem _codelist1Value;
        private CodelistItem _codelist2Value;
        private CodelistItem _codelist3Value;
        private CodelistItem _codelist4Value;
        private CodelistItem _codelist5Value;
        private CodelistItem _codelist6Value;

        /// <summary>
        /// The handler receives the new value of `IsPaid`: true after adding, false after removing.
        /// </summary>
        public event EventHandler<bool> IsPaidChanged;
        public event EventHandler ValidationResultTypeChanged;
        public event EventHandler BudgetChanged;

        /// <summary>
        /// Raised when the budget assignment changes in a way that can change budget balances; the
        /// args carry the previous and new budget ids.
        /// </summary>
        internal event EventHandler<RequestBudgetValidationEventArgs> RequestBudgetValidation;

        /// <summary>
        /// Only stores its inputs. The item starts unpaid, and the label properties stay null until
        /// `InitBaseProperties` is called.
        /// </summary>
        internal EditablePaymentReadOnlyOrderItem(ReadOnlyOrderItem readOnlyOrderItem, BusinessLayer.Payments.EditablePaymentItemCollection loadedEditablePaymentItemCollection, Customer customer, SalesTeam salesTeam)
        {
            this._readOnlyOrderItem = readOnlyOrderItem;
            this._loadedEditablePaymentItemCollection = loadedEditablePaymentItemCollection;
            this._customer = customer;
            this._salesTeam = salesTeam;
        }

        public bool IsPaid
        {
            get
            {
                return _editablePaymenOrdertItem != null;
            }
        }

        public bool BudgetIsReadOnly
        {
            get
            {
                // Returns false unconditionally; whether a budget can be set depends instead on
                // `IsPaid`, checked in `SetBudget`.
                return false;
            }
        }

        public ReadOnlyOrderItem ReadOnlyOrderItem
        {
            get
            {
                return _readOnlyOrderItem;
            }
        }

        /// <summary>
        /// The amount without VAT, or null while the item is not in the payment.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? Value
        {
            get
            {
                decimal? value = null;
                if (this._editablePaymenOrdertItem != null)
                    value = this._editablePaymenOrdertItem.ValueWithoutVAT;

                return value;
            }
        }

        public ValidationResultType? ValidationStatus
        {
            get { return _validationResultType; }
        }

        public string Codelist1Label
        {
            get;
            private set;
        }

        public string Codelist2Label
        {
            get;
            private set;
        }

        public string Codelist3Label
        {
            get;
            private set;
        }

        public string Codelist4Label
        {
            get;
            private set;
        }

        public string Codelist5Label
        {
            get;
            private set;
        }

        public string Codelist6Label
        {
            get;
            private set;
        }

        public string TextFieldLabel
        {
            get;
            private set;
        }

        public string DecimalFieldLabel
        {
            get;
            private set;
        }

        public string IntegerFieldLabel
        {
            get;
            private set;
        }
        public CodelistItem Codelist1Value
        {
            get
            {
                return _codelist1Value;
            }
            set
            {
                _codelist1Value = value;
                // Passes the business-level codelist item down, and a null wrapper clears the
                // value on the payment item. The same pattern repeats for codelists 2 to 6.
                _editablePaymenOrdertItem.Codelist1Value = value == null ? null : value.BlCodelistItem;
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
                _editablePaymenOrdertItem.Codelist2Value = value == null ? null : value.BlCodelistItem;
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
                _editablePaymenOrdertItem.Codelist3Value = value == null ? null : value.BlCodelistItem;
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
                _editablePaymenOrdertItem.Codelist4Value = value == null ? null : value.BlCodelistItem;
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
                _editablePaymenOrdertItem.Codelist5Value = value == null ? null : value.BlCodelistItem;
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
                _editablePaymenOrdertItem.Codelist6Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public string TextField
        {
            get
            {
                // The text, integer and decimal fields have no local copy; they read and write the
                // business payment item directly.
                return _editablePaymenOrdertItem.TextField;
            }
            set
            {
                _editablePaymenOrdertItem.TextField = value;
            }
        }

        public int? IntegerField
        {
            get
            {
                return _editablePaymenOrdertItem.IntegerField;
            }
            set
            {
                _editablePaymenOrdertItem.IntegerField = value;
            }
        }

        public decimal? DecimalField
        {
            get
            {
                return _editablePaymenOrdertItem.DecimalField;
            }
            set
            {
                _editablePaymenOrdertItem.DecimalField = value;
            }
        }

        /// <summary>
        /// Adds `VAT` to the net value, and adds `VAT2` and `VAT3` only when present. For example,
        /// net 100, `VAT` 20, `VAT2` null and `VAT3` 5 give 100 + 20 + 0 + 5 = 125.
        /// </summary>
        internal decimal? ValueWithVat
        {
            get
            {
                decimal? value = null;
                if (this._editablePaymenOrdertItem != null)
                    value = this._editablePaymenOrdertItem.ValueWithoutVAT + this._editablePaymenOrdertItem.VAT + (this._editablePaymenOrdertItem.VAT2 ?? 0) + (this._editablePaymenOrdertItem.VAT3 ?? 0);

                return value;
            }
        }

        /// <summary>
        /// Reads the possible values from the business item inside the scheduler, then converts
        /// them to presenter items with a separate await outside it. Codelists 2 to 6 follow the
        /// same two steps.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePaymenOrdertItem.Codelist1PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePaymenOrdertItem.Codelist2PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePaymenOrdertItem.Codelist3PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePaymenOrdertItem.Codelist4PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePaymenOrdertItem.Codelist5PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePaymenOrdertItem.Codelist6PossibleValues;
            });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Runs `GetBudget` inside the scheduler so the business-layer budget is read there.
        /// </summary>
        public  async Task<BudgetData> GetBudgetAsync()
        {
            BudgetData result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = GetBudget();
            });

            return result;
        }

        /// <summary>
        /// Only another `EditablePaymentReadOnlyOrderItem` can match, and the match compares the
        /// underlying business order items. Any other `IComparablePaymentItem` gives false.
        /// </summary>
        public bool Equals(IComparablePaymentItem paymentItem)
        {
            bool result = false;

            EditablePaymentReadOnlyOrderItem castedItem = paymentItem as EditablePaymentReadOnlyOrderItem;
            if (castedItem != null)
            {
                result = this.ReadOnlyOrderItem.BlIReadOnlyOrderItem.Equals(castedItem.ReadOnlyOrderItem.BlIReadOnlyOrderItem);
            }

            return result;
        }

        /// <summary>
        /// While the item is paid, the budget comes from the payment item. Otherwise it falls back
        /// to the budget on the read-only order item. In either case, no budget gives null.
        /// </summary>
        internal BudgetData GetBudget()
        {
            BudgetData budget = null;

            if (this._editablePaymenOrdertItem != null)
            {
                if (this._editablePaymenOrdertItem.Budget != null)
                {
                    budget = BudgetData.Create(this._editablePaymenOrdertItem.Budget);
                }
            }
            else
            {
                if (this._readOnlyOrderItem.BlIReadOnlyOrderItem.Budget != null)
                {
                    budget = BudgetData.Create(this._readOnlyOrderItem.BlIReadOnlyOrderItem.Budget);
                }
            }

            return budget;
        }

        /// <summary>
        /// Throws while the item is unpaid. It returns without events when nothing changes. For
        /// example, with previous id 7, passing a budget with id 7 returns at once. Passing null
        /// stores null as the new id and raises both events with previous 7 and new null.
        /// </summary>
        public void SetBudget(Budget budget)
        {
            if (this._editablePaymenOrdertItem == null)
                throw new InvalidOperationException("Unable to set budget for this item now!");

            // The previous id is captured before the assignment, because the validation request
            // needs the old value and the assignment below overwrites it.
            this._previousBudgetInternalId = this._editablePaymenOrdertItem.Budget == null ? (int?)null : this._editablePaymenOrdertItem.Budget.BudgetInternalId;

            // `&&` binds tighter than `||`, so this is two cases: no budget before and none now,
            // or the same budget id before and now.
            if (!this._previousBudgetInternalId.HasValue && budget == null || 
                this._previousBudgetInternalId.HasValue && budget != null && budget.BudgetInternalId == this._previousBudgetInternalId.Value)
            {
                return;
            }

            if (budget != null)
            {
                this._editablePaymenOrdertItem.Budget = budget.BlBudget;
                this._newBudgetInternalId = budget.BudgetInternalId;
            }
            else
            {
                this._editablePaymenOrdertItem.Budget = null;
                this._newBudgetInternalId = null;
            }


            // `BudgetChanged` is raised before the validation request, and both are raised only
            // after both id fields are updated, since the request args read those fields.
            this.RaiseBudgetChanged();
            this.RaiseRequestBudgetValidation();
        }

        /// <summary>
        /// Throws if the item is already in the payment. It asks the loaded collection to create a
        /// payment item for the order item and stores it, which turns `IsPaid` true.
        /// </summary>
        public async Task AddToPaymentAsync()
        {
            if (this.IsPaid)
                throw new InvalidOperationException("Can not add paid item to payment");

            await CustomTaskScheduler.Schedule(() =>
            {
                this._editablePaymenOrdertItem =
                    this._loadedEditablePaymentItemCollection.AddOrderItem(this._readOnlyOrderItem.BlIReadOnlyOrderItem);
            });

            this.RaiseIsPaidChangedEvent();

            // If the new payment item already carries a budget, that budget starts being used. So
            // the request reports it as new with no previous budget.
            if (this._editablePaymenOrdertItem.Budget != null)
            {
                var budgetData = await GetBudgetAsync();

                this._newBudgetInternalId = budgetData.BudgetInternalId;
                this._previousBudgetInternalId = null;

                this.RaiseRequestBudgetValidation();
            }
        }

        /// <summary>
        /// Throws if the item is not in the payment. The previous budget id must be read before the
        /// payment item reference is dropped below.
        /// </summary>
        public async Task RemoveFromPaymentAsync()
        {
            if (!this.IsPaid)
                throw new InvalidOperationException("Can not remove unpaid item from payment");

            this._previousBudgetInternalId = this._editablePaymenOrdertItem.Budget == null ? (int?)null : this._editablePaymenOrdertItem.Budget.BudgetInternalId;
            this._newBudgetInternalId = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                this._loadedEditablePaymentItemCollection.RemoveItem(this._editablePaymenOrdertItem);
            });


            // Dropping the reference makes `IsPaid` false. The cached codelist wrappers are
            // cleared so that a later add does not show stale choices.
            this._editablePaymenOrdertItem = null;
            this._codelist1Value = null;
            this._codelist2Value = null;
            this._codelist3Value = null;
            this._codelist4Value = null;
            this._codelist5Value = null;
            this._codelist6Value = null;

            this.RaiseIsPaidChangedEvent();
            this.RaiseBudgetChanged();

            // Validation is requested only if a budget was released; with no previous budget,
            // nothing changes on any budget.
            if (this._previousBudgetInternalId.HasValue)
            {
                this.RaiseRequestBudgetValidation();
            }
        }

        /// <summary>
        /// Builds a filter and loads the current user's budget collection with it. The filter
        /// narrows by sales team when one is set, then by customer, by product when the order item
        /// has one, and to valid and spendable budgets. It reads the product through the payment
        /// item, so the item must be paid.
        /// </summary>
        public async Task<CollectionPresenter<Budget>> GetAvailableBudgetsAsync()
        {
            // The user is taken from the session before the scheduled work starts.
            var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;

            List<Budget> budgets = new List<Budget>();

            await CustomTaskScheduler.Schedule(() =>
            {

                BusinessLayer.Budgets.BudgetCollectionFilterBuilder budgetsFilter = new BusinessLayer.Budgets.BudgetCollectionFilterBuilder();

                if (this._salesTeam != null)
                    budgetsFilter.FilterBudgetsWithSalesteam(this._salesTeam.BlSalesTeam);

                budgetsFilter.FilterBudgetsForCustomer(this._customer.BlCustomer);

                if (this._editablePaymenOrdertItem.ReadOnlyOrderItem.Product != null)
                    budgetsFilter.FitlerBudgetsForProduct(this._editablePaymenOrdertItem.ReadOnlyOrderItem.Product);

                budgetsFilter.FitlerValidBudgets();
                budgetsFilter.FitlerSpendableBudgets();

                BusinessLayer.Budgets.BudgetCollection budgetCollection = user.Budgets;

                budgetCollection.LoadItems(budgetsFilter);

                // Each loaded business budget is wrapped with `Budget.Create`. The list is
                // assigned inside the scheduled action and returned after the await.
                budgets = budgetCollection.Select(Budget.Create).ToList();

            });

            return new CollectionPresenter<Budget>(budgets);
        }

        /// <summary>
        /// Raises `ValidationResultTypeChanged` only when the value actually differs. Setting null
        /// over null, or the same status again, raises nothing.
        /// </summary>
        void IEditableBudgetPaymentItem.SetValidationResultType(ValidationResultType? validationResultType)
        {
            if (validationResultType != this._validationResultType)
            {
                this._validationResultType = validationResultType;

                this.RaiseValidationResultTypeChanged();
            }
        }

        /// <summary>
        /// Copies the labels from static members of the business-layer payment item, so every
        /// instance shows the same labels. It must be called before the labels are shown.
        /// </summary>
        internal void InitBaseProperties()
        {
            this.Codelist1Label = BusinessLayer.Payments.EditablePaymentItem.Codelist1Label;
            this.Codelist2Label = BusinessLayer.Payments.EditablePaymentItem.Codelist2Label;
            this.Codelist3Label = BusinessLayer.Payments.EditablePaymentItem.Codelist3Label;
            this.Codelist4Label = BusinessLayer.Payments.EditablePaymentItem.Codelist4Label;
            this.Codelist5Label = BusinessLayer.Payments.EditablePaymentItem.Codelist5Label;
            this.Codelist6Label = BusinessLayer.Payments.EditablePaymentItem.Codelist6Label;

            this.TextFieldLabel = BusinessLayer.Payments.EditablePaymentItem.TextFieldLabel;
            this.DecimalFieldLabel = BusinessLayer.Payments.EditablePaymentItem.DecimalFieldLabel;
            this.IntegerFieldLabel = BusinessLayer.Payments.EditablePaymentItem.IntegerFieldLabel;            
        }

        private void RaiseBudgetChanged()
        {
            if (this.BudgetChanged != null)
            {
                this.BudgetChanged(this, EventArgs.Empty);
            }
        }

        private void RaiseIsPaidChangedEvent()
        {
            if (this.IsPaidChanged != null)
            {
                this.IsPaidChanged(this, this.IsPaid);
            }
        }

        private void RaiseValidationResultTypeChanged()
        {
            if (this.ValidationResultTypeChanged != null)
            {
                this.ValidationResultTypeChanged(this, EventArgs.Empty);
            }
        }        

        private void RaiseRequestBudgetValidation()
        {
            if (this.RequestBudgetValidation != null)
            {
                // The args take the id fields as they are at the moment of raising, which is why
                // callers set both fields first.
                this.RequestBudgetValidation(this, new RequestBudgetValidationEventArgs() { NewBudgetInternalId = this._newBudgetInternalId, PreviousBudgetInternalId = this._previousBudgetInternalId });
            }
        }
    }
}
