/*
 * Exposes an order's Codelist4 value as a single-choice field. The field is read-only when the
 * order only needs showing, and editable when the order is a draft with possible values. Both
 * paths wrap the business-layer codelist item in an application-layer CodelistItem through
 * GetCodelistItem, and both return null when there is nothing to offer.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    internal class Codelist4OrderFieldType : ConfigurationOrderFieldType
    {

        internal Codelist4OrderFieldType() : 
                base("Codelist4")
        {
        }

        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            OneFromManyField<CodelistItem> field = null;

            // The pattern match tests for null and binds the value in one step, so an order
            // without a Codelist4 value yields null instead of an empty field.
            if (GetCodelistItem(order.BlOrder) is CodelistItem codelistItem)
            {
                field = new OneFromManyField<CodelistItem>(codelistItem, OneFromManyFieldName.Codelist4)
                {
                    Label = Ixritec.BusinessLayer.Documents.Orders.Order.Codelist4Label
                };
            }

            return field;
        }

        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            OneFromManyEditableField<CodelistItem> field = null;

            // The cast throws InvalidCastException unless the order is an EditableOrderDraft, so
            // this path serves draft orders only.
            var orderDraft = (EditableOrderDraft)order;
            var blOrderDraftCodelistItemCollection = orderDraft.BlOrderDraft.Codelist4PossibleValues;
            // The possible values are loaded before Count is read. With zero possible values, no
            // editable field is built and null is returned.
            blOrderDraftCodelistItemCollection.LoadItems();

            if (blOrderDraftCodelistItemCollection.Count > 0)
            {
                // The current value may be null here, and the field is still offered while choices
                // exist. The draft's own sync and async setters take the changes, and
                // GetCodelist4PossibleValuesAsync supplies the choice list.
                field = new OneFromManyEditableField<CodelistItem>(GetCodelistItem(order.BlOrder), OneFromManyFieldName.Codelist4,
                    null,
                    (CodelistItem val) => orderDraft.SetCodelist4Value(val),
                    orderDraft.SetCodelist4ValueAsync,
                    orderDraft.GetCodelist4PossibleValuesAsync)
                {
                    Label = Ixritec.BusinessLayer.Documents.Orders.Order.Codelist4Label
                };
            }

            return field;
        }

        private Ixritec.ApplicationLayer.Codelists.CodelistItem GetCodelistItem(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            // GetOrderValue from the base type receives one selector per order form (draft,
            // template and final) and yields the business-layer item read through them.
            Ixritec.BusinessLayer.Codelists.CodelistItem blCodelistItem = GetOrderValue(order, draft => draft.Codelist4Value,
                template => template.Codelist4Value,
                final => final.Codelist4Value);

            Ixritec.ApplicationLayer.Codelists.CodelistItem codelistItem = null;

            if (blCodelistItem != null)
            {
                codelistItem = new Ixritec.ApplicationLayer.Codelists.CodelistItem(blCodelistItem);
            }

            return codelistItem;
        }
    }
}
