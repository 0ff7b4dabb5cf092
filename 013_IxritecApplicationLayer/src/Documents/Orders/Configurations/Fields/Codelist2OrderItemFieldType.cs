/*
 * Builds the Codelist2 field for one order item, from either a read-only item or an editable one.
 * A read-only field appears only when the item holds a value. An editable field appears only when
 * the item's possible values, once loaded, are not empty. Selections go straight back to the
 * business-layer item through SetCodelistItem. GetCodelistItem wraps the stored value, or passes
 * null through.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    internal class Codelist2OrderItemFieldType : ConfigurationOrderItemFieldType
    {
        internal Codelist2OrderItemFieldType() :
            base("Codelist2")
        { }

        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            OneFromManyField<CodelistItem> field = null;
            // A null business-layer value stays null here, and the method then returns null rather
            // than a field.
            CodelistItem codelistItem = GetCodelistItem(orderItem.BlIReadOnlyOrderItem.Codelist2Value);

            if (codelistItem != null)
            {
                field = new OneFromManyField<CodelistItem>(codelistItem, OneFromManyFieldName.Codelist2)
                {
                    Label = BusinessLayer.Documents.Orders.ReadOnlyOrderItem.Codelist2Label
                };
            }

            return field;
        }

        public override FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly)
        {
            FieldBase field = null;

            // With readOnly set, an editable item is shown the same way as a read-only one and its
            // possible values are never loaded. The label still comes from ReadOnlyOrderItem.
            if (readOnly)
            {
                CodelistItem codelistItem = GetCodelistItem(orderItem.BlEditableOrderItem.Codelist2Value);

                if (codelistItem != null)
                {
                    field = new OneFromManyField<CodelistItem>(codelistItem, OneFromManyFieldName.Codelist2)
                    {
                        Label = BusinessLayer.Documents.Orders.ReadOnlyOrderItem.Codelist2Label
                    };
                }
            }
            else
            {
                Ixritec.BusinessLayer.Codelists.CodelistItemCollection possibleValues = orderItem.BlEditableOrderItem.Codelist2PossibleValues;
                // Loading happens before the Count check. An empty list means no editable field
                // and a null result.
                possibleValues.LoadItems();

                if (possibleValues.Count > 0)
                {
                    // Unlike the order-level field, the setter goes in the third argument and the
                    // next two slots are null, so edits are applied synchronously to the item.
                    // Choices are fetched through the item's GetCodelist2PossibleValuesAsync.
                    field = new OneFromManyEditableField<CodelistItem>(
                        GetCodelistItem(orderItem.BlEditableOrderItem.Codelist2Value),
                        OneFromManyFieldName.Codelist2,
                        (val) => SetCodelistItem(orderItem, val),
                        null,
                        null,
                        orderItem.GetCodelist2PossibleValuesAsync)
                    {
                        Label = BusinessLayer.Documents.Orders.EditableOrderItem.Codelist2Label
                    };
                }

                return field;
            }

            return field;
        }

        public override async Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            // Always throws NotSupportedException. In this class, fields come only from the two
            // GetField overloads.
            throw new System.NotSupportedException();
        }

        private Ixritec.ApplicationLayer.Codelists.CodelistItem GetCodelistItem(Ixritec.BusinessLayer.Codelists.CodelistItem blCodelistItem)
        {
            Ixritec.ApplicationLayer.Codelists.CodelistItem codelistItem = null;
            if (blCodelistItem != null)
            {
                codelistItem = new Ixritec.ApplicationLayer.Codelists.CodelistItem(blCodelistItem);
            }

            return codelistItem;
        }

        private void SetCodelistItem(EditableOrderItem orderItem, Ixritec.ApplicationLayer.Codelists.CodelistItem codelistItem)
        {
            // The null-conditional operator turns a cleared selection into a null Codelist2Value
            // instead of throwing.
            orderItem.BlEditableOrderItem.Codelist2Value = codelistItem?.BlCodelistItem;
        }
    }
}
