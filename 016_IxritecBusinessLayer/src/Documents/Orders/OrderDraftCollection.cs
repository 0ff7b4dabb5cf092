/*
 * Loads the draft orders a user may see for one customer, newest change first. The constructor
 * joins six SQL condition fragments into one filter, binds their parameters once, and passes both
 * to the base collection with the key column and table name. The current date is read at that
 * moment and is not refreshed later. Callers can narrow the list with a filter builder passed to
 * LoadItems, and can fetch drafts by key or by position. Each key becomes an OrderDraft tied to
 * the customer given at construction.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents.Orders
{
  public class OrderDraftCollection : BusinessObjectCollection<int, OrderDraft>
  {
    /// <summary>
    /// Kept so that every draft built in Load belongs to the customer this collection was created
    /// for.
    /// </summary>
    private readonly Customer _customer;

    internal OrderDraftCollection(Customer customer, User user)
      : base("ORD_TID", "Order_tab", OnlyOrderStatement + OnlyStatusOrderIsDraftStatement + OnlyCustomerStatement + OrderDraftOnlyMultiStStatement + OnlyOrderTypeForCustomerGroupStatement + OnlyOrderDraftNotAssignetToRoute,
        new DbParameter[]
        {
          new DbStringParameter("orderIntType", "Order"),
          new DbStringParameter("ordStatus", OrderDraft.StatusIdentifier),
          new DbIntParameter("customerId", customer.CustomerInternalId),
          new DbIntParameter("usrId", user.UserInternalId),
          new DbIntParameter("orderTypeClId", (int)CodelistItemId.OrderType),
          new DbDateParameter("date", CurrentDateTime.Instance.Get())
        })
    {
      _customer = customer;

      // Sorts by last change with the newest first; the SQL datetime call with 'localtime'
      // converts the stored value before ordering.
      SetItemsOrder(new SortingDescription("datetime(Order_tab.ORD_LastChange,'localtime')", SortingDirection.Descending));
    }

    private const string OnlyOrderStatement = @" AND
         Order_tab.ORD_IntType = @orderIntType ";

    private const string OnlyStatusOrderIsDraftStatement = @"
         and Order_tab.ORD_Status = @ordStatus";

    /// <summary>
    /// Matches drafts of this customer and also drafts that have no customer at all.
    /// </summary>
    private const string OnlyCustomerStatement = @"
         and (   (Order_tab.CUS_ID = @customerId)
              or (Order_tab.CUS_ID is null))";

    /// <summary>
    /// Keeps only drafts whose ST_ID is linked both to the customer in CustomerST and to the user
    /// in User_TabST.
    /// </summary>
    private const string OrderDraftOnlyMultiStStatement = @"
         and Order_tab.ST_ID in (select CustomerST.ST_ID from CustomerST
                                     join User_TabST
                                       on User_TabST.ST_ID = CustomerST.ST_ID
                                          and User_TabST.Usr_id = @usrId   
                                            and CustomerST.Cus_ID = @customerId)";

    private const string OnlyOrderTypeForCustomerGroupStatement = @"
         and (  (not exists (select 1 
                           from DocumentTypeConfiguration 
                          where DocumentTypeConfiguration.CL_ID = @orderTypeClId
                            and DocumentTypeConfiguration.CL_Key = Order_tab.ORD_Type))
             or (exists (select 1 
                           from DocumentTypeConfiguration 
                                join CusGroup
                                  on CusGroup.GRP_ID = DocumentTypeConfiguration.GRP_IDCus_AllowCreate
                                 and CusGroup.CUS_ID = @customerId
                                join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                          where DocumentTypeConfiguration.CL_ID = @orderTypeClId
                            and DocumentTypeConfiguration.CL_Key = Order_tab.ORD_Type
                            and Coalesce(date(GroupDefinition.GRP_From), date(@date)) <= date(@date) 
                            and Coalesce(date(GroupDefinition.GRP_Till), date(@date)) >= date(@date)))
            or (exists (select 1 
                           from DocumentTypeConfiguration 
                          where DocumentTypeConfiguration.CL_ID = @orderTypeClId
                            and DocumentTypeConfiguration.CL_Key = Order_tab.ORD_Type
                              and DocumentTypeConfiguration.GRP_IDCus_AllowCreate is null))
             )";

    /// <remarks>Zakázat vkládat do výpisu pokud je draft přidělen do trasy.</remarks>
    private const string OnlyOrderDraftNotAssignetToRoute = @"
         and Order_tab.ROU_ID is NULL
         and Order_tab.GRP_IDRoute is NULL";

    public OrderDraft GetOrderDraft(int orderInternalId)
    {
      return GetObjectByInternalId(orderInternalId);
    }

    public OrderDraft GetOrderDraftAtIndex(int index)
    {
      return GetObjectAtIndex(index);
    }

    public IEnumerable<int> LoadItems(OrderDraftCollectionFilterBuilder finalOrderFilter)
    {
      return base.LoadItems(finalOrderFilter);
    }

    protected override OrderDraft Load(int primaryKey)
    {
      return new OrderDraft(_customer, primaryKey, isCreatedFromFinal: false);
    }
  }
}
