/*
 * Builds SQL filter fragments that narrow a query over final orders (Order_tab) by activity, user,
 * creation date, type, status, approval status, customer, wholesaler, sales team, total value,
 * settlement mark, customer ordering block and full-text search. Each public method turns its
 * arguments into one condition string, plus bound parameters where used, and registers it through
 * the inherited AddFilter; it returns nothing. Every fragment begins with "and" or "or" so it can
 * be appended to an existing condition. Status and approval-status lists share two private helpers
 * that add "or" alternatives and their parameters together.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class FinalOrderCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Every "and" fragment below narrows the result further, so calling several Filter methods
        /// on one builder is meant to give orders that satisfy all of them.
        /// </summary>
        private const string OnlyActivityStatement = @"
         and Order_tab.APP_ID = @activityId";

        private const string OnlyMarkedForSettlementStatement = @"
         and Order_tab.ORD_MarkedForSettlement = 1";

        private const string OnlyUserStatement = @"
         and Order_tab.USR_ID = @userId";

        private const string OnlyUsersStatement = @"
         and Order_tab.USR_ID in (@usersId)";

        private const string OnlyDateStatement = @"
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

        private const string OnlyOrderTypeStatement = @"
         and Order_tab.ORD_TYPE in (@orderType)";

        private const string OnlyCustomersStatement = @"
         and Order_tab.CUS_ID in (@customerId)";

        private const string OnlyWholesalersStatement = @"
         and Order_tab.DST_ID in (@dstId)";

        private const string OnlySalesTeamsStatement = @"
         and Order_tab.ST_ID in (@stId)";

        private const string OnlyWithOrderBlockStatement = @"
          and Order_tab.ST_ID in (select CustomerST.ST_ID 
                                   from CustomerST 
                                 where CustomerST.Cus_id = Order_tab.Cus_id 
                                    and ((CustomerST.CST_FLAGS & @flagOrderBlock) = @flagOrderBlock))";

        private const string OnlyWithoutOrderBlockStatement = @"
         and Order_tab.ST_ID in (select CustomerST.ST_ID 
                                   from CustomerST 
                                 where CustomerST.Cus_id = Order_tab.Cus_id 
                                    and ((CustomerST.CST_FLAGS & @flagOrderBlock) = 0))";

        /// <summary>
        /// Both the stored total and the argument are rounded to two decimals before comparing, so
        /// a total of 10.004 equals a value of 10.00.
        /// </summary>
        private const string OnlyFinalOrderWithValueEqualStatement = @"
         and round(Order_tab.ORD_Total, 2) = round(@value, 2)";

        private const string OnlyFinalOrderWithValueLowerOrEqualStatement = @"
         and round(Order_tab.ORD_Total, 2) <= round(@value, 2)";

        private const string OnlyFinalOrderWithValueGreaterOrEqualStatement = @"
         and round(Order_tab.ORD_Total, 2) >= round(@value, 2)";

        /// <summary>
        /// These status fragments start with "or" because they are chained after a false seed (1 =
        /// 2) inside parentheses, so the seed contributes nothing and each status adds one
        /// alternative.
        /// </summary>
        private const string OnlyOrderStatusCreatedStatement = @"
         or Order_tab.ORD_Status = @filterOrderStatusCreated";

        private const string OnlyOrderStatusCancelledStatement = @"
         or Order_tab.ORD_Status = @filterOrderStatusCancelled";

        private const string OnlyOrderStatusAcceptedStatement = @"
         or Order_tab.ORD_Status = @filterOrderStatusAccepted";

        private const string OnlyOrderStatusDeliveredStatement = @"
         or Order_tab.ORD_Status = @filterOrderStatusDelivered";

        private const string OnlyOrderStatusShippededStatement = @"
         or Order_tab.ORD_Status = @filterOrderStatusShipped";

        /// <summary>
        /// An order with no ApprovalItem row yields null through the left outer join, and that case
        /// is counted as NotDetermined.
        /// </summary>
        private const string OnlyOrderApprovalStatusNotDeterminedStatement = @"
         or ApprovalItem.AI_ApprovalStatus = @filterOrderApprovalStatusNotDetermined
         or ApprovalItem.AI_ApprovalStatus is null";

        private const string OnlyOrderApprovalStatusWaitingForApprovalStatement = @"
         or ApprovalItem.AI_ApprovalStatus = @filterOrderApprovalStatusWaitingForApproval";

        private const string OnlyOrderApprovalStatusApprovedStatement = @"
         or ApprovalItem.AI_ApprovalStatus = @filterOrderApprovalStatusApproved";

        private const string OnlyOrderApprovalStatusRejectedStatement = @"
         or ApprovalItem.AI_ApprovalStatus = @filterOrderApprovalStatusRejected";

        private const string OnlyOrderApprovalStatusNotApplicableStatement = @"
         or ApprovalItem.AI_ApprovalStatus = @filterOrderApprovalStatusNotApplicable";

        /// <summary>
        /// Matches an order if any of its rows has a product id in the {0} list; it refers to
        /// OrderInternalId, the same column name handed to the header filter, so the outer query
        /// must expose that alias.
        /// </summary>
        private const string OrOrderWithProductThatMatchesFullTextFilter = @"
         or exists(select 1 from OrderRow where OrderRow.ORD_TID = OrderInternalId
and OrderRow.PRD_ID in ({0}))";

        /// <summary>
        /// {0} receives the header conditions after a true seed 1=1, and {1} the "or exists"
        /// product clause, so an order matches if its header fields match or any of its products
        /// match.
        /// </summary>
        private const string FullFullTextStatementBaseForHeaderAndProducts =
            @"
            and ((1=1 {0}) {1})";

        /// <summary>
        /// The search text is applied twice: once to the order header fields and once to products,
        /// combined into a single filter with no bound parameters.
        /// </summary>
        public void FilterFinalOrdersUsingFulltext(string searchText)
        {
            var finalOrderInArea = new FullTextSearchOrder();

            // Fields that GetFinalOrderExcludedFields returns are left out of the header search;
            // only the resulting WhereStatement text is used.
            var headerFilter = finalOrderInArea.GetFilter(searchText, "OrderInternalId", finalOrderInArea.GetFinalOrderExcludedFields());
            var finalFilterString = string.Format(FullFullTextStatementBaseForHeaderAndProducts,
                headerFilter.WhereStatement,
                GetProductsSearchStatement(searchText));

            AddFilter(new Filter(finalFilterString));
        }

        /// <summary>
        /// Returns the product sub-condition ready to be placed in slot {1} of the combined
        /// full-text statement.
        /// </summary>
        private string GetProductsSearchStatement(string searchText)
        {
            var productsFullTextSearchInFinalOrder = FullTextSearchProduct.Instance;
            var excludedFields = productsFullTextSearchInFinalOrder.GetProductExcludedFieldsInOrder();
            var productFilter = productsFullTextSearchInFinalOrder.GetFilterFullTextSearchStatement(searchText, excludedFields);
            return String.Format(OrOrderWithProductThatMatchesFullTextFilter, productFilter);
        }

        /// <summary>
        /// Restricts to orders whose APP_ID equals the activity's internal id, passed as a bound
        /// parameter.
        /// </summary>
        public void FilterFinalOrdersCreatedOnActivity(CustomerActivity activity)
        {
            AddFilter(new Filter(OnlyActivityStatement, new DbIntParameter("activityId", activity.GetActivityInternalId())));
        }

        public void FilterFinalOrdersCreatedByUser(User user)
        {
            AddFilter(new Filter(OnlyUserStatement, new DbIntParameter("userId", user.UserInternalId)));
        }

        /// <summary>
        /// User ids are written straight into the SQL text instead of being bound, since an "in"
        /// list cannot take one parameter holding several values.
        /// </summary>
        public void FilterFinalOrdersCreatedByUsers(System.Collections.Generic.IEnumerable<User> users)
        {
            // For users with ids 3 and 7 this yields "3,7,"; removing the last character leaves
            // "3,7", giving "USR_ID in (3,7)".
            var userIds = users.Aggregate("", (current, user) => current + user.UserInternalId + ",");

            // An empty user list adds the always-false "1 = 2", so no orders match, unlike the
            // status methods, which add nothing when empty.
            AddFilter(userIds != string.Empty
                ? new Filter(OnlyUsersStatement.Replace("@usersId", userIds.Remove(userIds.Length - 1)))
                : new Filter(" and (1 = 2) "));
        }

        /// <summary>
        /// Either bound may be null, which makes that side of the range open.
        /// </summary>
        public void FilterFinalOrdersWhereCreatedDateIsBetween(DateTime? dateFrom, DateTime? dateTill)
        {
            // A null start becomes DateTime.MinValue, so every Created date is on or after it.
            if (!dateFrom.HasValue)
            {
                dateFrom = DateTime.MinValue;
            }
            // An open end, or one already at DateTime.MaxValue, is replaced by a date two days
            // earlier for the reason given beside it.
            if (!dateTill.HasValue || dateTill.Value.Equals(DateTime.MaxValue))
            {
                var maxDate = DateTime.MaxValue; //it is important to substract 2 days, so that localtime will not shift the date and generate an out-of-range exception
                dateTill = maxDate.AddDays(-2);
            }

            // The Created status is bound as its database string through the converter, so the
            // subquery picks log rows with that stored value.
            var converter = new OrderStatusToDbValueConverter();

            AddFilter(new Filter(
                    OnlyDateStatement
                    , new DbStringParameter("statusCreated", converter.Convert(OrderStatus.Created))
                    , new DbDateTimeParameter("@dateFrom", dateFrom.Value)
                    , new DbDateTimeParameter("@dateTill", dateTill.Value)
                    )
                );
        }

        /// <summary>
        /// Works like the user-list method: codelist item ids are joined with commas into "ORD_TYPE
        /// in (...)", and an empty list matches no orders.
        /// </summary>
        public void FilterFinalOrdersWithTypes(System.Collections.Generic.IEnumerable<CodelistItem> types)
        {
            var typeIds = types.Aggregate("", (current, type) => current + type.CodelistItemInternalId + ",");

            AddFilter(typeIds != string.Empty
                ? new Filter(OnlyOrderTypeStatement.Replace("@orderType", typeIds.Remove(typeIds.Length - 1)))
                : new Filter(" and (1 = 2) "));
        }

        /// <summary>
        /// Produces " and ((1 = 2) or ... ) " with one alternative per recognised status. Statuses
        /// outside the switch in AddStatusesConditions are ignored.
        /// </summary>
        public void FilterFinalOrdersWithStatuses(System.Collections.Generic.IEnumerable<OrderStatus> statuses)
        {
            var parameterList = new System.Collections.Generic.List<DbParameter>();
            var statement = " and ((1 = 2) ";
            statement += AddStatusesConditions(statuses, parameterList);
            statement += ") ";
            // If no status produced a parameter, for example an empty list, no filter is added at
            // all, leaving orders unrestricted by status.
            if (parameterList.Count > 0)
            {
                AddFilter(new Filter(statement, parameterList.ToArray()));
            }
        }

        /// <summary>
        /// Matches orders whose status is in the list, or orders in Created status whose approval
        /// status is in the approval list.
        /// </summary>
        public void FilterFinalOrdersWithStatusesOrWithCreateStatusWithApprovalStatuses(System.Collections.Generic.IEnumerable<OrderStatus> statuses, System.Collections.Generic.IEnumerable<OrderApprovalStatus> approvalStatuses)
        {
            var parameterList = new System.Collections.Generic.List<DbParameter>();
            var converter = new OrderStatusToDbValueConverter();
            // Created is dropped here because the Created case is written separately below with
            // its own approval check. Dropping it also stops the filterOrderStatusCreated
            // parameter from being added twice.
            var statusesWithoutCreated = statuses.Where(x => x != OrderStatus.Created);

            // Opens three parentheses: the whole condition, the plain status group and its false
            // seed, which the appended text then closes in order.
            var statement = " and (((1 = 2) ";
            statement += AddStatusesConditions(statusesWithoutCreated, parameterList);
            // The exists subquery joins ApprovalItem to the outer order so the approval
            // alternatives below can test the order's approval status, with a missing approval row
            // giving null.
            statement += @" ) or (Order_tab.ORD_Status = @filterOrderStatusCreated  
                                       and exists(select 1
                                                   from Order_tab as OrderTab
                                                      left outer  join ApprovalItem
                                                      on ApprovalItem.ORD_TID = Order_tab.ORD_TID
                                                   where OrderTab.Ord_tid = Order_tab.Ord_tid
                                                   and((1 = 2) ";
            // This parameter is always added, so the Count check below always passes and this
            // method always registers a filter, even when both lists are empty.
            parameterList.Add(new DbStringParameter("filterOrderStatusCreated", converter.Convert(OrderStatus.Created)));
            statement += AddApprovalStatusesConditions(approvalStatuses, parameterList);
            statement += @"))))";

            // With both lists empty the condition is "((1 = 2)) or (Created and (1 = 2))", which
            // matches nothing.
            if (parameterList.Count > 0)
            {
                AddFilter(new Filter(statement, parameterList.ToArray()));
            }
        }

        /// <summary>
        /// Keeps orders whose approval status is in the list, using the same exists subquery with a
        /// left outer join as the combined method above.
        /// </summary>
        public void FilterFinalOrdersWithApprovalStatuses(System.Collections.Generic.IEnumerable<OrderApprovalStatus> statuses)
        {
            var parameterList = new System.Collections.Generic.List<DbParameter>();

            // The left outer join keeps orders that have no ApprovalItem row, so the NotDetermined
            // alternative can still match them through its null check.
            var statement = @" and exists(select 1
                                                     from Order_tab as OrderTab
                                                          left outer  join ApprovalItem 
                                                            on ApprovalItem.ORD_TID = Order_tab.ORD_TID
                                                    where OrderTab.Ord_tid = Order_tab.Ord_tid
                                                      and ((1 = 2) ";

            statement += AddApprovalStatusesConditions(statuses, parameterList);
            statement += @" )) ";

            // An empty or wholly unrecognised list adds no filter, so approval status is then not
            // restricted.
            if (parameterList.Count > 0)
            {
                AddFilter(new Filter(statement, parameterList.ToArray()));
            }
        }

        /// <summary>
        /// Same id-list pattern as for users, against CUS_ID; an empty list matches no orders.
        /// </summary>
        public void FilterFinalOrdersCreatedForCustomers(System.Collections.Generic.IEnumerable<Customer> customers)
        {
            var customerIds = customers.Aggregate("", (current, customer) => current + customer.CustomerInternalId + ",");

            AddFilter(customerIds != string.Empty
                ? new Filter(OnlyCustomersStatement.Replace("@customerId", customerIds.Remove(customerIds.Length - 1)))
                : new Filter(" and (1 = 2) "));
        }

        /// <summary>
        /// Wholesalers are Customer objects, but their ids are matched against DST_ID rather than
        /// CUS_ID; an empty list matches no orders.
        /// </summary>
        public void FilterFinalOrdersCreatedForWholesalers(System.Collections.Generic.IEnumerable<Customer> wholesalers)
        {
            var wholesalerIds = wholesalers.Aggregate("", (current, customer) => current + customer.CustomerInternalId + ",");

            AddFilter(wholesalerIds != string.Empty
                ? new Filter(OnlyWholesalersStatement.Replace("@dstId", wholesalerIds.Remove(wholesalerIds.Length - 1)))
                : new Filter(" and (1 = 2) "));
        }

        public void FilterFinalOrdersCreatedForSalesTeams(System.Collections.Generic.IEnumerable<SalesTeam> salesTeams)
        {
            var salesTeamIds = salesTeams.Aggregate("", (current, salesTeam) => current + salesTeam.SalesTeamInternalId + ",");

            AddFilter(salesTeamIds != string.Empty
                ? new Filter(OnlySalesTeamsStatement.Replace("@stId", salesTeamIds.Remove(salesTeamIds.Length - 1)))
                : new Filter(" and (1 = 2) "));
        }

        public void FilterFinalOrdersBySalesTeam(SalesTeam salesTeam)
        {
            AddFilter(new Filter(OnlySalesTeamsStatement, new DbIntParameter("stId", salesTeam.SalesTeamInternalId)));
        }

        /// <summary>
        /// Only the three handled operators add a filter; any other FilterComparisonOperator value
        /// leaves the builder unchanged.
        /// </summary>
        public void FilterFinalOrdersByValue(decimal value, FilterComparisonOperator filterComparisonOperator)
        {
            switch (filterComparisonOperator)
            {
                case FilterComparisonOperator.Equal:
                {
                    AddFilter(new Filter(OnlyFinalOrderWithValueEqualStatement, new DbDecimalParameter("@value", value)));
                    break;
                }
                case FilterComparisonOperator.LowerOrEqual:
                {
                    AddFilter(new Filter(OnlyFinalOrderWithValueLowerOrEqualStatement, new DbDecimalParameter("@value", value)));
                    break;
                }
                case FilterComparisonOperator.GreaterOrEqual:
                {
                    AddFilter(new Filter(OnlyFinalOrderWithValueGreaterOrEqualStatement, new DbDecimalParameter("@value", value)));
                    break;
                }
            }
        }

        /// <summary>
        /// The stored flag must equal 1 exactly; no parameter is needed.
        /// </summary>
        public void FilterFinalOrderMarkedForSettlement()
        {
            AddFilter(new Filter(OnlyMarkedForSettlementStatement));
        }

        /// <summary>
        /// Binds CustomerSTData.FlagOrderingBlocked as the mask, so the customer's sales-team
        /// record must have that flag set.
        /// </summary>
        public void FilterFinalOrdersCreatedOnCustomerWithDocumentBlock()
        {
            AddFilter(new Filter(OnlyWithOrderBlockStatement, new DbIntParameter("flagOrderBlock", CustomerSTData.FlagOrderingBlocked)));
        }


        /// <summary>
        /// Same mask, but the sales-team record must have none of its bits set.
        /// </summary>
        public void FilterFinalOrdersCreatedOnCustomerWithoutDocumentBlock()
        {
            AddFilter(new Filter(OnlyWithoutOrderBlockStatement, new DbIntParameter("flagOrderBlock", CustomerSTData.FlagOrderingBlocked)));
        }

        /// <summary>
        /// Returns "or" alternatives for the given approval statuses and adds the matching string
        /// parameters to the caller's list, so text and parameters stay in step.
        /// </summary>
        private string AddApprovalStatusesConditions(System.Collections.Generic.IEnumerable<OrderApprovalStatus> approvalStatuses, System.Collections.Generic.List<DbParameter> parameters)
        {
            var statement = string.Empty;
            var converter = new OrderApprovalStatusToDbValueConverter();
            // A status repeated in the input appends its fragment and a parameter with the same
            // name a second time; values missing from the switch add nothing.
            foreach (var approvalStatus in approvalStatuses)
            {
                switch (approvalStatus)
                {
                    case OrderApprovalStatus.NotDetermined:
                    {
                        statement += OnlyOrderApprovalStatusNotDeterminedStatement;
                        parameters.Add(new DbStringParameter("filterOrderApprovalStatusNotDetermined", converter.Convert(approvalStatus)));
                        break;
                    }
                    case OrderApprovalStatus.WaitingForApproval:
                    {
                        statement += OnlyOrderApprovalStatusWaitingForApprovalStatement;
                        parameters.Add(new DbStringParameter("filterOrderApprovalStatusWaitingForApproval", converter.Convert(approvalStatus)));
                        break;
                    }
                    case OrderApprovalStatus.Approved:
                    {
                        statement += OnlyOrderApprovalStatusApprovedStatement;
                        parameters.Add(new DbStringParameter("filterOrderApprovalStatusApproved", converter.Convert(approvalStatus)));
                        break;
                    }
                    case OrderApprovalStatus.Rejected:
                    {
                        statement += OnlyOrderApprovalStatusRejectedStatement;
                        parameters.Add(new DbStringParameter("filterOrderApprovalStatusRejected", converter.Convert(approvalStatus)));
                        break;
                    }
                    case OrderApprovalStatus.NotApplicable:
                    {
                        statement += OnlyOrderApprovalStatusNotApplicableStatement;
                        parameters.Add(new DbStringParameter("filterOrderApprovalStatusNotApplicable", converter.Convert(approvalStatus)));
                        break;
                    }
                }

            }

            return statement;
        }

        /// <summary>
        /// Returns "or" alternatives for the given order statuses and adds each one's converted
        /// database value to the caller's parameter list under a name fixed per status.
        /// </summary>
        private string AddStatusesConditions(System.Collections.Generic.IEnumerable<OrderStatus> statuses, System.Collections.Generic.List<DbParameter> parameters)
        {
            var statement = string.Empty;
            var converter = new OrderStatusToDbValueConverter();
            // As with approval statuses, a repeated status adds a second parameter with the same
            // name, and unhandled statuses add nothing.
            foreach (var status in statuses)
            {
                switch (status)
                {
                    case OrderStatus.Created:
                    {
                        statement += OnlyOrderStatusCreatedStatement;
                        parameters.Add(new DbStringParameter("filterOrderStatusCreated", converter.Convert(status)));
                        break;
                    }
                    case OrderStatus.Cancelled:
                    {
                        statement += OnlyOrderStatusCancelledStatement;
                        parameters.Add(new DbStringParameter("filterOrderStatusCancelled", converter.Convert(status)));
                        break;
                    }
                    case OrderStatus.Accepted:
                    {
                        statement += OnlyOrderStatusAcceptedStatement;
                        parameters.Add(new DbStringParameter("filterOrderStatusAccepted", converter.Convert(status)));
                        break;
                    }
                    case OrderStatus.Delivered:
                    {
                        statement += OnlyOrderStatusDeliveredStatement;
                        parameters.Add(new DbStringParameter("filterOrderStatusDelivered", converter.Convert(status)));
                        break;
                    }
                    case OrderStatus.Shipped:
                    {
                        statement += OnlyOrderStatusShippededStatement;
                        parameters.Add(new DbStringParameter("filterOrderStatusShipped", converter.Convert(status)));
                        break;
                    }
                }

            }

            return statement;
        }
    }
}
