/*
 * Builds the commitment amount field of an order. A read-only DecimalField appears only when the
 * commitment's status is Settled and its amount can be read from its concrete type. An editable
 * DecimalEditableField appears only for a draft that holds a commitment and has at least one
 * available budget. IsReadOnlyField reports editable only for an EditableCommitment on an
 * EditableOrderDraft. Templates never supply a commitment, so they never produce an amount field.
 */
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    internal class CommitmenAmountOrderFieldType : ConfigurationOrderFieldType
    {
        internal CommitmenAmountOrderFieldType() : base("CommitmentAmount")
        {
        }

        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            DecimalField field = null;

            BusinessLayer.Budgets.Commitment blCommitment = GetCommitment(order.BlOrder);

            if (blCommitment != null)
            {
                // Any status other than Settled yields no read-only field, even when an amount
                // exists.
                if (blCommitment.Status == BusinessLayer.Budgets.CommitmentStatus.Settled)
                {
                    decimal? amount = GetAmount(blCommitment);

                    // GetAmount returns null for commitment types it does not recognise, and that
                    // also leaves field null.
                    if (amount.HasValue)
                    {
                        field = new DecimalField(amount.Value, DecimalFieldName.CommitmentAmount);
                    }
                }
            }

            return field;
        }

        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;
            Ixritec.BusinessLayer.Budgets.EditableCommitment blCommitment = orderDraft.BlOrderDraft.Commitment;

            DecimalEditableField field = null;

            if (blCommitment != null)
            {
                // Without any available budget the method returns null, even though the draft has
                // a commitment.
                var availableBudgets = orderDraft.GetAvailableBlBudgets();

                if (availableBudgets.Count > 0)
                {
                    // The setter looks up orderDraft.BlOrderDraft.Commitment when the value
                    // changes instead of using the blCommitment captured here.
                    field = new DecimalEditableField(
                        blCommitment.Amount,
                        DecimalFieldName.CommitmentAmount,
                        val => { orderDraft.BlOrderDraft.Commitment.Amount = val.Value; },
                        null,
                        null,
                        14,
                        4);
                }
            }

            return field;
        }

        protected override bool IsReadOnlyField(Order order)
        {
            BusinessLayer.Budgets.Commitment blCommitment = GetCommitment(order.BlOrder);

            // For example, a FinalOrder holding an EditableCommitment still returns true, because
            // the order itself is not an EditableOrderDraft.
            return !(blCommitment != null && blCommitment is EditableCommitment && order is EditableOrderDraft);
        }

        private BusinessLayer.Budgets.Commitment GetCommitment(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            // Templates map to null, so a template never shows a commitment amount.
            return base.GetOrderValue<BusinessLayer.Budgets.Commitment>(
                order,
                (Ixritec.BusinessLayer.Documents.Orders.OrderDraft draft) => draft.Commitment,
                (Ixritec.BusinessLayer.Documents.Orders.OrderTemplate template) => null,
                (Ixritec.BusinessLayer.Documents.Orders.FinalOrder final) => final.Commitment);
        }

        private static decimal? GetAmount(Ixritec.BusinessLayer.Budgets.Commitment commitment)
        {
            decimal? amount = null;

            // The three commitment types are checked in turn, and any other subtype leaves amount
            // null.
            if (commitment is ReadOnlyCommitment)
            {
                amount = ((ReadOnlyCommitment)commitment).Amount;
            }
            else if (commitment is EditableCommitment)
            {
                amount = ((EditableCommitment)commitment).Amount;
            }
            else if (commitment is SettledCommitment)
            {
                amount = ((SettledCommitment)commitment).Amount;
            }

            return amount;
        }
    }
}
