/*
 * Builds the header note field of an order: a read-only text field, or an editable text field that
 * saves through the draft. GetNote passes GetOrderValue one selector per order kind (draft,
 * template and final), so one field type serves all three.
 */
using Ixritec.ApplicationLayer.Core.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// Field type for the header note, registered under the id "Note".
    /// </summary>
    internal class NoteOrderFieldType : ConfigurationOrderFieldType
    {
        internal NoteOrderFieldType() : base("Note")
        {
        }

        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            string note = GetNote(order.BlOrder);

            // A null note gives no field, but an empty string still gives a text field.
            return note != null ? new TextField(note, TextFieldName.Note) : null;
        }

        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            // The cast throws for any order that is not an EditableOrderDraft, so only drafts can
            // take the editable path.
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;

            // The current note may be null here, because this path, unlike the read-only one, does
            // not check it.
            return new TextEditableField(GetNote(order.BlOrder),
                                         TextFieldName.Note,
                                         null,
                                         (val) => orderDraft.SetNote(val),
                                         orderDraft.SetNoteAsync,
                                         255);
        }

        private string GetNote(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            return GetOrderValue(order,
                                 draft => draft.Note,
                                 template => template.Note,
                                 final => final.Note);
        }
    }
}
