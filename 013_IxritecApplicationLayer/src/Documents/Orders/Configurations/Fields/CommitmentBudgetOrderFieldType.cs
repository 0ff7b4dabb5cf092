/*
 * Builds the order field that shows or edits the budget of an order's commitment.
 * ConfigurationOrderFieldType.GetField picks the path. IsReadOnlyField here returns false only for
 * an EditableOrderDraft whose commitment is an EditableCommitment, so GetEditableField can cast
 * without a check. The read-only path reads the business-layer commitment through GetOrderValue,
 * turns its budget into an application-layer Budget, and returns null when there is nothing to
 * show. The editable path adds a setter that writes the chosen budget back into the draft's
 * commitment, and a loader that builds the list of choices when it is asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Documents.Orders;
using Budget = Ixritec.ApplicationLayer.Budgets.Budget;
using Commitment = Ixritec.BusinessLayer.Budgets.Commitment;
using CommitmentStatus = Ixritec.BusinessLayer.Budgets.CommitmentStatus;
using EditableCommitment = Ixritec.BusinessLayer.Budgets.EditableCommitment;
using ReadOnlyCommitment = Ixritec.BusinessLayer.Budgets.ReadOnlyCommitment;
using SettledCommitment = Ixritec.BusinessLayer.Budgets.SettledCommitment;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;

    internal class CommitmentBudgetOrderFieldType : ConfigurationOrderFieldType
    {
        /// <summary>
        /// Registers under the name "CommitmentBudget", which Parse matches case-insensitively.
        /// </summary>
        internal CommitmentBudgetOrderFieldType()
            : base("CommitmentBudget")
        {
        }

        #region ConfigurationOrderFieldType methods

        /// <summary>
        /// Returns null, meaning no field, when the order has no commitment, when its status is
        /// anything other than Created, or when GetBudget yields no budget. A template always lands
        /// on null, because GetCommitment returns null for it.
        /// </summary>
        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            OneFromManyField<Budget> oneFromManyField = null;
            Commitment commitment = GetCommitment(order.BlOrder);
            if (commitment != null && commitment.Status == CommitmentStatus.Created)
            {
                Budget budget = GetBudget(commitment);
                if (budget != null)
                    oneFromManyField = new OneFromManyField<Budget>(budget, OneFromManyFieldName.CommitmentBudget);
            }
            return oneFromManyField;
        }

        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            // The cast holds when this is reached through GetField, since IsReadOnlyField sends
            // every other order type to GetReadOnlyField; a direct call with another order type
            // throws InvalidCastException.
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;
            EditableCommitment commitment = orderDraft.BlOrderDraft.Commitment;
            OneFromManyEditableField<Budget> oneFromManyEditableField = null;
            // No field is offered without a commitment or when the draft has no budget to pick.
            // The setter re-reads BlOrderDraft.Commitment on each call rather than using the
            // local, and clearing the choice (null) sets the budget to null. GetAvailableBlBudgets
            // runs here once, and again through GetAvailableBudgetsAsync whenever possible values
            // are requested.
            if (commitment != null && orderDraft.GetAvailableBlBudgets().Count > 0)
                oneFromManyEditableField = new OneFromManyEditableField<Budget>(ToAlBudget(commitment.Budget),
                    OneFromManyFieldName.CommitmentBudget, val => { orderDraft.BlOrderDraft.Commitment.Budget = val == null ? null : val.BlBudget; }, revert: null, setValue: null,
                    getPossibleValues: () => { return GetAvailableBudgetsAsync(orderDraft); });
            return oneFromManyEditableField;
        }

        #endregion ConfigurationOrderFieldType methods

        #region Object methods

        /// <summary>
        /// Editable only when all three hold: a commitment exists, it is an EditableCommitment, and
        /// the order is an EditableOrderDraft. For example, a draft holding a SettledCommitment is
        /// shown read-only.
        /// </summary>
        protected override bool IsReadOnlyField(Order order)
        {
            Commitment commitment = GetCommitment(order.BlOrder);
            return commitment == null || !(commitment is EditableCommitment) || !(order is EditableOrderDraft);
        }

        #endregion Object methods

        #region Private methods

        /// <summary>
        /// Drafts and final orders expose Commitment; templates have none, so the template branch
        /// yields null.
        /// </summary>
        private Commitment GetCommitment(BusinessLayer.Documents.Orders.Order order)
        {
            return GetOrderValue<Commitment>(order, (OrderDraft draft) => { return draft.Commitment; }, (template) => { return null; }, (final) => { return final.Commitment; });
        }

        private static Budget ToAlBudget(BusinessLayer.Budgets.Budget budget)
        {
            return budget == null ? null : Budget.Create(budget);
        }

        /// <summary>
        /// Each commitment kind exposes Budget separately, so the type is tested case by case. Any
        /// other kind gives null, and so does a null budget.
        /// </summary>
        private static Budget GetBudget(Commitment commitment)
        {
            Budget budget = null;
            if (commitment is ReadOnlyCommitment)
            {
                budget = ToAlBudget(((ReadOnlyCommitment)commitment).Budget);
            }
            else if (commitment is EditableCommitment)
            {
                budget = ToAlBudget(((EditableCommitment)commitment).Budget);
            }
            else if (commitment is SettledCommitment)
            {
                budget = ToAlBudget(((SettledCommitment)commitment).Budget);
            }
            return budget;
        }

        /// <summary>
        /// The list is filled inside the work passed to CustomTaskScheduler.Schedule and wrapped
        /// only after the await, so the presenter gets the finished list. Budget.Create wraps each
        /// business-layer budget.
        /// </summary>
        private async Task<CollectionPresenter<Budget>> GetAvailableBudgetsAsync(EditableOrderDraft editableOrderDraft)
        {
            List<Budget> budgets = new List<Budget>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var availableBlBudgets = editableOrderDraft.GetAvailableBlBudgets();
                budgets.AddRange(availableBlBudgets.Select(Budget.Create));
            });
            return new CollectionPresenter<Budget>(budgets);
        }

        #endregion Private methods
    }
}
