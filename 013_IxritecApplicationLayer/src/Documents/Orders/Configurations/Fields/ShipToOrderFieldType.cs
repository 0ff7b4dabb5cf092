/*
 * Builds the ship-to field of an order form: either a read-only display of the order's current
 * ship-to customer, or an editable search field for draft orders. Both paths read the current
 * value through GetCustomerInfo, which picks the ship-to of the draft, template or final order and
 * converts it to the application-layer customer shape. The editable field writes selections back
 * to the draft, either synchronously or asynchronously. It fills its candidate list from
 * GetPossibleValues, which asks the draft for the allowed ship-to partners.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>Order form field type for ship to customer</summary>
    internal class ShipToOrderFieldType : ConfigurationOrderFieldType
    {
        /// <summary>Initializes a new instance of the <see cref="ShipToOrderFieldType"/> class.</summary>
        internal ShipToOrderFieldType()
            : base("ShipTo")
        {
        }

        /// <summary>Gets the read only field.</summary>
        /// <param name="fieldIdParameter">The field id parameter.</param>
        /// <param name="order">The order.</param>
        /// <returns>Field</returns>
        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            OneFromManyField<ICustomerInfo> field = null;
            ICustomerInfo shipTo = GetCustomerInfo(order.BlOrder);

            // No field is produced when the order has no ship-to, so callers get null rather than
            // an empty field.
            if (shipTo != null)
            {
                field = new OneFromManyField<ICustomerInfo>(shipTo, OneFromManyFieldName.ShipTo);
            }

            return field;
        }

        /// <summary>Gets the editable field.</summary>
        /// <param name="fieldIdParameter">The field id parameter.</param>
        /// <param name="order">The order.</param>
        /// <returns>Field</returns>
        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            // Editing requires an EditableOrderDraft; any other order type makes this cast throw.
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;

            return new OneFromManySearchEditableField<ICustomerInfo>(
                GetCustomerInfo(order.BlOrder),
                OneFromManyFieldName.ShipTo,
                OneFromManySearchFieldName.ShipTo,
                null, // GetSelectedValue
                shipTo => orderDraft.SetShipTo(shipTo), // SaveSelectedValue
                orderDraft.SetShipToAsync, // SaveSelectedValueAsync
                (searchText, startIndex, length) => GetPossibleValues(orderDraft, searchText, startIndex, length)); // GetPossibleValuesAsync
        }

        private ICustomerInfo GetCustomerInfo(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            // One selector is passed per order kind, and GetOrderValue decides which one applies
            // to the given order.
            CustomerInfoConverter converter = new CustomerInfoConverter(this.GetOrderValue(
                order,
                draft => draft.ShipTo,
                template => template.ShipTo,
                final => final.ShipTo));

            return converter.ToAlCustomerInfo();
        }

        private async Task<CollectionPresenter<ICustomerInfo>> GetPossibleValues(EditableOrderDraft orderDraft, string searchText, int? startIndex, int? length)
        {
            var possibleShipTos = await orderDraft.GetAvailableShipToPartnersAsync(searchText);
            // Missing paging values mean the whole result: with no start, no length and 25
            // matching partners, customers 0 through 24 are loaded.
            var customers = await possibleShipTos.GetCustomersAsync(startIndex ?? default, length ?? possibleShipTos.Count);
            // Each Customer is projected to ICustomerInfo so it fits the presenter's element type.
            return new CollectionPresenter<ICustomerInfo>(customers.Select<Customer, ICustomerInfo>(p => p).ToList());
        }
    }
}
