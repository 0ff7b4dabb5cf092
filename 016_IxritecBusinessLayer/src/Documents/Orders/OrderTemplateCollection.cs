/*
 * Lists the order templates a given customer and user may use. The constructor chains SQL filter
 * fragments over Order_tab, keyed by ORD_TID, and binds their parameters once. The items are
 * sorted by template name in ascending order. Load builds each item as an OrderTemplate without a
 * parent cost center, and the public read methods delegate to the base collection's lookups by id
 * and by index.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents.Orders
{
   public class OrderTemplateCollection : BusinessObjectCollection<int, OrderTemplate>
   {
      #region Statements

      /// <summary>
      /// Every fragment starts with AND so that the fragments can be concatenated in any order.
      /// </summary>
      private const string OnlyOrderStatement = @" AND
         Order_tab.ORD_IntType = 'Order'";

      private const string OnlyStatusOrderIsTemplateDraftStatement = @"
         and Order_tab.ORD_Status = @ordStatus";

      /// <summary>
      /// A template matches when its customer is the given customer or one of that customer's
      /// ancestors within the template's sales team. This holds when the given customer's
      /// CST_IDPath starts with the candidate's path; for example, "1/5/9" starts with "1/5".
      /// Templates with no customer match every customer.
      /// </summary>
      private const string OnlyCustomerStatement = @"
         and (   (Order_tab.CUS_ID in (select CustomerHieST.CUS_ID 
                                         from Customer as CustomerHie 
                                              join CustomerST as CustomerHieST  
                                                on CustomerHieST.CUS_ID = CustomerHie.CUS_ID
                                               and CustomerHieST.ST_ID = Order_tab.ST_ID
                                        where (select OrderCustomerST.CST_IDPath 
                                                 from CustomerST as OrderCustomerST 
                                                where OrderCustomerST.CUS_ID = @cusId
                                                  and OrderCustomerST.ST_ID = Order_tab.ST_ID) like (CustomerHieST.CST_IDPath || '%') 
                                       ))
              or (Order_tab.CUS_ID is null))";

      /// <summary>
      /// The template's sales team must be one that both the customer and the user belong to.
      /// </summary>
      private const string OrderTemplateOnlyMultiStStatement = @"
         and Order_tab.ST_ID in (select CustomerST.ST_ID from CustomerST
                                     join User_TabST
                                       on User_TabST.ST_ID = CustomerST.ST_ID
                                          and User_TabST.Usr_id = @usrId   
                                            and CustomerST.Cus_ID = @cusId)";

      /// <summary>
      /// The template's customer group must contain the customer and be active on the bound date; a
      /// null GRP_From or GRP_Till leaves that side open. Templates without a group always pass.
      /// </summary>
      private const string OnlyCustomerGroupStatement = @"
         and (   (Order_tab.GRP_IDCus in (select CusGroup.GRP_ID       
                                            from CusGroup
                                            join GroupDefinition 
                                              on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                           where CusGroup.CUS_ID = @cusId
                                             and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeBs)) <= date(@currentDateTimeBs) 
                                             and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeBs)) >= date(@currentDateTimeBs)))
              or (Order_tab.GRP_IDCus is NULL))";

      /// <summary>
      /// This applies the same rule as the customer-group filter, but to the user's groups via
      /// GRP_IDUsr.
      /// </summary>
      private const string OnlyUserGroupStatement = @"
         and (   (Order_tab.GRP_IDUsr in (select UserGroup.GRP_ID       
                                            from UserGroup
                                            join GroupDefinition 
                                              on GroupDefinition.GRP_ID = UserGroup.GRP_ID
                                           where UserGroup.USR_ID = @usrId
                                             and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeBs)) <= date(@currentDateTimeBs) 
                                             and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeBs)) >= date(@currentDateTimeBs)))
              or (Order_tab.GRP_IDUsr is NULL))";

      /// <summary>
      /// The template's order type passes in three cases: it has no DocumentTypeConfiguration rows,
      /// a row allows creation for an active group the customer belongs to, or a row has no
      /// creating group at all.
      /// </summary>
      private const string OnlyOrderTypeForCustomerGroupStatement = @"
         and (  (not exists (select 1 
                           from DocumentTypeConfiguration 
                          where DocumentTypeConfiguration.CL_ID = @orderTypeClId
                            and DocumentTypeConfiguration.CL_Key = Order_tab.ORD_Type))
             or (exists (select 1 
                           from DocumentTypeConfiguration 
                                join CusGroup
                                  on CusGroup.GRP_ID = DocumentTypeConfiguration.GRP_IDCus_AllowCreate
                                 and CusGroup.CUS_ID = @cusId
                                join GroupDefinition 
                                  on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                          where DocumentTypeConfiguration.CL_ID = @orderTypeClId
                            and DocumentTypeConfiguration.CL_Key = Order_tab.ORD_Type
                            and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeBs)) <= date(@currentDateTimeBs) 
                            and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeBs)) >= date(@currentDateTimeBs)))
            or (exists (select 1 
                           from DocumentTypeConfiguration 
                          where DocumentTypeConfiguration.CL_ID = @orderTypeClId
                            and DocumentTypeConfiguration.CL_Key = Order_tab.ORD_Type
                              and DocumentTypeConfiguration.GRP_IDCus_AllowCreate is null))
             )";

      /// <summary>
      /// Templates tied to a route or a route group are excluded from this list.
      /// </summary>
      private const string OnlyTemplateNotAssignetToRoute = @"
         and Order_tab.ROU_ID is NULL
         and Order_tab.GRP_IDRoute is NULL";

      /// <summary>
      /// Only dates are compared; for example, ValidTill yesterday excludes the template, and a
      /// null bound is treated as today.
      /// </summary>
      private const string OnlyValidStatement = @"
         and Coalesce(date(Order_tab.ORD_ValidFrom), date(@currentDateTimeBs)) <= date(@currentDateTimeBs) 
         and Coalesce(date(Order_tab.ORD_ValidTill), date(@currentDateTimeBs)) >= date(@currentDateTimeBs)";
      #endregion

      #region Constructors

      /// <summary>
      /// The current date is read once here, so every date filter uses the moment of construction.
      /// The customer and user must not be null, because their ids are read immediately.
      /// </summary>
      internal OrderTemplateCollection(Customer customer, User user)
          : base("ORD_TID", "Order_tab",
                 OnlyOrderStatement + OnlyStatusOrderIsTemplateDraftStatement + OnlyCustomerStatement +
                 OrderTemplateOnlyMultiStStatement + OnlyOrderTypeForCustomerGroupStatement + OnlyCustomerGroupStatement + OnlyUserGroupStatement + OnlyTemplateNotAssignetToRoute + OnlyValidStatement,
                 new DbStringParameter("ordStatus", OrderTemplate.StatusIdentifier, true),
                 new DbIntParameter("cusId", customer.CustomerInternalId),
                 new DbIntParameter("usrId", user.UserInternalId),
                 new DbIntParameter("orderTypeClId", (int)CodelistItemId.OrderType),
                 new DbDateParameter("currentDateTimeBs", CurrentDateTime.Instance.Get())
             )
      {
         // Templates are listed alphabetically by ORD_TemplateName.
         SetItemsOrder(new SortingDescription("Order_tab.ORD_TemplateName", SortingDirection.Ascending));
      }

      #endregion

      #region Public read methods

      public OrderTemplate GetOrderTemplate(int orderInternalId)
      {
         return GetObjectByInternalId(orderInternalId);
      }

      public OrderTemplate GetOrderTemplateAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }
      #endregion

      #region Bussiness Object Collection Implementaion

      /// <summary>
      /// Called by the base collection for each key; an id with no row makes the OrderTemplate
      /// constructor throw RecordNotFoundException.
      /// </summary>
      protected override OrderTemplate Load(int primaryKey)
      {
         return new OrderTemplate(primaryKey);
      }

      #endregion
   }
}
