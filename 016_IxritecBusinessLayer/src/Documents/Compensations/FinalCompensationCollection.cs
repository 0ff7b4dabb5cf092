/*
 * Lists final compensations: rows of Order_tab with the compensation internal type whose status is
 * created, accepted, delivered, or cancelled with a storno id. The select list, a data source
 * joined to the compensation-type codelist and that default condition go to the base collection.
 * Every constructor chains to the private one, which binds the shared status, type and codelist
 * parameters and orders by newest creation. The scoping constructors then add customer,
 * sales-team, user or settlement conditions. Callers narrow the list further by passing a
 * FinalCompensationCollectionFilterBuilder to LoadItems, and Load turns each ORD_TID key into a
 * FinalCompensation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Compensations.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public class FinalCompensationCollection : BusinessObjectCollection<int, FinalCompensation>
    {
        /// <summary>
        /// The left outer join keeps orders whose ORD_Type has no matching compensation-type
        /// codelist row; their Codelist columns are then null, which matters for the CL_TParam sort
        /// set up for payments.
        /// </summary>
        private const string DataSourceStatement =
@"
         Order_tab 
            left outer join Codelist
              on Codelist.CL_Key = Order_tab.ORD_Type
             and Codelist.CL_ID = @clIdComType";

        /// <summary>
        /// Used only as a sort expression: it yields the local-time dates of the order's log
        /// entries with the created status, newest first.
        /// </summary>
        private const string SortedStatusCreatedStatement =
@"
         (select datetime(Order_tabLog_C.ORDL_Date,'localtime')
            from Order_tabLog as Order_tabLog_C
           where Order_tabLog_C.ORD_TID = Order_tab.ORD_TID
             and Order_tabLog_C.ORDL_Status = @ordStatusCreated
           order by Order_tabLog_C.ORDL_Date desc)";

        private const string OnlyCompensationStatement =
@"
         and Order_tab.ORD_IntType = @compensationOrderIntType ";

        private const string OnlyCustomerStatement =
@"
         and Order_tab.CUS_ID = @customerId";

        private const string OnlySalesTeamStatement =
@"
         and Order_tab.ST_ID = @salesTeamId";

        private const string OnlySalesTeamsWithoutOrderBlockStatement =
@"
         and Order_tab.ST_ID in (select CustomerST.ST_ID 
                                   from CustomerST 
                                 where CustomerST.Cus_id = @customerId 
                                    and ((CustomerST.CST_FLAGS & @flagOrderBlock) = 0))";

        private const string OnlyUserStatement =
@"
         and Order_tab.USR_ID = @userId";

        /// <summary>
        /// A cancelled compensation counts as final only when ORD_STORNOID is set; cancelled rows
        /// without it are left out.
        /// </summary>
        private const string OnlyStatusCompensationIsFinalStatement =
@"
         and (   (Order_tab.ORD_Status = @ordStatusCreated)
              or (Order_tab.ORD_Status = @ordStatusAccepted)
              or (Order_tab.ORD_Status = @ordStatusDelivered)
              or ((Order_tab.ORD_Status = @ordStatusCancelled) and (Order_tab.ORD_STORNOID is not null)))";

        /// <summary>
        /// Requires settlement marking plus at least one compensated row that is neither in an
        /// uncancelled payment nor referenced by a budget spending.
        /// </summary>
        private const string OnlyAvailableFinalCompensationsForPaymentStatement =
@"
         and Order_tab.ORD_MarkedForSettlement = 1
         and exists (select 1
                       from OrderRow
                      where OrderRow.ORD_TID = Order_tab.ORD_TID
                        and OrderRow.ORDR_IntType = @compensated
                        and OrderRow.ORDR_ID not in (select PaymentItemORD.ORDR_ID
                                                       from PaymentItemORD
                                                           join Payment
                                                             on Payment.PMT_ID = PaymentItemORD.PMT_ID                                          
                                                            and Payment.PMT_DateCancelled is null
                                                      where PaymentItemORD.ORD_TID = OrderRow.ORD_TID
                                                        and PaymentItemORD.ORDR_ID = OrderRow.ORDR_ID)
                        and OrderRow.ORDR_ID not in (select BudgetSpending.Compensation_ORDR_ID
                                                       from BudgetSpending
                                                      where BudgetSpending.Compensation_ORD_TID = OrderRow.ORD_TID
                                                        and BudgetSpending.Compensation_ORDR_ID = OrderRow.ORDR_ID))";

        private const string OnlyCompensationsWithoutStatusCancelledStatement =
@"
         and Order_tab.ORD_Status != @ordStatusCancelled";

        /// <summary>
        /// Unscoped: every final compensation, ordered by newest creation.
        /// </summary>
        public FinalCompensationCollection() : this(new CompensationStatusToDbValueConverter())
        {

        }

        internal FinalCompensationCollection(Customer customer) : this(new CompensationStatusToDbValueConverter())
        {
            AddDefaultCondition(OnlyCustomerStatement, new DbIntParameter("customerId", customer.CustomerInternalId));
        }

        /// <summary>
        /// Scopes to compensations an editable payment can still settle, and reorders them by
        /// codelist parameter first.
        /// </summary>
        internal FinalCompensationCollection(EditablePayment editablePayment) : this(new CompensationStatusToDbValueConverter())
        {
            AddDefaultCondition(OnlyCustomerStatement, new DbIntParameter("customerId", editablePayment.Customer.CustomerInternalId));

            if (editablePayment.SalesTeam != null)
            {
                // With a sales team on the payment, only that team's compensations qualify.
                AddDefaultCondition(OnlySalesTeamStatement, new DbIntParameter("salesTeamId", editablePayment.SalesTeam.SalesTeamInternalId));
            }
            else
            {
                // Without one, any of the customer's unblocked teams qualifies. The subquery
                // reuses the @customerId bound just above, so that condition must stay.
                AddDefaultCondition(OnlySalesTeamsWithoutOrderBlockStatement, new DbIntParameter("flagOrderBlock", CustomerSTData.FlagOrderingBlocked));
            }

            // Adds open-for-payment rows and excludes cancelled status. That also drops the
            // cancelled-with-storno rows which the default condition admits.
            AddDefaultCondition(
@"
         and Order_tab.ORD_MarkedForSettlement = 1
         and exists (select 1
                       from OrderRow
                      where OrderRow.ORD_TID = Order_tab.ORD_TID
                        and OrderRow.ORDR_IntType = @compensated
                        and OrderRow.ORDR_ID not in (select PaymentItemORD.ORDR_ID
                                                       from PaymentItemORD
                                                           join Payment
                                                             on Payment.PMT_ID = PaymentItemORD.PMT_ID                                          
                                                            and Payment.PMT_DateCancelled is null
                                                      where PaymentItemORD.ORD_TID = OrderRow.ORD_TID
                                                        and PaymentItemORD.ORDR_ID = OrderRow.ORDR_ID)
                        and OrderRow.ORDR_ID not in (select BudgetSpending.Compensation_ORDR_ID
                                                       from BudgetSpending
                                                      where BudgetSpending.Compensation_ORD_TID = OrderRow.ORD_TID
                                                        and BudgetSpending.Compensation_ORDR_ID = OrderRow.ORDR_ID))
         and Order_tab.ORD_Status != @ordStatusCancelled",
             new DbIntParameter("compensated", (int)CompensationItemType.Compensated));

            // Runs after the private constructor's SetItemsOrder call. Codelist CL_TParam
            // ascending comes first, and creation date descending breaks ties.
            SetItemsOrder(new SortingDescription("Codelist.CL_TParam", SortingDirection.Ascending),
                          new SortingDescription(SortedStatusCreatedStatement, SortingDirection.Descending));
        }

        internal FinalCompensationCollection(User user) : this(new CompensationStatusToDbValueConverter())
        {
            AddDefaultCondition(OnlyUserStatement, new DbIntParameter("userId", user.UserInternalId));
        }

        /// <summary>
        /// The three fragments are joined into one default condition, and all status parameters are
        /// bound once for every scope.
        /// </summary>
        private FinalCompensationCollection(CompensationStatusToDbValueConverter compensationStatusToDbValueConverter)
            : base("Order_tab.ORD_TID as OrderInternalId",
                   DataSourceStatement,
                   OnlyCompensationStatement +
                   OnlyStatusCompensationIsFinalStatement,
                   new DbStringParameter("ordStatusCreated", compensationStatusToDbValueConverter.Convert(CompensationStatus.Created), trim: true),
                   new DbIntParameter("clIdComType", (int)CodelistItemId.CompensationType),
                   new DbStringParameter("compensationOrderIntType", DocumentTypes.CompensationIntType, trim: true),
                   new DbStringParameter("ordStatusCancelled", compensationStatusToDbValueConverter.Convert(CompensationStatus.Cancelled), trim: true),
                   new DbStringParameter("ordStatusAccepted", compensationStatusToDbValueConverter.Convert(CompensationStatus.Accepted), trim: true),
                   new DbStringParameter("ordStatusDelivered", compensationStatusToDbValueConverter.Convert(CompensationStatus.Delivered), trim: true)
                  )
        {
            // Default order: most recently created first.
            SetItemsOrder(new SortingDescription(SortedStatusCreatedStatement, SortingDirection.Descending)
            );
        }

        public FinalCompensation GetFinalCompensation(int finalCompensationInternalId)
        {
            // Looks the item up by its ORD_TID, the key selected as OrderInternalId.
            return GetObjectByInternalId(finalCompensationInternalId);
        }        
           
        public FinalCompensation GetFinalCompensationAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Narrows the base LoadItems to this builder type, so callers can pass only compensation
        /// filters. It returns the matching ORD_TID keys.
        /// </summary>
        public IEnumerable<int> LoadItems(FinalCompensationCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Builds each item from its key alone; the FinalCompensation constructor does any further
        /// reading.
        /// </summary>
        protected override FinalCompensation Load(int primaryKey)
        {
            return new FinalCompensation(primaryKey);
        }
    }
}
