/*
 * Builds the commitment note field of an order. A read-only TextField is produced only when the
 * commitment is Settled and its note, read through its concrete type, is neither null nor empty.
 * An editable TextEditableField is produced only for a draft that has a commitment and at least
 * one available budget. IsReadOnlyField treats only an EditableCommitment on an EditableOrderDraft
 * as editable, and templates supply no commitment at all.
 */
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    internal class CommitmenNoteOrderFieldType : ConfigurationOrderFieldType
    {
        internal CommitmenNoteOrderFieldType() : base("CommitmentNote")
        {
        }

        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            TextField field = null;

            BusinessLayer.Budgets.Commitment blCommitment = GetCommitment(order.BlOrder);

            if (blCommitment != null)
            {
                // A commitment in any other status shows no note in read-only mode.
                if (blCommitment.Status == BusinessLayer.Budgets.CommitmentStatus.Settled)
                {
                    string note = GetNote(blCommitment);

                    // Both a null note and an empty note leave field null, so a blank note is
                    // never displayed.
                    if (!string.IsNullOrEmpty(note))
                    {
                        field = new TextField(note, TextFieldName.CommitmentNote);
                    }
                }
            }

            return field;
        }

        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;
            Ixritec.BusinessLayer.Budgets.EditableCommitment blCommitment = orderDraft.BlOrderDraft.Commitment;

            TextEditableField field = null;

            if (blCommitment != null)
            {
                // No available budgets means no editable note field, even though a commitment
                // exists.
                var availableBudgets = orderDraft.GetAvailableBlBudgets();

                if (availableBudgets.Count > 0)
                {
                    // The setter writes through orderDraft.BlOrderDraft.Commitment when the value
                    // changes, not through the local blCommitment.
                    field = new TextEditableField(
                        blCommitment.Note,
                        TextFieldName.CommitmentNote,
                        (string val) => { orderDraft.BlOrderDraft.Commitment.Note = val; },
                        null,
                        null,
                        int.MaxValue);
                }
            }

            return field;
        }

        protected override bool IsReadOnlyField(Order order)
        {
            BusinessLayer.Budgets.Commitment blCommitment = GetCommitment(order.BlOrder);

            // Returns false only when all three conditions hold; for example, a draft whose
            // commitment is a SettledCommitment counts as read-only.
            return !(blCommitment != null && blCommitment is EditableCommitment && order is EditableOrderDraft);
        }

        private BusinessLayer.Budgets.Commitment GetCommitment(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            // Templates map to null, so a template never has a commitment note.
            return base.GetOrderValue<BusinessLayer.Budgets.Commitment>(
                order,
                (Ixritec.BusinessLayer.Documents.Orders.OrderDraft draft) => draft.Commitment,
                (Ixritec.BusinessLayer.Documents.Orders.OrderTemplate template) => null,
                (Ixritec.BusinessLayer.Documents.Orders.FinalOrder final) => final.Commitment);
        }

        private static string GetNote(Ixritec.BusinessLayer.Budgets.Commitment commitment)
        {
            string note = null;

            // Each known commitment type is cast to read its Note; an unrecognised subtype returns
            // null.
            if (commitment is ReadOnlyCommitment)
            {
                note = ((ReadOnlyCommitment)commitment).Note;
            }
            else if (commitment is EditableCommitment)
            {
                note = ((EditableCommitment)commitment).Note;
            }
            else if (commitment is SettledCommitment)
            {
                note = ((SettledCommitment)commitment).Note;
            }

            return note;
        }
    }
}
