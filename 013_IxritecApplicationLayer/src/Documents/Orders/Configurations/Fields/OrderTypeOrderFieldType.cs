/*
 * Shows the order's type as a read-only pick-list field, wrapping the business-layer code list
 * item in the application-layer CodelistItem. IsReadOnlyField returns true and GetEditableField
 * throws NotSupportedException, so only the read-only path works.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    using System;

    using Codelists;
    using Core.Fields;

    /// <summary>
    /// Exposes the order type as a read-only field; the type is chosen when the order is created.
    /// </summary>
    internal class OrderTypeOrderFieldType : ConfigurationOrderFieldType
    {
        internal OrderTypeOrderFieldType()
            : base("OrderType")
        {
        }

        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            OneFromManyField<CodelistItem> field = null;

            // One selector is given per order kind, and each reads that kind's Type property.
            BusinessLayer.Codelists.CodelistItem type = GetOrderValue(order.BlOrder,
                                                                      draft => draft.Type,
                                                                      template => template.Type,
                                                                      final => final.Type);
            // A missing type gives no field rather than an empty one.
            if (type != null)
            {
                field = new OneFromManyField<CodelistItem>(new CodelistItem(type), OneFromManyFieldName.OrderType);
            }

            return field;
        }

        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            throw new NotSupportedException();
        }

        protected override bool IsReadOnlyField(Order order)
        {
            return true;
        }
    }
}
