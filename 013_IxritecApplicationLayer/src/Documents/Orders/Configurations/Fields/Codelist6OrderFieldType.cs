/*
 * Builds the field for an order's sixth codelist value, either as a read-only display or as an
 * editable picker on a draft. Both paths get the current value from GetCodelistItem, which reads
 * the business-layer item from a draft, template or final order and wraps it for the application
 * layer. A null field comes back when the read-only case has no value or the editable case has no
 * possible values.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    internal class Codelist6OrderFieldType : ConfigurationOrderFieldType
    {
        internal Codelist6OrderFieldType() : base("Codelist6")
        {
        }

        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            OneFromManyField<CodelistItem> field = null;
            // With no value set, field stays null and nothing is shown for this order.
            CodelistItem codelistItem = GetCodelistItem(order.BlOrder);

            if (codelistItem != null)
            {
                field = new OneFromManyField<CodelistItem>(
                    codelistItem,
                    OneFromManyFieldName.Codelist6);
                field.Label = Ixritec.BusinessLayer.Documents.Orders.Order.Codelist6Label;
            }

            return field;
        }

        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            OneFromManyEditableField<CodelistItem> field = null;

            // Only an EditableOrderDraft passes this cast; any other Order throws
            // InvalidCastException.
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection possibleValues = orderDraft.BlOrderDraft.Codelist6PossibleValues;
            // Possible values are loaded before Count is checked, and an empty list makes the
            // method return null.
            possibleValues.LoadItems();

            if (possibleValues.Count > 0)
            {
                // Updates are routed through the draft's SetCodelist6Value and
                // SetCodelist6ValueAsync, not written onto the business-layer draft here, and the
                // null argument leaves that slot unused.
                field = new OneFromManyEditableField<CodelistItem>(
                    GetCodelistItem(order.BlOrder),
                    OneFromManyFieldName.Codelist6,
                    null,
                    (CodelistItem val) => { orderDraft.SetCodelist6Value(val); },
                    orderDraft.SetCodelist6ValueAsync,
                    orderDraft.GetCodelist6PossibleValuesAsync);

                field.Label = Ixritec.BusinessLayer.Documents.Orders.Order.Codelist6Label;
            }

            return field;
        }

        private CodelistItem GetCodelistItem(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            // One accessor per order kind lets GetOrderValue read Codelist6Value from a draft, a
            // template or a final order alike.
            Ixritec.BusinessLayer.Codelists.CodelistItem blCodelistItem = base.GetOrderValue<Ixritec.BusinessLayer.Codelists.CodelistItem>(
                order,
                (Ixritec.BusinessLayer.Documents.Orders.OrderDraft draft) => draft.Codelist6Value,
                (Ixritec.BusinessLayer.Documents.Orders.OrderTemplate template) => template.Codelist6Value,
                (Ixritec.BusinessLayer.Documents.Orders.FinalOrder final) => final.Codelist6Value);

            CodelistItem codelistItem = null;

            if (blCodelistItem != null)
            {
                codelistItem = new CodelistItem(blCodelistItem);
            }

            return codelistItem;
        }
    }
}
