using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>Order form field type for payer customer</summary>
    internal class PayerOrderFieldType : ConfigurationOrderFieldType
    {
        /// <summary>Initializes a new instance of the <see cref="PayerOrderFieldType"/> class.</summary>
        internal PayerOrderFieldType()
            : base("Payer")
        {
        }

        /// <summary>Gets the read only field.</summary>
        /// <param name="fieldIdParameter">The field id parameter.</param>
        /// <param name="order">The order.</param>
        /// <returns>Field</returns>
        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            // The read-only field stays null when the order has no payer partner, so no payer
            // field is produced in that case.
            OneFromManyField<ICustomerInfo> field = null;
            ICustomerInfo payer = GetCustomerInfo(order.BlOrder);

            if (payer != null)
            {
                field = new OneFromManyField<ICustomerInfo>(payer, OneFromManyFieldName.Payer);
            }

            return field;
        }

        /// <summary>Gets the editable field.</summary>
        /// <param name="fieldIdParameter">The field id parameter.</param>
        /// <param name="order">The order.</param>
        /// <returns>Field</returns>
        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            // The editable field is only requested for editable drafts; any other order type makes
            // this cast throw.
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;

            return new OneFromManySearchEditableField<ICustomerInfo>(
                GetCustomerInfo(order.BlOrder),
                OneFromManyFieldName.Payer,
                OneFromManySearchFieldName.Payer,
                null, // GetSelectedValue
                payer => orderDraft.SetPayer(payer), // SaveSelectedValue
                orderDraft.SetPayerAsync, // SaveSelectedValueAsync
                (searchText, startIndex, length) => GetPossibleValues(orderDraft, searchText, startIndex, length)); // GetPossibleValuesAsync
        }

        private ICustomerInfo GetCustomerInfo(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            // Drafts, templates and final orders each keep the payer partner on their own
            // property, so one selector is given per kind.
            CustomerInfoConverter converter = new CustomerInfoConverter(this.GetOrderValue(
                order,
                draft => draft.Payer,
                template => template.Payer,
                final => final.Payer));

            return converter.ToAlCustomerInfo();
        }

        private async Task<CollectionPresenter<ICustomerInfo>> GetPossibleValues(EditableOrderDraft orderDraft, string searchText, int? startIndex, int? length)
        {
            var possiblePayers = await orderDraft.GetAvailablePayerPartnersAsync(searchText);
            // A missing start index begins at the first partner and a missing length takes every
            // matching partner.
            var customers = await possiblePayers.GetCustomersAsync(startIndex ?? default, length ?? possiblePayers.Count);
            // The select only upcasts each customer so the presenter can hold the interface type.
            return new CollectionPresenter<ICustomerInfo>(customers.Select<Customer, ICustomerInfo>(p => p).ToList());
        }
    }
}
