/*
 * Lists draft compensation documents for one customer and user by giving the base collection a key
 * column, a table and a chain of SQL filter fragments with their named parameters. The constructor
 * also sets the sort order, newest last change first. Lookups by internal id or by position go
 * through the base class, which builds each item through the Load override using the customer
 * stored here. Each fragment begins with "and", so the fragments join into one continuing
 * condition, and together they restrict to compensation-type orders in draft status that belong to
 * the customer and a sales team shared with the user.
 */
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
   public class CompensationDraftCollection : BusinessObjectCollection<int, CompensationDraft>
   {
      private const string OnlyCompensationStatement = @" AND
         Order_tab.ORD_IntType = @ordTypeCompensation ";

      private const string OnlyStatusCompensationIsDraftStatement = @"
         and Order_tab.ORD_Status = @ordStatus";

      private const string OnlyCustomerStatement = @"
         and (   (Order_tab.CUS_ID = @customerId)
              or (Order_tab.CUS_ID is null))";

      /// <summary>
      /// Keeps only orders whose sales team is linked both to the customer (CustomerST) and to the
      /// user (User_TabST); an order whose ST_ID is null fails the IN test.
      /// </summary>
      private const string CompensationDraftOnlyMultiStStatement = @"
         and Order_tab.ST_ID in (select CustomerST.ST_ID from CustomerST
                                     join User_TabST
                                       on User_TabST.ST_ID = CustomerST.ST_ID
                                          and User_TabST.Usr_id = @usrId   
                                            and CustomerST.Cus_ID = @customerId)";

      /// <summary>
      /// An order type passes in any of three cases: it has no configuration row under the
      /// compensation type codelist; or a configuration row restricts it to a group the customer
      /// belongs to, and the current date falls within the group's validity; or a configuration row
      /// has no group restriction. A null GRP_From or GRP_Till is treated as open, because coalesce
      /// replaces it with the current date. For example, with GRP_From null and GRP_Till yesterday,
      /// the second case fails.
      /// </summary>
      private const string OnlyCompensationTypeForCustomerGroupStatement = @"
         and (  (not exists (select 1 
                           from DocumentTypeConfiguration 
                          where DocumentTypeConfiguration.CL_ID = @compensationTypeClId
                            and DocumentTypeConfiguration.CL_Key = Order_tab.ORD_Type))
             or (exists (select 1 
                           from DocumentTypeConfiguration 
                                join CusGroup
                                  on CusGroup.GRP_ID = DocumentTypeConfiguration.GRP_IDCus_AllowCreate
                                 and CusGroup.CUS_ID = @customerId
                                join GroupDefinition 
                                  on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                          where DocumentTypeConfiguration.CL_ID = @compensationTypeClId
                            and DocumentTypeConfiguration.CL_Key = Order_tab.ORD_Type
                            and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeBs)) <= date(@currentDateTimeBs) 
                            and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeBs)) >= date(@currentDateTimeBs)))
             or (exists (select 1 
                           from DocumentTypeConfiguration 
                          where DocumentTypeConfiguration.CL_ID = @compensationTypeClId
                            and DocumentTypeConfiguration.CL_Key = Order_tab.ORD_Type
                              and DocumentTypeConfiguration.GRP_IDCus_AllowCreate is null))
             )";

      /// <summary>
      /// Kept so that Load can pass the owning customer to every draft it creates.
      /// </summary>
      private readonly Customer _customer;

      internal CompensationDraftCollection(Customer customer, User user)
         : base("ORD_TID", "Order_tab", OnlyCompensationStatement
                                        + OnlyStatusCompensationIsDraftStatement
                                        + OnlyCustomerStatement
                                        + CompensationDraftOnlyMultiStStatement
                                        + OnlyCompensationTypeForCustomerGroupStatement, new DbParameter[] { 
               new DbStringParameter("ordStatus", new CompensationStatusToDbValueConverter().Convert(CompensationStatus.Draft), true), 
               new DbStringParameter("ordTypeCompensation", "Compensation", true), 
               new DbIntParameter("customerId", customer.CustomerInternalId), 
               new DbIntParameter("usrId", user.UserInternalId), 
               new DbIntParameter("compensationTypeClId", (int)CodelistItemId.CompensationType), 
               new DbDateParameter("currentDateTimeBs", CurrentDateTime.Instance.Get())
            }
         )
      {
         _customer = customer;

         // Sorts on ORD_LastChange converted to local time, newest first; positions used by
         // GetcCompensationDraftAtIndex follow this order.
         SetItemsOrder(new SortingDescription("datetime(Order_tab.ORD_LastChange,'localtime')", SortingDirection.Descending));
      }

      public CompensationDraft GetCompensationDraft(int compensationDraftInternalId)
      {
         return GetObjectByInternalId(compensationDraftInternalId);
      }

      public CompensationDraft GetcCompensationDraftAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }

      /// <summary>
      /// The base class calls this with an ORD_TID value; each draft is tied to the customer given
      /// to the constructor.
      /// </summary>
      protected override CompensationDraft Load(int primaryKey)
      {
         return new CompensationDraft(_customer, primaryKey);
      }
   }
}
