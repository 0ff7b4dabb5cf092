/*
 * Exposes an order's external id as a read-only text field, choosing the value through
 * GetOrderValue for drafts, templates or final orders.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    using System;

    using Core.Fields;

    internal class ExternalIdOrderFieldType : ConfigurationOrderFieldType
    {
        internal ExternalIdOrderFieldType()
            : base("ExternalId")
        {
        }

        /// <summary>
        /// Returns null instead of a field when the external id is null or empty.
        /// </summary>
        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            TextField field = null;

            string externalId = GetExternalId(order.BlOrder);
            if (!string.IsNullOrEmpty(externalId))
            {
                field = new TextField(externalId, TextFieldName.ExternalId);
            }

            return field;
        }

        /// <summary>
        /// There is no editable form of this field.
        /// </summary>
        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reports the field as read-only for every order.
        /// </summary>
        protected override bool IsReadOnlyField(Order order)
        {
            return true;
        }

        private string GetExternalId(BusinessLayer.Documents.Orders.Order order)
        {
            return GetOrderValue(order,
                                 draft => draft.ExternalId,
                                 template => template.ExternalId,
                                 final => final.ExternalId);
        }
    }
}
