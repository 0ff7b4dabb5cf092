/*
 * Represents an official booking sheet definition for a given customer and user. It gives access
 * to its product groups and lets a user start a new order from it. The product group collection is
 * built on first access, with this definition as its owner.
 */
using System;

using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public class OfficialBookingSheetDefinition : BookingSheetDefinition
    {
        private readonly Customer _customer;
        private readonly User _user;
        private readonly Lazy<OfficialBookingSheetProductGroupCollection> _officialBookingSheetProductGroups;
        private bool? _someProductsRemovedBasedOnEmptyDeliveryDates = null;

        public OfficialBookingSheetProductGroupCollection OfficialBookingSheetProductGroups
        {
            get
            {
                return _officialBookingSheetProductGroups.Value;
            }
        }

        internal OfficialBookingSheetDefinition(int primaryKey, Customer customer, User user)
            : base(primaryKey, customer, user)
        {
            _customer = customer;
            _user = user;
            _officialBookingSheetProductGroups = new Lazy<OfficialBookingSheetProductGroupCollection>(
                    () =>
                    {
                        return new OfficialBookingSheetProductGroupCollection(this);
                    });
        }

        /// <summary>
        /// A null user marks a read-only context, where no order can be created; otherwise each
        /// call builds a new OfficialBookingSheetOrder for this definition, customer and user.
        /// </summary>
        public OfficialBookingSheetOrder Create()
        {
            if (_user == null)
            {
                throw new InvalidOperationException("Can not create booking sheet order in read only context!");
            }

            Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrder order = new OfficialBookingSheetOrder(this, _customer, _user);

            return order;
        }

    }
}
