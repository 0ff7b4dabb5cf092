/*
 * Produces an order item's note field. A read-only item, or an editable item asked for read-only,
 * gets a text field only when the note is neither null nor empty. Otherwise the editable field
 * writes straight onto the business-layer item through its synchronous setter, and the async
 * setter is left null. GetFieldAsync throws NotSupportedException.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>Order item form field type for the item note.</summary>
    internal class NoteOrderItemFieldType : ConfigurationOrderItemFieldType
    {
        internal NoteOrderItemFieldType()
            : base("Note")
        {
        }

        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            // The note field is omitted rather than shown empty when the item has no note.
            TextField field = null;
            string note = orderItem.BlIReadOnlyOrderItem.Note;

            if (!string.IsNullOrEmpty(note))
            {
                field = new TextField(note, TextFieldName.Note);
            }

            return field;
        }

        public override FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly)
        {
            FieldBase field = null;

            if (readOnly)
            {
                string note = orderItem.BlEditableOrderItem.Note;
                if (!string.IsNullOrEmpty(note))
                {
                    field = new TextField(note, TextFieldName.Note);
                }
            }
            else
            {
                // The editable field is created even when the note is null or empty, so that a
                // note can be entered.
                field = new TextEditableField(
                    orderItem.BlEditableOrderItem.Note,
                    TextFieldName.Note,
                    (string val) =>
                    {
                        // The value is assigned directly to the business-layer item, with no draft
                        // method in between.
                        orderItem.BlEditableOrderItem.Note = val;
                    },
                    null,
                    null,
                    255);
            }

            return field;
        }

        public override async Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            throw new System.NotSupportedException();
        }
    }
}
