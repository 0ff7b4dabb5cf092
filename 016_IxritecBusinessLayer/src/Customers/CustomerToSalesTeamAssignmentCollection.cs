/*
 * Holds the sales-team assignment entries of one customer modification request, keyed by sales
 * team id. The base class selects only the teams the given user belongs to (the join on
 * User_tabST) and only this request's rows, and it loads each item through the repository. Adding
 * merges by sales team: an existing entry for the same team is replaced in place and keeps its
 * modification id, otherwise the new entry is inserted. Adding and removing both require every
 * item to be loaded first; otherwise they throw InvalidOperationException.
 */
using Ixritec.BusinessLayer.Customers.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;
using System;
using System.Linq;

namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerToSalesTeamAssignmentCollection : BusinessObjectCollection<int, CustomerToSalesTeamAssignment>
    {
        private readonly CustomerModificationRequest _customerModificationRequest;
        private readonly Lazy<CustomerModificationRepository> _customerModificationRepository;
        private readonly Lazy<CustomerModificationFactory> _customerModificationFactory;
        private readonly Customer _customer;
        /// <summary>
        /// Filter appended to the base query so that only rows of this request are listed.
        /// </summary>
        private const string OnlyCustomerModificationRequestStatement =
        @"
         and CustomerModificationRequestSTAssignment.CMR_ID = @cmrId";
        /// <summary>
        /// The inner join hides assignments for sales teams that the user is not a member of.
        /// </summary>
        private const string DataSourceStatement =
        @"
         CustomerModificationRequestSTAssignment 
           join User_tabST
              on User_tabST.ST_ID = CustomerModificationRequestSTAssignment.ST_ID
             and User_tabST.USR_ID = @usrId";

        /// <summary>
        /// ST_ID is the key column, so GetCustomerModification and Load take a sales team id.
        /// </summary>
        internal CustomerToSalesTeamAssignmentCollection(CustomerModificationRequest customerModificationRequest, User user)
            : base (
                "CustomerModificationRequestSTAssignment.ST_ID",
                CustomerToSalesTeamAssignmentCollection.DataSourceStatement,
                CustomerToSalesTeamAssignmentCollection.OnlyCustomerModificationRequestStatement,
                    new DbIntParameter("cmrId", customerModificationRequest.CustomerModificationRequestInternalId),
                    new DbIntParameter("usrId", user.UserInternalId))
        {
            this._customerModificationRequest = customerModificationRequest;
            this._customer = customerModificationRequest.Customer;
            // Repository and factory are created only when an item is loaded or added.
            this._customerModificationRepository = new Lazy<CustomerModificationRepository>(() => new CustomerModificationRepository());
            this._customerModificationFactory = new Lazy<CustomerModificationFactory>(() => new CustomerModificationFactory(user));
        }

        /// <summary>
        /// True only when the collection is loaded and every item has been materialised, so a scan
        /// of GetLoadedItems sees all entries.
        /// </summary>
        internal bool IsDataLoaded
        {
            get
            {
                return this.IsLoaded && this.Count == this.GetLoadedItems().Count();
            }
        }

        public CustomerModification GetCustomerModification(int salesTeamId)
        {
            return GetObjectByInternalId(salesTeamId);
        }

        public CustomerModification GetCustomerModificationAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// The factory builds the entry, and AddCustomerField then merges it into the collection by
        /// sales team.
        /// </summary>
        public CustomerToSalesTeamAssignment AddCustomerToSalesTeamAssignment(SalesTeam salesTeam, bool assigned)
        {
            CustomerToSalesTeamAssignment customerToSalesTeamAssignment = 
                this._customerModificationFactory.Value.CreateCustomerModificationWithNewValue(
                    this._customer, 
                    CustomerField.SalesTeamAssignment, 
                    salesTeam,
                    assigned);
            
            AddCustomerField(customerToSalesTeamAssignment);
            return customerToSalesTeamAssignment;
        }

        /// <summary>
        /// An item that is not among the loaded items is ignored without an error.
        /// </summary>
        public void RemoveCustomerToSalesTeamAssignment(CustomerToSalesTeamAssignment customerToSalesTeamAssignment)
        {
            ThrowIfDataNotLoaded();
            if (GetLoadedItems().Contains(customerToSalesTeamAssignment))
            {
                DeleteItem(customerToSalesTeamAssignment);
            }
        }

        /// <summary>
        /// The request must already have an id, because .Value is read on it.
        /// </summary>
        protected override CustomerToSalesTeamAssignment Load(int pimaryKey)
        {
            return this._customerModificationRepository.Value.GetCustomerToSalesTeamAssignment(this._customerModificationRequest.CustomerModificationRequestInternalId.Value, pimaryKey);
        }

        /// <summary>
        /// Scans the loaded items in order, counting up until it finds an item with the same field
        /// and sales team id. For example, if team 7 is the third item, index ends at 2, and the
        /// new entry replaces it there and takes over the old CustomerModificationInternalId.
        /// </summary>
        private void AddCustomerField(CustomerToSalesTeamAssignment customerToSalesTeamAssignment)
        {
            ThrowIfDataNotLoaded();
            CustomerModification oldCustomerModification = null;
            int index = 0;

            foreach (var customerModification in GetLoadedItems())
            {
                if ((customerToSalesTeamAssignment is CustomerToSalesTeamAssignment) &&
                    (customerToSalesTeamAssignment.ModifiedField == customerModification.ModifiedField) &&
                    (customerToSalesTeamAssignment.SalesTeam.SalesTeamInternalId == customerModification.SalesTeam.SalesTeamInternalId))
                {
                    oldCustomerModification = customerModification;
                    break;
                }
                index++;
            }

            if (oldCustomerModification != null)
            {
                customerToSalesTeamAssignment.CustomerModificationInternalId = oldCustomerModification.CustomerModificationInternalId;
                ReplaceItem(customerToSalesTeamAssignment, index);
            }
            else
            {
                // No entry exists yet for this team, so the new entry is added.
                InsertItem(customerToSalesTeamAssignment);
            }
        }

        /// <summary>
        /// Guards every mutation, so that replacing and removing work against the full list and not
        /// a partial one.
        /// </summary>
        private void ThrowIfDataNotLoaded()
        {
            if (!IsDataLoaded)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
