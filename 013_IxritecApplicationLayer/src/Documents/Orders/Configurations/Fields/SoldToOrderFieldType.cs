/*
 * Builds the sold-to field of an order form, showing the order's one-time customer or, failing
 * that, the order's regular customer. The read-only path wraps that value directly. The editable
 * path, for draft orders, adds save callbacks and a search callback. Saving only stores a one-time
 * customer on the draft; choosing any other kind of customer clears it. The search returns at most
 * the order's own customer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>Order form field type for sold to</summary>
    internal class SoldToOrderFieldType : ConfigurationOrderFieldType
    {
        /// <summary>Initializes a new instance of the <see cref="SoldToOrderFieldType"/> class.</summary>
        internal SoldToOrderFieldType()
            : base("SoldTo")
        {
        }

        /// <summary>Gets the read only field.</summary>
        /// <param name="fieldIdParameter">The field id parameter.</param>
        /// <param name="order">The order.</param>
        /// <returns>Field</returns>
        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            // Unlike the ship-to field, a field is always returned here, possibly wrapping null
            // when no sold-to is known.
            return new OneFromManyField<ICustomerInfo>(GetCustomerInfo(order.BlOrder), OneFromManyFieldName.SoldTo);
        }

        /// <summary>Gets the editable field.</summary>
        /// <param name="fieldIdParameter">The field id parameter.</param>
        /// <param name="order">The order.</param>
        /// <returns>Field</returns>
        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            // Only an EditableOrderDraft can be edited; other orders make this cast throw.
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;

            return new OneFromManySearchEditableField<ICustomerInfo>(
                GetCustomerInfo(order.BlOrder),
                OneFromManyFieldName.SoldTo,
                OneFromManySearchFieldName.SoldTo,
                null, // GetSelectedValue
                value => orderDraft.SetOneTimeCustomer(value != null && value.Type == CustomerInfoType.OneTimeCustomer ? (OneTimeCustomer)value : null), // SaveSelectedValue
                async value => await SaveSoldTo(orderDraft, value), // SaveSelectedValueAsync
                async (search, startIndex, length) => await GetPossibleValues(order, search, startIndex, length)); // GetPossibleValuesAsync
        }

        private ICustomerInfo GetCustomerInfo(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            // Templates never carry a one-time customer, so the template selector yields null.
            Ixritec.BusinessLayer.Customers.ICustomerInfo oneTimeCustomer = this.GetOrderValue<Ixritec.BusinessLayer.Customers.OneTimeCustomer>(
                order,
                draft => draft.OneTimeCustomer,
                template => null,
                final => final.OneTimeCustomer);

            // Drafts and final orders fall back to their regular customer; a template or any other
            // order kind keeps null, and the method returns null.
            if (oneTimeCustomer == null)
            {
                if (order is Ixritec.BusinessLayer.Documents.Orders.OrderDraft)
                {
                    oneTimeCustomer = order.Customer;
                }
                else if (order is Ixritec.BusinessLayer.Documents.Orders.FinalOrder)
                {
                    oneTimeCustomer = order.Customer;
                }
            }

            CustomerInfoConverter converter = new CustomerInfoConverter(oneTimeCustomer);

            if (oneTimeCustomer == null)
            {
                return null;
            }
            else
            {
                return converter.ToAlCustomerInfo();
            }
        }

        private async Task<CollectionPresenter<ICustomerInfo>> GetPossibleValues(Order order, string searchText, int? startIndex, int? length)
        {
            List<ICustomerInfo> soldToList = new List<ICustomerInfo>(new List<ICustomerInfo>());
            // When the orders module is disabled, the search yields an empty list.
            if (ApplicationSessionContext.Instance.OneCodebaseModulesConfiguration.IsOrdersModuleEnabled)
            {
                var soldToCollection = new Ixritec.BusinessLayer.Customers.CustomerCollection();
                var soldToCollectionFilterBuilder = new Ixritec.BusinessLayer.Customers.CustomerCollectionFilterBuilder();

                // Blank or whitespace-only text adds no fulltext filter, so the load is
                // unfiltered.
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    soldToCollectionFilterBuilder.FilterCustomersUsingFulltext(searchText);
                }

                // Loading the customers and reading the order's customer run as scheduled work,
                // which is awaited before the list is returned.
                await CustomTaskScheduler.Schedule(() =>
                {
                    Customer orderCustomer = order.GetCustomer();

                    // The order's own customer is the only candidate: it is added once if any
                    // loaded item equals its internal id, so the list holds zero or one entry, and
                    // startIndex and length are not used.
                    if (soldToCollection.LoadItems(soldToCollectionFilterBuilder).Any(x => x.Equals(orderCustomer.CustomerInternalId)))
                    {
                        soldToList.Add(orderCustomer);
                    }
                });
            }

            return new CollectionPresenter<ICustomerInfo>(soldToList);
        }

        private async Task SaveSoldTo(EditableOrderDraft orderDraft, ICustomerInfo soldTo)
        {
            // Same rule as the synchronous save: anything but a one-time customer clears the
            // draft's one-time customer.
            await orderDraft.SetOneTimeCustomerAsync(soldTo != null && soldTo.Type == CustomerInfoType.OneTimeCustomer ? (OneTimeCustomer)soldTo : null);
        }
    }
}
