namespace Ixritec.BusinessLayer.Customers
{
    using System.Collections.Generic;
    using Infrastructure;
    using Infrastructure.Database.AdditionalObjects.Tables;
    using Infrastructure.Database.DbWrappers;
    using Users;

    /// <summary>
    /// Collection of customer contact (person).
    /// </summary>
    public class CustomerContactCollection : BusinessObjectCollection<int, CustomerContact>
    {
        /// <summary>
        /// Limits the collection to Customer rows of internal type 2, the type written by
        /// CustomerContact.Insert.
        /// </summary>
        private const string OnlyCustomerContactsStatement =
            @"
         and Customer.CUS_INTTYPE = @customerIntType";

        /// <summary>
        /// Keeps only persons linked to the user's first sales team, ordered by UST_SEQNO and then
        /// ST_ID.
        /// </summary>
        private const string DefaultSTRelated = @"
         and exists (select 1
                       from CustomerST
                      where CustomerST.CUS_ID = Customer.CUS_ID
                        AND CustomerST.ST_ID in (
      select SalesTeam.ST_ID 
      from User_tabST 
           join SalesTeam 
             on User_tabST.ST_ID = SalesTeam.ST_ID 
      where User_tabST.USR_ID = @usr_id 
      order by UST_SEQNO asc, SalesTeam.ST_ID asc limit 1))";

        /// <summary>
        /// Keeps persons linked to any sales team of the user.
        /// </summary>
        private const string AllUserSTsRelated = @"
         and exists (select 1 
                       from CustomerST as CustomerSTContact 
                             join User_TabST
                               on User_tabST.ST_ID = CustomerSTContact.ST_ID
                              and User_tabST.USR_ID = @usr_id
                      where CustomerSTContact.CUS_ID = Customer.CUS_ID)";

        private readonly User _user;
        private readonly bool _onlyDefaultSt;

        /// <summary>
        /// The same usr_id parameter serves both sales team filters, chosen by onlyDefaultSt.
        /// </summary>
        internal CustomerContactCollection(User user, bool onlyDefaultSt = true)
            : base(
                "Customer.CUS_ID",
                "Customer",
                OnlyCustomerContactsStatement + (onlyDefaultSt == true ? DefaultSTRelated : AllUserSTsRelated),
                new DbIntParameter("customerIntType", 2),
                new DbIntParameter("usr_id", user.UserInternalId))
        {
            _user = user;
            _onlyDefaultSt = onlyDefaultSt;
        }

        /// <summary>
        /// Gets the customer contact with the specified index.
        /// </summary>
        /// <param name="index">Customer contact index.</param>
        /// <returns>Instance of customer contact.</returns>
        public CustomerContact GetContact(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Gets the customer contact with the specidied internal id.
        /// </summary>
        /// <param name="customerContactInternalId">Customer contact internal id.</param>
        /// <returns>Instance of customer contact.</returns>
        public CustomerContact GetContactByInternalId(int customerContactInternalId)
        {
            return GetObjectByInternalId(customerContactInternalId);
        }

        /// <summary>
        /// Loads a list of customer contact (person) objects based on the provided filter and sorting description
        /// </summary>
        /// <param name="filterBuilder">Filter to use when getting the records</param>
        /// <param name="sortings">Sorting description that has to be used.</param>
        /// <returns>List of item internal ids.</returns>
        public IEnumerable<int> LoadItems(CustomerContactCollectionFilterBuilder filterBuilder, params CustomerContactSorting[] sortings)
        {
            // The full-text filter is added here, when items are loaded, because it needs the
            // primary key column name.
            filterBuilder.SetParametersForFilters("Customer.CUS_ID");
            var orderings = new List<SortingDescription>();
            foreach (var sorting in sortings)
            {
                if (sorting == CustomerContactSorting.NameAscending)
                {
                    orderings.Add(new SortingDescription("CUS_Name2", SortingDirection.Ascending));
                }
                else if (sorting == CustomerContactSorting.NameDescending)
                {
                    // The "is null" term in the descending sorts places null names last; the
                    // ascending name and title sorts have no such term.
                    orderings.Add(new SortingDescription("CUS_Name2 is null, CUS_Name2", SortingDirection.Descending));
                }
                else if (sorting == CustomerContactSorting.SurnameAscending)
                {
                    // Surname sorts ignore letter case; name and title sorts do not.
                    orderings.Add(new SortingDescription("CUS_Name is null, CUS_Name collate NOCASE", SortingDirection.Ascending));
                }
                else if (sorting == CustomerContactSorting.SurnameDescending)
                {
                    orderings.Add(new SortingDescription("CUS_Name is null, CUS_Name collate NOCASE", SortingDirection.Descending));
                }
                else if (sorting == CustomerContactSorting.TitleAscending)
                {
                    orderings.Add(new SortingDescription("CUS_Name4", SortingDirection.Ascending));
                }
                else if (sorting == CustomerContactSorting.TitleDescending)
                {
                    orderings.Add(new SortingDescription("CUS_Name4 is null, CUS_Name4", SortingDirection.Descending));
                }
                else if (sorting == CustomerContactSorting.TelephoneAscending)
                {
                    // The phone shown for a person is the one on its default CusContact row.
                    orderings.Add(new SortingDescription("(select CusContact.CUSC_Phone from CusContact where CusContact.CUS_ID = Customer.CUS_ID and CusContact.CUSC_Default = 1)", SortingDirection.Ascending));
                }
            }

            // Sortings are applied in the order given; values that match no case are skipped.
            this.SetItemsOrder(orderings);

            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Add a new customer contact.
        /// An internal id will not have been set until the record is first saved to the database
        /// </summary>
        /// <returns>Instance of customer contact.</returns>
        public CustomerContact AddNewContact()
        {
            var newContact = new CustomerContact();
            InsertItem(newContact);
            return newContact;
        }

        /// <summary>
        /// Deletes the customer contact.
        /// </summary>
        /// <param name="customerContact">Customer contact to be deleted.</param>
        public void DeleteContact(CustomerContact customerContact)
        {
            // The rows are deleted from the database before the item is removed from the
            // collection.
            customerContact.Delete();
            DeleteItem(customerContact);
        }

        /// <summary>
        /// Clones the current object collection
        /// </summary>
        /// <returns>A new object collection</returns>
        public CustomerContactCollection Clone()
        {
            // The copy keeps the user and the sales team mode but no loaded items.
            return new CustomerContactCollection(_user, _onlyDefaultSt);
        }

        /// <summary>
        /// Loads the individual customer contact.
        /// </summary>
        /// <param name="primaryKey">Customer contact primary key.</param>
        /// <returns>Instance of customer contact.</returns>
        protected override CustomerContact Load(int primaryKey)
        {
            return new CustomerContact(primaryKey);
        }
    }
}
