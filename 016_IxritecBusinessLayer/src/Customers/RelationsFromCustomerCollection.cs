/*
 * Loads, sorts and edits the relations that lead from one customer to other customers and to
 * contacts, as a collection keyed by CUSR_ID. The constructor gives the base collection a join
 * source, a where fragment and one shared parameter set, and the sort expression uses that set
 * too. Load reads a relation's IntType first, then builds a customer-to-customer or
 * customer-to-contact relation bound to the owning customer. Adds and deletes go through the base
 * InsertItem and DeleteItem.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers
{
  public class RelationsFromCustomerCollection :
    BusinessObjectCollection<int, RelationFromCustomer>
  {
    /// <summary>
    /// The joined Customer row is the related party (CUS_ID2), not the owner. The codelist join is
    /// outer, so a relation whose CUSR_Type has no codelist entry still loads, with null codelist
    /// columns. The CASE searches the customer-customer codelist for customer relations and the
    /// contact codelist for every other IntType.
    /// </summary>
    private const string DataSourceStatementCusRelationship =
    @"
         CusRelationship
         join Customer
              on Customer.CUS_ID = CusRelationship.CUS_ID2
         left outer join Codelist as CodelistRelationshipType
              on CodelistRelationshipType.CL_ID = (case when (CUSR_IntType = @customerCustomer) 
                                                     then @clIdTypeCustomerCustomer
                                                     else @clIdTypeCustomerContact
                                                   end)
             and CodelistRelationshipType.CL_KEY = CusRelationship.CUSR_Type";

    /// <summary>
    /// Keeps only the two IntTypes that Load can build; any other type would make Load throw
    /// RecordNotFoundException.
    /// </summary>
    private const string OnlyCustomerRelatedStatement =
    @" 
         AND CUS_ID1 = @cus_id 
         AND CUSR_IntType IN (@customerCustomer, @customerContact)";

    /// <summary>
    /// A null bound is open. Comparing with date() drops the time part, so a relation whose
    /// CUSR_ValidTill is today at 00:00 still passes at 15:00 today.
    /// </summary>
    private const string OnlyValidContactsStatement =
    @" 
         and (CusRelationship.CUSR_ValidFrom is null OR date(CusRelationship.CUSR_ValidFrom) <= date(@now))
         and (CusRelationship.CUSR_ValidTill is null OR date(CusRelationship.CUSR_ValidTill) >= date(@now))";

    /// <summary>
    /// Keeps a related customer in either of two cases. It shares a sales team with the user that
    /// the owning customer also belongs to, or it belongs to the user's default sales team. Either
    /// branch of the union satisfies exists.
    /// </summary>
    private const string DefaultSTRelated =
    @"
         and exists (select 1 
                       from CustomerST as CustomerSTContact 
                             join User_TabST
                               on User_tabST.ST_ID = CustomerSTContact.ST_ID
                              and User_tabST.Usr_id = @usr_id
                             join CustomerST as CustomerSTParent
                               on CustomerSTParent.ST_ID = CustomerSTContact.ST_ID
                              and CustomerSTParent.CUS_ID = @cus_id
                      where CustomerSTContact.CUS_ID = Customer.CUS_ID
                     union
                     select 1
                       from CustomerST
                      where CustomerST.CUS_ID = Customer.CUS_ID
                        AND CustomerST.ST_ID = @defaultSalesTeamId)";

    /// <summary>
    /// Looser variant: the related customer only has to share any sales team with the user.
    /// </summary>
    private const string AllUserSTsRelated =
   @"
         and exists (select 1 
                       from CustomerST as CustomerSTContact 
                             join User_TabST
                               on User_tabST.ST_ID = CustomerSTContact.ST_ID
                              and User_tabST.USR_ID = @usr_id
                      where CustomerSTContact.CUS_ID = Customer.CUS_ID)";

    internal RelationsFromCustomerCollection(Customer customer,
                                              Users.User user,
                                              bool onlyDefaultSt = true)
      : base("CusRelationship.CUSR_ID",
             DataSourceStatementCusRelationship,
              OnlyCustomerRelatedStatement + OnlyValidContactsStatement + (onlyDefaultSt? DefaultSTRelated: AllUserSTsRelated),
              new DbIntParameter("cus_id", customer.CustomerInternalId),
              new DbIntParameter("customerCustomer", (int)RelationType.CustomerCustomer),
              new DbIntParameter("customerContact", (int)RelationType.CustomerContact),
              new DbIntParameter("clIdTypeCustomerCustomer", (int)CodelistItemId.CustomerCustomerRelationship),
              new DbIntParameter("clIdTypeCustomerContact", (int)CodelistItemId.CustomerContactRelationship),
              new DbDateParameter("@now", CurrentDateTime.Instance.Get()),
              new DbIntParameter("usr_id", user.UserInternalId),
              new DbIntParameter("defaultSalesTeamId", user.DefaultSalesTeam.SalesTeamInternalId))
    {
      _customer = customer;
      // Customer relations sort by CUS_NAME. Contact relations sort by CUS_Name2 when CUS_NAME is
      // null, and otherwise by CUS_NAME then CUS_Name2 joined, so Smith and John give SmithJohn.
      // Ties fall to CL_TParam, then CUS_NAME4.
      SetItemsOrder(new SortingDescription(@"(case when (CUSR_IntType = @customerCustomer) 
                                           then Customer.CUS_NAME
                                           else (case when Customer.CUS_NAME is null
                                                      then Customer.CUS_Name2
                                                      else
                                                      coalesce(Customer.CUS_NAME, '') || coalesce(Customer.CUS_Name2, '') 
                                                      end)
                                         end)", SortingDirection.Ascending),
                    new SortingDescription("CodelistRelationshipType.CL_TParam", SortingDirection.Ascending),
                    new SortingDescription("Customer.CUS_NAME4", SortingDirection.Ascending));
    }

    public RelationFromCustomer GetRelationFromCustomer(int index)
    {
      return GetObjectAtIndex(index);
    }

    public RelationFromCustomer GetRelationFromCustomerByInternalId(int relationDromCustomerInternalId)
    {
      return GetObjectByInternalId(relationDromCustomerInternalId);
    }

    public CustomerContact CreateCustomerContact()
    {
      return new CustomerContact();
    }

    /// <summary>
    /// The new relation is bound to the owning customer and inserted before it is returned, so the
    /// caller fills in an object the collection already tracks.
    /// </summary>
    public CustomerToContactRelation AddContactRelation()
    {
      var newRelation = new CustomerToContactRelation(_customer);
      InsertItem(newRelation);
      return newRelation;
    }

    public CustomerToCustomerRelation AddCustomerRelation()
    {
      var newRelation = new CustomerToCustomerRelation(_customer);
      InsertItem(newRelation);
      return newRelation;
    }

    public void DeleteRelation(RelationFromCustomer relation)
    {
      relation.Delete();
      DeleteItem(relation);
    }

    /// <summary>
    /// DeleteContact is set first so the flag is already in place when Delete runs; the rest
    /// matches DeleteRelation.
    /// </summary>
    public void DeleteContactWithRelation(CustomerToContactRelation relationToContact)
    {
      relationToContact.DeleteContact = true;
      relationToContact.Delete();
      DeleteItem(relationToContact);
    }

    /// <summary>
    /// Hides rather than overrides the base LoadItems, so a call through a base-typed reference
    /// skips SetParametersForFilters. Filters are aimed at the related customer's Customer.CUS_ID.
    /// </summary>
    public new IEnumerable<int> LoadItems(RelationFromCustomerCollectionFilterBuilder filterBuilder)
    {
      filterBuilder.SetParametersForFilters("Customer.CUS_ID");
      return base.LoadItems(filterBuilder);
    }

    protected override RelationFromCustomer Load(int primaryKey)
    {
      return LoadRelationFromCustomer(primaryKey);
    }

    #region Private methods

    private const string RelationshipIntTypeStatement =
    @"
         select CusRelationship.CUSR_IntType as IntType
         from CusRelationship
         where CusRelationship.CUSR_ID = @primaryKey";

    private readonly Customer _customer;

    /// <summary>
    /// A missing row and an IntType other than the two known ones both end in
    /// RecordNotFoundException. A row of another type is therefore reported as not found.
    /// </summary>
    private RelationFromCustomer LoadRelationFromCustomer(int primaryKey)
    {
      RelationFromCustomer relationship;
      using (var dataReader =
        DatabaseContext.Current.Database.ExecuteQueryTopOne(RelationshipIntTypeStatement, true,
            new DbIntParameter("primaryKey", primaryKey)))
      {
        if (dataReader == null)
          throw new RecordNotFoundException();
        var isCustomerRelationship = dataReader.GetIntValue("IntType").Equals((int)RelationType.CustomerCustomer);
        var isContactRelationship = dataReader.GetIntValue("IntType").Equals((int)RelationType.CustomerContact);
        if (isCustomerRelationship)
        {
          relationship = new CustomerToCustomerRelation(primaryKey, _customer);
        }

        else if (isContactRelationship)
        {
          relationship = new CustomerToContactRelation(primaryKey, _customer);
        }

        else
          throw new RecordNotFoundException();
      }

      return relationship;
    }
    #endregion
  }
}
