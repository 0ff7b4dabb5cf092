/*
 * Builds the sixth-codelist field for one order line. A ReadOnlyOrderItem can only get a display
 * field, while an EditableOrderItem gets a display field or an editable picker according to the
 * readOnly flag. GetCodelistItem wraps business-layer codelist items for display, and
 * SetCodelistItem writes a chosen item back onto the business-layer order item. The asynchronous
 * overload is not supported.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    internal class Codelist6OrderItemFieldType : ConfigurationOrderItemFieldType
    {
        internal Codelist6OrderItemFieldType()
            : base("Codelist6")
        {
        }

        public override FieldBase GetField(
            string fieldIdParameter,
            ReadOnlyOrderItem orderItem)
        {
            OneFromManyField<CodelistItem> field = null;

            // A missing value returns null, so the line gets no field.
            CodelistItem codelist6Value = GetCodelistItem(orderItem.BlIReadOnlyOrderItem.Codelist6Value);

            if (codelist6Value != null)
            {
                field = new OneFromManyField<CodelistItem>(codelist6Value, OneFromManyFieldName.Codelist6);
                field.Label = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem.Codelist6Label;
            }

            return field;
        }

        public override FieldBase GetField(
            string fieldIdParameter,
            EditableOrderItem orderItem,
            bool readOnly)
        {
            FieldBase field = null;

            // A readOnly request on an editable line gives the same display field as a read-only
            // line, with its value read from BlEditableOrderItem.
            if (readOnly)
            {
                CodelistItem codelist6Value = GetCodelistItem(orderItem.BlEditableOrderItem.Codelist6Value);

                if (codelist6Value != null)
                {
                    field = new OneFromManyField<CodelistItem>(codelist6Value, OneFromManyFieldName.Codelist6);
                    field.Label = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem.Codelist6Label;
                }
            }
            else
            {
                var possibleValues = orderItem.BlEditableOrderItem.Codelist6PossibleValues;
                // Items are loaded before the count is read; zero possible values means a null
                // result instead of an empty picker.
                possibleValues.LoadItems();

                if (possibleValues.Count > 0)
                {
                    // Selection changes reach the business-layer item through SetCodelistItem, and
                    // the two slots after the setter stay null.
                    field = new OneFromManyEditableField<CodelistItem>(
                        GetCodelistItem(orderItem.BlEditableOrderItem.Codelist6Value),
                        OneFromManyFieldName.Codelist6,
                        (CodelistItem val) => { SetCodelistItem(orderItem, val); },
                        null,
                        null,
                        orderItem.GetCodelist6PossibleValuesAsync);

                    field.Label = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem.Codelist6Label;
                }
            }

            return field;
        }

        public override async Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            // Always throws NotSupportedException; only the synchronous GetField overloads produce
            // a field.
            throw new NotSupportedException();
        }

        private CodelistItem GetCodelistItem(Ixritec.BusinessLayer.Codelists.CodelistItem blCodelistItem)
        {
            CodelistItem codelistItem = null;

            if (blCodelistItem != null)
            {
                codelistItem = new CodelistItem(blCodelistItem);
            }

            return codelistItem;
        }

        private void SetCodelistItem(EditableOrderItem orderItem, CodelistItem codelistItem)
        {
            // A null selection clears the business-layer value; any other selection stores its
            // BlCodelistItem.
            orderItem.BlEditableOrderItem.Codelist6Value = codelistItem != null ? codelistItem.BlCodelistItem : (Ixritec.BusinessLayer.Codelists.CodelistItem)null;
        }
    }
}
