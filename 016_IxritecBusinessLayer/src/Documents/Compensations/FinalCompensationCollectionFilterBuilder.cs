/*
 * Builds extra where-clause fragments for FinalCompensationCollection.LoadItems. Each Filter
 * method adds one Filter of SQL text that begins with "and", so it narrows the collection's own
 * conditions; several calls combine. Fragments name Order_tab columns directly and rely on that
 * data source and its OrderInternalId alias. Scalar values are bound as parameters, but id lists
 * are written into the SQL text. An empty id list becomes "and (1 = 2)", which matches nothing.
 * The status methods instead add no filter at all when no known status is given, leaving every
 * status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Documents.Compensations.Repository;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public class FinalCompensationCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string OnlyActivityStatement =
@"
         and Order_tab.APP_ID = @activityId";

        private const string OnlySalesTeamStatement =
@"
         and Order_tab.ST_ID = @salesTeamId";

        /// <summary>
        /// Matches orders whose sales team has the order-block bit set for the order's own
        /// customer: (flags &amp; bit) equals the bit only when it is on.
        /// </summary>
        private const string OnlyWithOrderBlockStatement =
@"
          and Order_tab.ST_ID in (select CustomerST.ST_ID 
                                   from CustomerST 
                                 where CustomerST.Cus_id = Order_tab.Cus_id 
                                    and ((CustomerST.CST_FLAGS & @flagOrderBlock) = @flagOrderBlock))";

        /// <summary>
        /// The mirror of the blocked filter: the bit must be clear.
        /// </summary>
        private const string OnlyWithoutOrderBlockStatement =
@"
         and Order_tab.ST_ID in (select CustomerST.ST_ID 
                                   from CustomerST 
                                 where CustomerST.Cus_id = Order_tab.Cus_id 
                                    and ((CustomerST.CST_FLAGS & @flagOrderBlock) = 0))";

        private const string OnlyMarkedForSettlementStatement =
@"
         and Order_tab.ORD_MarkedForSettlement = 1";

        /// <summary>
        /// Compares the latest created-status log date of each order, in local time, against both
        /// bounds inclusively. An order with no such log entry gets null from the subquery, so both
        /// comparisons fail and it is excluded.
        /// </summary>
        private const string OnlyDateStatement =
@"
         and (   ((select datetime(Order_tabLog_C.ORDL_Date,'localtime')
                     from Order_tabLog as Order_tabLog_C
                    where Order_tabLog_C.ORD_TID = Order_tab.ORD_TID
                      and Order_tabLog_C.ORDL_Status = @statusCreated
                    order by Order_tabLog_C.ORDL_Date desc limit 1) >= datetime(@dateFrom,'localtime'))
              and((select datetime(Order_tabLog_C.ORDL_Date,'localtime')
                     from Order_tabLog as Order_tabLog_C
                    where Order_tabLog_C.ORD_TID = Order_tab.ORD_TID
                      and Order_tabLog_C.ORDL_Status = @statusCreated
                    order by Order_tabLog_C.ORDL_Date desc limit 1) <= datetime(@dateTill,'localtime')))";

        private const string OnlyCompensationTypeStatement =
@"
         and Order_tab.ORD_TYPE in (@compensationType)";

        /// <summary>
        /// The status fragments start with "or" so they can be appended after a false "(1 = 2)"
        /// seed inside one bracket.
        /// </summary>
        private const string OnlyCompensationStatusCreatedStatement =
@"
         or Order_tab.ORD_Status = @filterCompensationStatusCreated";

        private const string OnlyCompensationStatusCancelledStatement =
@"
         or Order_tab.ORD_Status = @filterCompensationStatusCancelled";

        private const string OnlyCompensationStatusAcceptedStatement =
@"
         or Order_tab.ORD_Status = @filterCompensationStatusAccepted";
        
        private const string OnlyCompensationStatusDeliveredStatement =
@"
         or Order_tab.ORD_Status = @filterCompensationStatusDelivered";

        /// <summary>
        /// Not-determined also matches a null status, which the left join gives when a compensation
        /// has no ApprovalItem row.
        /// </summary>
        private const string OnlyCompensationApprovalStatusNotDeterminedStatement =
@"
         or ApprovalItem.AI_ApprovalStatus = @filterCompensationApprovalStatusNotDetermined
         or ApprovalItem.AI_ApprovalStatus is null";

        private const string OnlyCompensationApprovalStatusWaitingForApprovalStatement =
@"
         or ApprovalItem.AI_ApprovalStatus = @filterCompensationApprovalStatusWaitingForApproval";

        private const string OnlyCompensationApprovalStatusApprovedStatement =
@"
         or ApprovalItem.AI_ApprovalStatus = @filterCompensationApprovalStatusApproved";

        private const string OnlyCompensationApprovalStatusRejectedStatement =
@"
         or ApprovalItem.AI_ApprovalStatus = @filterCompensationApprovalStatusRejected";

        private const string OnlyCompensationApprovalStatusNotApplicableStatement =
@"
         or ApprovalItem.AI_ApprovalStatus = @filterCompensationApprovalStatusNotApplicable";

        private const string OnlyCustomersStatement =
@"
         and Order_tab.CUS_ID in (@customerId)";

        private const string OnlySalesTeamsStatement =
@"
         and Order_tab.ST_ID in (@stId)";

        private const string OnlyUserStatement =
@"
         and Order_tab.USR_ID = @userId";


        /// <summary>
        /// activity must not be null.
        /// </summary>
        public void FilterFinalCompensationsCreatedOnActivity(CustomerActivity activity)
        {
            // Matches compensations whose APP_ID equals the activity's internal id.
            AddFilter(new Filter(OnlyActivityStatement,
                                 new DbIntParameter("activityId", activity.GetActivityInternalId())
                                 )
                     );
        }

        public void FilterFinalCompensationsUsingFulltext(string searchText)
        {
            // Hands the search to FullTextSearchOrder with the "OrderInternalId" key alias,
            // matching the collection's select list.
            FullTextSearchOrder fullTextSearchOrder = new FullTextSearchOrder();
            AddFilter(fullTextSearchOrder.GetFilter(searchText,"OrderInternalId"));            
        }

        public void FilterFinalCompensationMarkedForSettlement()
        {
            AddFilter(new Filter(OnlyMarkedForSettlementStatement));
        }

        public void FilterFinalCompensationsWhereCreatedDateIsBetween(DateTime? dateFrom, DateTime? dateTill)
        {
            // A missing lower bound becomes DateTime.MinValue, so no order is cut off at the
            // start.
            if (dateFrom == null)
            {
                dateFrom = DateTime.MinValue;
            }

            // A missing or maximal upper bound becomes DateTime.MaxValue minus two days, which
            // still admits every realistic date.
            if ((dateTill == null) || (dateTill == DateTime.MaxValue))
            {
                dateTill = DateTime.MaxValue.AddDays(-2d);
            }

            var compensationStatusToDbValueConverter = new CompensationStatusToDbValueConverter();
            // The parameter is named statusCreated, separate from the collection's
            // ordStatusCreated, but holds the same converted created value.
            AddFilter(new Filter(OnlyDateStatement,
                new DbStringParameter("statusCreated", compensationStatusToDbValueConverter.Convert(CompensationStatus.Created), trim: true),
                new DbDateTimeParameter("@dateFrom", dateFrom),
                new DbDateTimeParameter("@dateTill", dateTill)));
        }

        public void FilterFinalCompensationsBySalesTeam(SalesTeam salesTeam)
        {
            AddFilter(new Filter(OnlySalesTeamStatement,
                                 new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId)
                                )
                     );
        }

        public void FilterCompensationsCreatedOnCustomerWithDocumentBlock()
        {
            AddFilter(new Filter(OnlyWithOrderBlockStatement,
                                 new DbIntParameter("flagOrderBlock", CustomerSTData.FlagOrderingBlocked)
                                )
                     );
        }

        public void FilterCompensationsCreatedOnCustomerWithoutDocumentBlock()
        {
            AddFilter(new Filter(OnlyWithoutOrderBlockStatement,
                                 new DbIntParameter("flagOrderBlock", CustomerSTData.FlagOrderingBlocked)
                                )
                     );
        }

        public void FilterFinalCompensationsWithTypes(IEnumerable<CodelistItem> types)
        {
            // Joins the codelist ids with trailing commas. For example, ids 5 and 9 give "5,9,",
            // the trailing comma is removed and the SQL becomes "in (5,9)". No types give an empty
            // string.
            var compensationTypes = types.Aggregate("", (current, type) => (current + type.CodelistItemInternalId + ","));

            // An empty list yields "and (1 = 2)", so no compensation matches rather than all.
            AddFilter(
                (compensationTypes != string.Empty) ? new Filter(OnlyCompensationTypeStatement.Replace("@compensationType", compensationTypes.Remove(compensationTypes.Length - 1)))
                                                    : new Filter(@" and (1 = 2) ")
                     );
        }

        public void FilterFinalCompensationsWithStatuses(IEnumerable<CompensationStatus> statuses)
        {
            var filterParameters = new List<DbParameter>();
            var compensationStatusToDbValueConverter = new CompensationStatusToDbValueConverter();

            // The false seed makes the group match only through the appended alternatives. For
            // example, Created and Delivered give " and ((1 = 2) or ORD_Status =
            // @filterCompensationStatusCreated or ORD_Status = @filterCompensationStatusDelivered)
            // ".
            var status = " and ((1 = 2) ";

            // Each status appends its own fragment and named parameter. A repeated status appends
            // both again.
            foreach (var compensationStatus in statuses)
            {
                switch (compensationStatus)
                {
                    case CompensationStatus.Created:
                        status += OnlyCompensationStatusCreatedStatement;
                        filterParameters.Add(new DbStringParameter("filterCompensationStatusCreated", compensationStatusToDbValueConverter.Convert(CompensationStatus.Created), trim: true));
                        break;

                    case CompensationStatus.Cancelled:
                        status += OnlyCompensationStatusCancelledStatement;
                        filterParameters.Add(new DbStringParameter("filterCompensationStatusCancelled", compensationStatusToDbValueConverter.Convert(CompensationStatus.Cancelled), trim: true));
                        break;

                    case CompensationStatus.Accepted:
                        status += OnlyCompensationStatusAcceptedStatement;
                        filterParameters.Add(new DbStringParameter("filterCompensationStatusAccepted", compensationStatusToDbValueConverter.Convert(CompensationStatus.Accepted), trim: true));
                        break;

                    case CompensationStatus.Delivered:
                        status += OnlyCompensationStatusDeliveredStatement;
                        filterParameters.Add(new DbStringParameter("filterCompensationStatusDelivered", compensationStatusToDbValueConverter.Convert(CompensationStatus.Delivered), trim: true));
                        break;
                }
            }

            status += ") ";

            // When no status matched a case, for example because the list was empty, nothing is
            // added and all statuses stay visible. This differs from the id-list filters.
            if (filterParameters.Count > 0)
            {
                AddFilter(new Filter(status, filterParameters.ToArray()));
            }
        }

        public void FilterFinalCompensationsWithApprovalStatuses(IEnumerable<CompensationApprovalStatus> statuses)
        {
            var compensationApprovalStatusToDbValueConverter = new CompensationApprovalStatusToDbValueConverter();
            var filterParameters = new List<DbParameter>();
            // The correlated exists lets the left join to ApprovalItem test approval rows without
            // duplicating Order_tab rows in the outer query. A compensation with no approval item
            // still gives one row with a null status.
            var approvalStatus = @" and exists(select 1
                                                     from Order_tab as OrderTab
                                                          left outer  join ApprovalItem 
                                                            on ApprovalItem.ORD_TID = Order_tab.ORD_TID
                                                    where OrderTab.Ord_tid = Order_tab.Ord_tid
                                                      and ((1 = 2) ";

            // Works like the order-status loop: each known value appends an "or" alternative and
            // its bound converted value.
            foreach (var approvalOrderStatus in statuses)
            {
                switch (approvalOrderStatus)
                {
                    case CompensationApprovalStatus.NotDetermined:
                        approvalStatus += OnlyCompensationApprovalStatusNotDeterminedStatement;
                        filterParameters.Add(new DbStringParameter("filterCompensationApprovalStatusNotDetermined", compensationApprovalStatusToDbValueConverter.Convert(CompensationApprovalStatus.NotDetermined), trim: true));
                        break;

                    case CompensationApprovalStatus.WaitingForApproval:
                        approvalStatus += OnlyCompensationApprovalStatusWaitingForApprovalStatement;
                        filterParameters.Add(new DbStringParameter("filterCompensationApprovalStatusWaitingForApproval", compensationApprovalStatusToDbValueConverter.Convert(CompensationApprovalStatus.WaitingForApproval), trim: true));
                        break;

                    case CompensationApprovalStatus.Approved:
                        approvalStatus += OnlyCompensationApprovalStatusApprovedStatement;
                        filterParameters.Add(new DbStringParameter("filterCompensationApprovalStatusApproved", compensationApprovalStatusToDbValueConverter.Convert(CompensationApprovalStatus.Approved), trim: true));
                        break;

                    case CompensationApprovalStatus.Rejected:
                        approvalStatus += OnlyCompensationApprovalStatusRejectedStatement;
                        filterParameters.Add(new DbStringParameter("filterCompensationApprovalStatusRejected", compensationApprovalStatusToDbValueConverter.Convert(CompensationApprovalStatus.Rejected), trim: true));
                        break;

                    case CompensationApprovalStatus.NotApplicable:
                        approvalStatus += OnlyCompensationApprovalStatusNotApplicableStatement;
                        filterParameters.Add(new DbStringParameter("filterCompensationApprovalStatusNotApplicable", compensationApprovalStatusToDbValueConverter.Convert(CompensationApprovalStatus.NotApplicable), trim: true));
                        break;
                }
            }

            // Closes both the "or" group and the exists subquery.
            approvalStatus += ")) ";

            // No recognised approval status means no filter, so every approval state passes.
            if (filterParameters.Count > 0)
            {
                AddFilter(new Filter(approvalStatus, filterParameters.ToArray()));
            }
        }

        public void FilterFinalCompensationsCreatedForCustomers(IEnumerable<Customer> customers)
        {
            // Builds the id list as in the type filter. For example, customers 3 and 7 become "in
            // (3,7)", and an empty sequence matches nothing.
            var customerIds = customers.Aggregate("", (current, customer) => (current + customer.CustomerInternalId + ","));

            AddFilter(
                (customerIds != string.Empty) ? new Filter(OnlyCustomersStatement.Replace("@customerId", customerIds.Remove(customerIds.Length - 1)))
                                              : new Filter(@" and (1 = 2) ")
                     );
        }

        public void FilterFinalCompensationsCreatedForSalesTeams(IEnumerable<SalesTeam> salesTeams)
        {
            // Same pattern for sales teams: ids are joined, the trailing comma is dropped and the
            // result is written in place of @stId.
            var salesTeamIds = salesTeams.Aggregate("", (current, salesTeam) => (current + salesTeam.SalesTeamInternalId + ","));

            AddFilter(
                (salesTeamIds != string.Empty) ? new Filter(OnlySalesTeamsStatement.Replace("@stId", salesTeamIds.Remove(salesTeamIds.Length - 1)))
                                               : new Filter(@" and (1 = 2) ")
                     );
        }

        public void FilterFinalCompensationsCreatedByUser(User user)
        {
            // Matches compensations whose USR_ID is the given user's internal id.
            AddFilter(new Filter(OnlyUserStatement,
                                 new DbIntParameter("userId", user.UserInternalId)
                                )
                     );
        }
    }
}
