/*
 * Editable budget commitment that belongs to an order draft. It keeps its own copies of budget,
 * amount and note next to the business-layer commitment, and each setter writes both inside the
 * custom scheduler. Changing the budget or the amount, and applying data through
 * SetEditableDataAsync, invokes the refresh callback so the owning draft can revalidate; changing
 * only the note does not. Instances come only from Create, which runs on the scheduler and seeds
 * the cached fields from the business object. The sales team and customer given to Create decide
 * which budgets GetAvailableBudgetsAsync offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlBudgetCollectionFilterBuilder = Ixritec.BusinessLayer.Budgets.BudgetCollectionFilterBuilder;
using BlEditableCommitment = Ixritec.BusinessLayer.Budgets.EditableCommitment;
using BlUser = Ixritec.BusinessLayer.Users.User;

namespace Ixritec.ApplicationLayer.Budgets
{
    public class EditableCommitment : Commitment
    {
        #region Fields

        private readonly BlEditableCommitment _editableCommitment;
        /// <summary>
        /// May be null. Every call site uses ?.Invoke, so a missing callback simply skips
        /// revalidation.
        /// </summary>
        private readonly Action _refreshOrderValidation;

        private decimal _amount;
        private string _note;

        private SalesTeams.SalesTeam _orderDraftSalesTeam;
        private Customers.Customer _customer;

        #endregion

        #region Ctor

        private EditableCommitment(BlEditableCommitment editableCommitment, Action refreshOrderValidation)
            : base(editableCommitment)
        {
            _editableCommitment = editableCommitment;
            _refreshOrderValidation = refreshOrderValidation;
        }

        #endregion

        #region Properties

        public override string Note
        {
            get { return _note; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public override decimal Amount
        {
            get { return _amount; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal OverSpend
        {
            get
            {
                // Example: Amount 1200 with AvailableAmount 1000 gives 200. Amount 800 gives -200,
                // which is clamped to 0, so OverSpend is never negative.
                decimal overSpend = Amount - Budget.AvailableAmount;
                overSpend = Math.Max(0, overSpend);
                return overSpend;
            }
        }

        #endregion

        #region Public Methods

        public EditableCommitmentData GetEditableData()
        {
            // Returns a snapshot. Edits to the returned object change nothing until it is passed
            // to SetEditableDataAsync.
            return new EditableCommitmentData(_budget, _amount, _note);
        }

        public async Task SetEditableDataAsync(EditableCommitmentData data)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // The business object is updated first, then the cached fields, then validation is
                // refreshed, so the callback sees both sides in agreement. A null Budget clears
                // the budget on both sides.
                _editableCommitment.Budget = data.Budget == null ? null : data.Budget.BlBudget;
                _editableCommitment.Amount = data.Amount;
                _editableCommitment.Note = data.Note;

                _budget = data.Budget;
                _amount = data.Amount;
                _note = data.Note;

                _refreshOrderValidation?.Invoke();
            });
        }

        public async Task SetBudgetAsync(Budget budget)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                _editableCommitment.Budget = budget == null ? null : budget.BlBudget;

                _budget = budget;

                _refreshOrderValidation?.Invoke();
            });
        }

        public async Task SetAmountAsync(decimal amount)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                _editableCommitment.Amount = amount;

                _amount = amount;

                _refreshOrderValidation?.Invoke();
            });
        }

        /// <summary>
        /// Unlike the budget and amount setters, this one does not trigger order revalidation.
        /// </summary>
        public async Task SetNoteAsync(string note)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                _editableCommitment.Note = note;

                _note = note;
            });
        }

        public async Task<CollectionPresenter<Budget>> GetAvailableBudgetsAsync()
        {
            List<Budget> budgets = new List<Budget>();
            // The current user is read on the calling thread before the work is scheduled.
            var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
            await CustomTaskScheduler.Schedule(() =>
            {
                var filter = new BlBudgetCollectionFilterBuilder();
                // The filters combine: valid, spendable, belonging to the draft's sales team, and
                // for this customer. _orderDraftSalesTeam and _customer are dereferenced here, so
                // they must be non-null.
                filter.FitlerValidBudgets();
                filter.FitlerSpendableBudgets();
                filter.FilterBudgetsWithSalesteam(_orderDraftSalesTeam.BlSalesTeam);
                filter.FilterBudgetsForCustomer(_customer.BlCustomer);

                // Loads the filtered items into the user's own Budgets collection and then wraps
                // each one with Budget.Create.
                var blBudgets = user.Budgets;
                blBudgets.LoadItems(filter);

                budgets.AddRange(blBudgets.Select(Budget.Create));
            });

            return new CollectionPresenter<Budget>(budgets);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Must run inside the scheduler because it reads business-layer properties. The object
        /// initializer fills the inherited _budget and this class's cached fields after the
        /// constructor has stored the business object and the callback.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static EditableCommitment Create(BlEditableCommitment editableCommitment, SalesTeams.SalesTeam orderDraftSalesTeam, Customers.Customer customer, Action refreshOrderValidation)
        {
            return new EditableCommitment(editableCommitment, refreshOrderValidation)
            {
                _budget = editableCommitment.Budget == null ? null : Budget.Create(editableCommitment.Budget),
                _amount = editableCommitment.Amount,
                _note = editableCommitment.Note,

                _orderDraftSalesTeam = orderDraftSalesTeam,
                _customer = customer
            };
        }

        #endregion
    }
}
