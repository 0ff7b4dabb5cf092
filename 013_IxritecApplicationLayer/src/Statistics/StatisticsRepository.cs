/*
 * Builds the statistics data sets for a user: receivable and outgoing payments, final orders and
 * compensations, booking sheet orders, expenses, activity cost centers, completed customer tasks
 * and recommendation logs. Each public entry point turns three inputs into a business-layer filter
 * builder: the statistics restriction (the current activity or an optional date range), the filter
 * settings and the fulltext term. It loads a business-layer collection with that builder and wraps
 * each loaded item in an application-layer object. Small switch helpers map the enum values in the
 * settings to business-layer enums, and several statistics statuses expand into pairs of document
 * status and approval status. Orders and compensations first get a filter without any status
 * condition, and the status conditions are added to it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Compensations;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Expenses;
using Ixritec.ApplicationLayer.Payments;
using Ixritec.ApplicationLayer.ReceivablePayments;
using Ixritec.ApplicationLayer.Recommendations;
using Ixritec.ApplicationLayer.Statistics.Filters;
using Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.ApplicationLayer.Tasks.Data;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Statistics
{
    internal partial class StatisticsRepository
    {
        /// <summary>
        /// Loads receivable payments in Created status, limited either to the current activity or
        /// to a payment date range, and optionally to one customer and a fulltext term. Any
        /// restriction whose Type is not CurrentActivity is cast to
        /// DateRangeStatisticsDataRestriction, so another subtype would raise InvalidCastException
        /// here. The same rule holds for every method below that branches on the restriction type.
        /// </summary>
        internal List<HistoricalReceivablePayment> LoadHistoricalReceivablePaymentCollection(User user, string fulltextSearch, StatisticsDataRestriction statisticsRestriction, StatisticsFilterSettings statisticsFilterSettings)
        {
            var result = new List<HistoricalReceivablePayment>();

            // The collection comes from the user's business object; LoadItems fills it with the
            // filter built below, and the loop then reads its items.
            var receivablePayments = user.BlUser.ReceivablePayments;

            var filter = new BusinessLayer.ReceivablePayments.HistoricalReceivablePaymentCollectionFilterBuilder();

            if (statisticsRestriction.Type == StatisticsDataRestrictionType.CurrentActivity)
            {
                var restriction = (CurrentActivityStatisticsDataRestriction)statisticsRestriction;
                // The activity restriction takes the place of any date condition; the filter
                // receives the business-layer activity held by the restriction.
                filter.FilterHistoricalPaymentsCreatedOnActivity(restriction.Activity.CustomerActivityBl);
            }
            else
            {
                var restriction = (DateRangeStatisticsDataRestriction)statisticsRestriction;

                // When both bounds are null no date condition is added, so a date-range
                // restriction without dates loads payments of any date.
                if (restriction.From.HasValue || restriction.Till.HasValue)
                {
                    filter.FilterHistoricalPaymentsWherePaymentDateIsBetween(restriction.From, restriction.Till);
                }
            }

            if (statisticsFilterSettings.Customer != null)
            {
                // The single selected customer goes in as a one-element array because the builder
                // takes a set of customers.
                filter.FilterHistoricalPaymentsForCustomers(new[] { statisticsFilterSettings.Customer });
            }

            if (!string.IsNullOrEmpty(fulltextSearch))
            {
                filter.FilterHistoricalPaymentsUsingFulltext(fulltextSearch);
            }

            // The Created status is applied every time, because the settings offer no receivable
            // payment status choice.
            filter.FilterHistoricalPaymentsWithStatus(BusinessLayer.ReceivablePayments.ReceivablePaymentStatus.Created);

            receivablePayments.LoadItems(filter);

            // Each loaded business payment becomes one HistoricalReceivablePayment; an empty load
            // gives an empty list, not null.
            foreach (var receivablePayment in receivablePayments)
            {
                result.Add(new HistoricalReceivablePayment(receivablePayment));
            }

            return result;
        }

        /// <summary>
        /// Returns the loaded business-layer collection itself rather than wrapped items. A null or
        /// empty OrderStatuses list means every business-layer order status. Otherwise the
        /// selection splits into two groups. Shipped-like statuses (Accepted, Delivered, Shipped)
        /// map directly to order statuses. Created-like statuses (Created, Approved,
        /// WaitingForApproval, Rejected) map to order status Created plus approval statuses.
        /// </summary>
        internal BusinessLayer.Documents.Orders.FinalOrderCollection GetLoadedFinalOrderCollection(
            User user, 
            string fulltextSearch, 
            StatisticsDataRestriction statisticsRestriction,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            var filter = CreateFilterOrderFilterExceptStatus(statisticsRestriction, statisticsFilterSettings);

            if (!string.IsNullOrEmpty(fulltextSearch))
            {
                filter.FilterFinalOrdersUsingFulltext(fulltextSearch);
            }

            if (statisticsFilterSettings.OrderStatuses == null || statisticsFilterSettings.OrderStatuses.Count <= 0)
            {
                PrepareOrderFilterWithAllStatuses(filter);
            }
            else
            {
                #region Filter prepare

                // Example: a selection of [Shipped, Approved] sets both flags, so the combined
                // builder call is used; [Shipped] alone sets only the first flag.
                var statusIndicatingWePrepareOrderWithDeliveredShippedAndAccepted = statisticsFilterSettings.OrderStatuses.Any(x => x == OrderStatus.Accepted || x == OrderStatus.Delivered || x == OrderStatus.Shipped);
                var statusIndicatingWePrepareOrderWithCreatedStatuses = statisticsFilterSettings.OrderStatuses.Any(x => x == OrderStatus.Created || x == OrderStatus.Approved || x == OrderStatus.WaitingForApproval || x == OrderStatus.Rejected);

                if (statusIndicatingWePrepareOrderWithDeliveredShippedAndAccepted && statusIndicatingWePrepareOrderWithCreatedStatuses)
                {
                    // Both groups are handed to one builder call together with both mapped lists,
                    // instead of calling the two single-group helpers one after the other on the
                    // same builder.
                    PrepareOrderFilterFinalOrdersWithStatusesOrWithCreateStatusWithApprovalStatuses(filter, statisticsFilterSettings);
                }
                else
                {
                    // In this branch at most one flag is true. If the selection holds only
                    // statuses outside both groups, no status condition is added at all.
                    if (statusIndicatingWePrepareOrderWithDeliveredShippedAndAccepted)
                    {
                        PrepareOrderFilterWithDeliveredShippedAndAcceptedStatuses(filter, statisticsFilterSettings);
                    }

                    if (statusIndicatingWePrepareOrderWithCreatedStatuses)
                    {
                        PrepareOrderFilterWithCreatedStatuses(filter, statisticsFilterSettings);
                    }
                }

                #endregion
            }

            // A new collection is created on each call, so results are not shared between calls.
            var result = new BusinessLayer.Documents.Orders.FinalOrderCollection();

            result.LoadItems(filter);

            return result;
        }

        /// <summary>
        /// Compensations can load in two passes that append to the same result list. One pass
        /// covers Accepted and Delivered, the other the created-like statuses, and each pass uses
        /// its own filter builder.
        /// </summary>
        internal List<FinalCompensation> LoadFinalCompensations(
            User user,
            string fulltextSearch,
            StatisticsDataRestriction statisticsRestriction,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            var result = new List<FinalCompensation>();

            var filter = CreateFilterCompensationFilterExceptStatus(statisticsRestriction, statisticsFilterSettings);

            if (!string.IsNullOrEmpty(fulltextSearch))
            {
                filter.FilterFinalCompensationsUsingFulltext(fulltextSearch);
            }

            if (statisticsFilterSettings.CompensationStatuses == null || statisticsFilterSettings.CompensationStatuses.Count <= 0)
            {
                // A null or empty selection loads compensations of every business-layer
                // compensation status in one pass.
                PrepareCompensationFilterWithAllStatuses(filter);

                LoadFinalCompensationsFromCollection(filter, result);
            }
            else
            {
                if (statisticsFilterSettings.CompensationStatuses.Any(x => x == CompensationStatus.Accepted || x == CompensationStatus.Delivered))
                {
                    // The first pass reuses the filter that already carries the restriction,
                    // settings and fulltext conditions.
                    PrepareCompensationFilterWithDeliveredAndAcceptedStatuses(filter, statisticsFilterSettings);

                    LoadFinalCompensationsFromCollection(filter, result);
                }

                if (statisticsFilterSettings.CompensationStatuses.Any(x => x == CompensationStatus.Created || x == CompensationStatus.Approved || x == CompensationStatus.WaitingForApproval || x == CompensationStatus.Rejected))
                {
                    // A second builder is built from scratch because the first one already carries
                    // the Accepted/Delivered status condition, so the fulltext term must be added
                    // again. Example: [Delivered, Approved] runs both passes. The first uses
                    // status Delivered, the second status Created with approval Approved, and the
                    // results are concatenated.
                    var createdStatusFilter = CreateFilterCompensationFilterExceptStatus(statisticsRestriction, statisticsFilterSettings);

                    if (!string.IsNullOrEmpty(fulltextSearch))
                    {
                        createdStatusFilter.FilterFinalCompensationsUsingFulltext(fulltextSearch);
                    }

                    PrepareCompensationFilterWithCreatedStatuses(createdStatusFilter, statisticsFilterSettings);

                    LoadFinalCompensationsFromCollection(createdStatusFilter, result);
                }
            }

            return result;
        }

        internal List<BookingSheetOrder> LoadFinalBookingSheetOrders(
            User user,
            string fulltextSearch,
            StatisticsDataRestriction statisticsRestriction,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            var result = new List<BookingSheetOrder>();

            // All the filter rules for booking sheet orders, fulltext included, sit in
            // CreateFilterBookingSheetOrderFilter. Wrapping by sheet type happens in
            // LoadFinalBookingSheetOrdersFromCollection.
            var filter = CreateFilterBookingSheetOrderFilter(user, statisticsRestriction, fulltextSearch, statisticsFilterSettings);

            LoadFinalBookingSheetOrdersFromCollection(user, filter, result);

            return result;
        }

        /// <summary>
        /// Expenses take no fulltext term; only the restriction, the expense types and the budget
        /// shape the filter.
        /// </summary>
        internal List<Expense> LoadExpenses(
            User user,
            StatisticsDataRestriction statisticsRestriction,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            var result = new List<Expense>();

            var filter = CreateExpenseFilter(statisticsRestriction, statisticsFilterSettings);

            LoadExpensesFromCollection(user, filter, result);

            return result;
        }

        /// <summary>
        /// The approval status selection is used twice: first in the query filter, then after
        /// loading, where it decides which wrapper each payment gets and whether the payment is
        /// kept.
        /// </summary>
        internal List<HistoricalPaymentBase> LoadHistoricalOutgoingPayments(User user, string fulltextSearch, StatisticsDataRestriction statisticsRestriction, StatisticsFilterSettings statisticsFilterSettings)
        {
            var result = new List<HistoricalPaymentBase>();

            var outgoingPaymentsFilter = CreateOutgoingPaymentsFilter(statisticsRestriction, fulltextSearch, statisticsFilterSettings);

            LoadHistoricalOutgoingPaymentsCollection(user, outgoingPaymentsFilter, result, statisticsFilterSettings.ApprovalPaymentStatuses);

            return result;
        }

        /// <summary>
        /// Cost centers are gathered through activities rather than queried directly. The
        /// current-activity restriction yields just that activity, and a date range yields customer
        /// activities loaded with CreateFilterActivities.
        /// </summary>
        internal List<ActivityCostCenter> LoadActivityCostCenterCollection(
            User user,
            string fulltextSearch,
            StatisticsDataRestriction statisticsRestriction,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            var result = new List<ActivityCostCenter>();

            IEnumerable<BusinessLayer.Activities.Activity> activities;

            if (statisticsRestriction.Type == StatisticsDataRestrictionType.CurrentActivity)
            {
                var restriction = (CurrentActivityStatisticsDataRestriction)statisticsRestriction;

                // A one-element list lets both branches feed LoadActivityCostCenters through the
                // same IEnumerable.
                activities = new List<BusinessLayer.Activities.Activity> { restriction.Activity.CustomerActivityBl };
            }
            else
            {
                var restriction = (DateRangeStatisticsDataRestriction)statisticsRestriction;

                var activityFilter = CreateFilterActivities(restriction.From, restriction.Till, statisticsFilterSettings);

                // The activity collection is bound to the user's business object and loaded with
                // the date and customer filter.
                var activityCollection = new BusinessLayer.Activities.ActivityCollection(user.BlUser);
                activityCollection.LoadItems(activityFilter);

                activities = activityCollection;
            }

            LoadActivityCostCenters(activities, result);

            return result;
        }

        /// <summary>
        /// Loads completed standard tasks and converts them to execution tasks.
        /// </summary>
        internal List<ExecutionTask> LoadCustomerRelatedTaskCollection(
            User user,
            string fulltextSearch,
            StatisticsDataRestriction statisticsRestriction,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            BusinessLayer.Activities.Activity activity = null;

            DateTime? from = null;
            DateTime? till = null;
            
            if (statisticsRestriction.Type == StatisticsDataRestrictionType.CurrentActivity)
            {
                // Activity and dates exclude each other: depending on the restriction type, either
                // the activity or both bounds stay null, and CreateTasksFilter chooses its
                // condition by whether the activity is null.
                activity = ((CurrentActivityStatisticsDataRestriction)statisticsRestriction).Activity.CustomerActivityBl;
            }
            else
            {
                var restriction = (DateRangeStatisticsDataRestriction)statisticsRestriction;

                from = restriction.From;
                till = restriction.Till;
            }
            
            // filter
            var filter = CreateTasksFilter(fulltextSearch, statisticsFilterSettings, from, till, activity);

            // load
            var allUserTasks = LoadCustomerRelatedTasks(user, filter);

            // prepare
            return statisticsFilterSettings.TaskPriorities?.Any() == true ?
                    allUserTasks.FindAll(task => statisticsFilterSettings.TaskPriorities.Contains(task.Priority)).ToList() :
                    allUserTasks;
        }

        /// <summary>
        /// Splits the restriction as for tasks. Here the date condition is added only when at least
        /// one bound is set (see CreateRecommendationLogsFilter).
        /// </summary>
        internal List<RecommendationLog> LoadRecommendationLogCollection(
            User user,
            string fulltextSearch,
            StatisticsDataRestriction statisticsRestriction,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            BusinessLayer.Activities.CustomerActivity activity = null;

            DateTime? from = null;
            DateTime? till = null;

            if (statisticsRestriction.Type == StatisticsDataRestrictionType.CurrentActivity)
            {
                activity = ((CurrentActivityStatisticsDataRestriction)statisticsRestriction).Activity.CustomerActivityBl;
            }
            else
            {
                var restriction = (DateRangeStatisticsDataRestriction)statisticsRestriction;

                from = restriction.From;
                till = restriction.Till;
            }

            // filter
            var recommendationLogsFilter = CreateRecommendationLogsFilter(fulltextSearch, statisticsFilterSettings, from, till, activity);

            // load
            return LoadRecommendationLogs(user, recommendationLogsFilter);
        }

        /// <summary>
        /// Each activity is cast to CustomerActivity to reach its cost centers. Both sources supply
        /// customer activities: one passes CustomerActivityBl, the other loads with the
        /// FilterCustomerActivites condition. Any other activity type would raise
        /// InvalidCastException.
        /// </summary>
        private void LoadActivityCostCenters(IEnumerable<BusinessLayer.Activities.Activity> activities, List<ActivityCostCenter> result)
        {
            foreach (var activity in activities)
            {
                var activityCostCenters = ((BusinessLayer.Activities.CustomerActivity)activity).ActivityCostCenters;
                // Cost centers load per activity, one LoadItems call each, before being wrapped
                // and appended in activity order.
                activityCostCenters.LoadItems();

                result.AddRange(activityCostCenters.Select(x => new ActivityCostCenter(x)).ToList());
            }
        }

        private List<ExecutionTask> LoadCustomerRelatedTasks(User user, BusinessLayer.Tasks.UserTaskLogCollectionFilterBuilder filter)
        {
            // The repository is built from the session's current customer activity, not from the
            // restricted activity; here it is used only to convert business tasks with
            // ToAlExecutionTask.
            var taskRepository = new TaskRepository(ApplicationSessionContext.Instance.CurrentCustomerActivity);

            var logCollection = user.BlUser.TaskLogCollection;
            logCollection.LoadItems(filter);

            var tasks = new List<ExecutionTask>();

            foreach (var userTask in logCollection)
            {
                // A log entry without a task, or a task without a customer, gets a null customer
                // wrapper instead of failing.
                var customer = userTask.Task?.Customer;
                var alCustomer = customer == null ? null : new Customer(customer);

                var logTaskEntity = taskRepository.ToAlExecutionTask(userTask.Task, null, alCustomer, null, null);

                // Entries the repository cannot convert come back null and are skipped.
                if (logTaskEntity != null)
                {
                    tasks.Add(logTaskEntity);
                }
            }

            return tasks;
        }

        private List<RecommendationLog> LoadRecommendationLogs(User user, BusinessLayer.Recommendations.RecommendationLogCollectionFilterBuilder recommendationLogCollectionFilterBuilder)
        {
            // Logs come from the user's own recommendation log collection, loaded with the given
            // filter and wrapped one by one into a new list.
            var logCollection = user.BlUser.RecommendationLogs;
            logCollection.LoadItems(recommendationLogCollectionFilterBuilder);

            return logCollection.Select(x => new RecommendationLog(x)).ToList();
        }

        /// <summary>
        /// Builds the order filter with every condition except status, so the caller can add the
        /// status logic it needs. The restriction gives either the activity or a created-date
        /// range. Sales teams, customer, order types and wholesaler are each added only when set.
        /// </summary>
        private BusinessLayer.Documents.Orders.FinalOrderCollectionFilterBuilder CreateFilterOrderFilterExceptStatus(StatisticsDataRestriction statisticsRestriction, StatisticsFilterSettings statisticsFilterSettings)
        {
            var filter = new BusinessLayer.Documents.Orders.FinalOrderCollectionFilterBuilder();

            if (statisticsRestriction.Type == StatisticsDataRestrictionType.CurrentActivity)
            {
                var restriction = (CurrentActivityStatisticsDataRestriction)statisticsRestriction;
                filter.FilterFinalOrdersCreatedOnActivity(restriction.Activity.CustomerActivityBl);
            }
            else
            {
                var restriction = (DateRangeStatisticsDataRestriction)statisticsRestriction;

                if (restriction.From.HasValue || restriction.Till.HasValue)
                {
                    filter.FilterFinalOrdersWhereCreatedDateIsBetween(restriction.From, restriction.Till);
                }
            }

            // A null list and an empty list both mean no sales team condition, as with the other
            // list settings.
            if (statisticsFilterSettings.SalesTeams != null && statisticsFilterSettings.SalesTeams.Count > 0)
            {
                filter.FilterFinalOrdersCreatedForSalesTeams(statisticsFilterSettings.SalesTeams);
            }

            if (statisticsFilterSettings.Customer != null)
            {
                filter.FilterFinalOrdersCreatedForCustomers(new[] { statisticsFilterSettings.Customer });
            }

            if (statisticsFilterSettings.OrderTypes != null && statisticsFilterSettings.OrderTypes.Count > 0)
            {
                filter.FilterFinalOrdersWithTypes(statisticsFilterSettings.OrderTypes);
            }

            if (statisticsFilterSettings.Wholesaler != null)
            {
                filter.FilterFinalOrdersCreatedForWholesalers(new[] { statisticsFilterSettings.Wholesaler });
            }

            if (statisticsFilterSettings.OrderMyOnly)
            {
                // The "my orders only" flag uses the session's current user, since this helper
                // receives no user.
                filter.FilterFinalOrdersCreatedByUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            }

            return filter;
        }

        /// <summary>
        /// Maps only the shipped-like part of the selection; created-like statuses in the same list
        /// are ignored here.
        /// </summary>
        private void PrepareOrderFilterWithDeliveredShippedAndAcceptedStatuses(BusinessLayer.Documents.Orders.FinalOrderCollectionFilterBuilder filter, StatisticsFilterSettings statisticsFilterSettings)
        {
            var orderStatuses = PrepareOrderFilterStatusesDeliveredShippedAndAccepted(statisticsFilterSettings.OrderStatuses);

            filter.FilterFinalOrdersWithStatuses(orderStatuses);
        }

        /// <summary>
        /// Statuses other than Accepted, Delivered and Shipped match no case and are dropped
        /// without error. Example: [Accepted, Created, Shipped] gives [Accepted, Shipped].
        /// </summary>
        private static List<BusinessLayer.Documents.Orders.OrderStatus> PrepareOrderFilterStatusesDeliveredShippedAndAccepted(List<OrderStatus> orderStatuses)
        {
            List<BusinessLayer.Documents.Orders.OrderStatus> result = new List<BusinessLayer.Documents.Orders.OrderStatus>();

            foreach (var statusOfGivenFilterSettings in orderStatuses)
            {
                switch (statusOfGivenFilterSettings)
                {
                    case OrderStatus.Accepted:
                        result.Add(BusinessLayer.Documents.Orders.OrderStatus.Accepted);
                        break;
                    case OrderStatus.Delivered:
                        result.Add(BusinessLayer.Documents.Orders.OrderStatus.Delivered);
                        break;
                    case OrderStatus.Shipped:
                        result.Add(BusinessLayer.Documents.Orders.OrderStatus.Shipped);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Every created-like selection maps to business-layer order status Created, and approval
        /// status narrows it down. Approved, Rejected and WaitingForApproval differ only in the
        /// approval status.
        /// </summary>
        private void PrepareOrderFilterWithCreatedStatuses(BusinessLayer.Documents.Orders.FinalOrderCollectionFilterBuilder filter, StatisticsFilterSettings statisticsFilterSettings)
        {
            var orderApprovalStatuses = PrepareOrderFilterApprovalStatuses(statisticsFilterSettings.OrderStatuses);

            filter.FilterFinalOrdersWithStatuses(new[] { BusinessLayer.Documents.Orders.OrderStatus.Created });

            filter.FilterFinalOrdersWithApprovalStatuses(orderApprovalStatuses);
        }

        /// <summary>
        /// Created maps to two approval statuses, NotDetermined and Rejected, so choosing Created
        /// also brings in rejected orders. Example: [Created, Approved] gives [NotDetermined,
        /// Rejected, Approved]. Shipped-like statuses are skipped.
        /// </summary>
        private List<BusinessLayer.Documents.Orders.Repository.OrderApprovalStatus> PrepareOrderFilterApprovalStatuses(List<OrderStatus> orderStatuses)
        {
            List<BusinessLayer.Documents.Orders.Repository.OrderApprovalStatus> result = new List<BusinessLayer.Documents.Orders.Repository.OrderApprovalStatus>();

            foreach (var statusOfGivenFilterSettings in orderStatuses)
            {
                switch (statusOfGivenFilterSettings)
                {
                    case OrderStatus.Created:
                        result.Add(BusinessLayer.Documents.Orders.Repository.OrderApprovalStatus.NotDetermined);
                        result.Add(BusinessLayer.Documents.Orders.Repository.OrderApprovalStatus.Rejected);
                        break;
                    case OrderStatus.WaitingForApproval:
                        result.Add(BusinessLayer.Documents.Orders.Repository.OrderApprovalStatus.WaitingForApproval);
                        break;
                    case OrderStatus.Approved:
                        result.Add(BusinessLayer.Documents.Orders.Repository.OrderApprovalStatus.Approved);
                        break;
                    case OrderStatus.Rejected:
                        result.Add(BusinessLayer.Documents.Orders.Repository.OrderApprovalStatus.Rejected);
                        break;
                }
            }

            return result;
        }

        private void PrepareOrderFilterFinalOrdersWithStatusesOrWithCreateStatusWithApprovalStatuses(
            BusinessLayer.Documents.Orders.FinalOrderCollectionFilterBuilder filter,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            // Both mappings run over the same full selection; each ignores the other group's
            // statuses, so the two lists are built independently.
            var orderStatuses = PrepareOrderFilterStatusesDeliveredShippedAndAccepted(statisticsFilterSettings.OrderStatuses);
            var orderApprovalStatuses = PrepareOrderFilterApprovalStatuses(statisticsFilterSettings.OrderStatuses);

            filter.FilterFinalOrdersWithStatusesOrWithCreateStatusWithApprovalStatuses(orderStatuses, orderApprovalStatuses);
        }

        /// <summary>
        /// No status selected means every order status, so the filter lists them all.
        /// </summary>
        private void PrepareOrderFilterWithAllStatuses(BusinessLayer.Documents.Orders.FinalOrderCollectionFilterBuilder filter)
        {
            // Enum.GetValues lists all declared values of the business-layer enum, so adding a
            // value there widens this default without a code change.
            filter.FilterFinalOrdersWithStatuses(Enum.GetValues(typeof(BusinessLayer.Documents.Orders.OrderStatus)).Cast<BusinessLayer.Documents.Orders.OrderStatus>());
        }

        /// <summary>
        /// Compensation counterpart of CreateFilterOrderFilterExceptStatus. It handles the
        /// restriction the same way and adds optional sales teams, customer, types and the "my
        /// only" flag, but has no wholesaler condition. LoadFinalCompensations may call it twice to
        /// get two independent builders.
        /// </summary>
        private BusinessLayer.Documents.Compensations.FinalCompensationCollectionFilterBuilder CreateFilterCompensationFilterExceptStatus(StatisticsDataRestriction statisticsRestriction, StatisticsFilterSettings statisticsFilterSettings)
        {
            var filter = new BusinessLayer.Documents.Compensations.FinalCompensationCollectionFilterBuilder();

            if (statisticsRestriction.Type == StatisticsDataRestrictionType.CurrentActivity)
            {
                var restriction = (CurrentActivityStatisticsDataRestriction)statisticsRestriction;
                filter.FilterFinalCompensationsCreatedOnActivity(restriction.Activity.CustomerActivityBl);
            }
            else
            {
                var restriction = (DateRangeStatisticsDataRestriction)statisticsRestriction;

                if (restriction.From.HasValue || restriction.Till.HasValue)
                {
                    // The date condition is added only when at least one bound is set; a one-sided
                    // range passes its null bound as is.
                    filter.FilterFinalCompensationsWhereCreatedDateIsBetween(restriction.From, restriction.Till);
                }
            }

            if (statisticsFilterSettings.SalesTeams != null && statisticsFilterSettings.SalesTeams.Count > 0)
            {
                filter.FilterFinalCompensationsCreatedForSalesTeams(statisticsFilterSettings.SalesTeams);
            }

            if (statisticsFilterSettings.Customer != null)
            {
                filter.FilterFinalCompensationsCreatedForCustomers(new[] { statisticsFilterSettings.Customer });
            }

            if (statisticsFilterSettings.CompensationTypes != null && statisticsFilterSettings.CompensationTypes.Count > 0)
            {
                filter.FilterFinalCompensationsWithTypes(statisticsFilterSettings.CompensationTypes);
            }

            if (statisticsFilterSettings.CompensationMyOnly)
            {
                // Uses the session's current user, as the order filter does.
                filter.FilterFinalCompensationsCreatedByUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            }

            return filter;
        }

        /// <summary>
        /// Builds the expense filter from the restriction, an optional list of expense types passed
        /// as an array, and an optional budget. No sales team, customer or fulltext conditions are
        /// built for expenses.
        /// </summary>
        private BusinessLayer.Expenses.ExpenseCollectionFilterBuilder CreateExpenseFilter(StatisticsDataRestriction statisticsRestriction, StatisticsFilterSettings statisticsFilterSettings)
        {
            var filter = new BusinessLayer.Expenses.ExpenseCollectionFilterBuilder();

            if (statisticsRestriction.Type == StatisticsDataRestrictionType.CurrentActivity)
            {
                var restriction = (CurrentActivityStatisticsDataRestriction)statisticsRestriction;
                filter.FilterExpensesCreatedOnActivity(restriction.Activity.CustomerActivityBl);
            }
            else
            {
                var restriction = (DateRangeStatisticsDataRestriction)statisticsRestriction;

                if (restriction.From.HasValue || restriction.Till.HasValue)
                {
                    filter.FilterExpensesWithCreatedDateBetween(restriction.From, restriction.Till);
                }
            }

            if (statisticsFilterSettings.ExpenseTypes != null && statisticsFilterSettings.ExpenseTypes.Count > 0)
            {
                filter.FilterExpensesWithTypes(statisticsFilterSettings.ExpenseTypes.ToArray());
            }

            if (statisticsFilterSettings.ExpenseBudget != null)
            {
                filter.FilterExpensesWithBudget(statisticsFilterSettings.ExpenseBudget);
            }
            
            return filter;
        }

        private BusinessLayer.Tasks.UserTaskLogCollectionFilterBuilder CreateTasksFilter(
            string fulltext, StatisticsFilterSettings statisticsFilterSettings, DateTime? from, DateTime? till, BusinessLayer.Activities.Activity activity)
        {
            var filter = new BusinessLayer.Tasks.UserTaskLogCollectionFilterBuilder();
            // Every task query keeps only standard, completed tasks, whatever the settings say.
            filter.FilterOnlyStandardTasks();
            filter.FilterOnlyCompletedTasks();

            if (activity != null)
            {
                // With an activity, only tasks filled on it are kept and the dates are ignored.
                filter.FilterOnlyTasksFilledOnActivity(activity);
            }
            else
            {
                // Without an activity the status-last-change range is added even when both bounds
                // are null, unlike the other filters here, which skip the call in that case.
                filter.FilterTasksWhereStatusLastChangeIsBetween(from, till);
            }
            
            //1. Customer
            if (statisticsFilterSettings.Customer != null)
            {
                filter.FilterOnlyCustomerTasks(statisticsFilterSettings.Customer);
            }

            //2. Fulltext
            if (!string.IsNullOrWhiteSpace(fulltext))
            {
                filter.FilterTasksUsingFulltext(fulltext);
            }

            //3. Task types
            if (statisticsFilterSettings.TaskTypes != null && statisticsFilterSettings.TaskTypes.Count > 0)
            {
                filter.FilterOnlyTasksWithTypes(statisticsFilterSettings.TaskTypes.ToArray());
            }

            //4. Task priorities
            if (statisticsFilterSettings.TaskPriorities != null && statisticsFilterSettings.TaskPriorities.Count > 0)
            {
                // Each priority is converted by its numeric value via ToBlPosMTaskPriority before
                // it goes to the builder.
                var taskPriorities = statisticsFilterSettings.TaskPriorities.Select(ToBlPosMTaskPriority).ToArray();
                filter.FilterTasksWithPriority(taskPriorities);
            }

            //5. Mandatory
            if (statisticsFilterSettings.TaskMandatory.HasValue)
            {
                // Reached only when TaskMandatory has a value: true keeps mandatory tasks and
                // false keeps the others, while null adds neither condition.
                if (statisticsFilterSettings.TaskMandatory.Value)
                {
                    filter.FilterOnlyMandatoryTasks();
                }
                else
                {
                    filter.FilterOnlyNotMandatoryTasks();
                }
            }

            return filter;
        }

        /// <summary>
        /// The activity takes precedence over the dates. Dates apply only when at least one bound
        /// is set. Customer, fulltext and sales teams are added only when present.
        /// </summary>
        private BusinessLayer.Recommendations.RecommendationLogCollectionFilterBuilder CreateRecommendationLogsFilter(
            string fulltext, StatisticsFilterSettings statisticsFilterSettings, DateTime? from, DateTime? till, BusinessLayer.Activities.CustomerActivity activity)
        {
            var filter = new BusinessLayer.Recommendations.RecommendationLogCollectionFilterBuilder();

            if (activity != null)
            {
                filter.FilterRecommendationLogsFilledOnActivity(activity);
            }
            else if (from.HasValue || till.HasValue)
            {
                filter.FilterRecommendationLogsWhereCreatedDateIsBetween(from, till);
            }

            //1. Customer
            if (statisticsFilterSettings.Customer != null)
            {
                filter.FilterRecommendationLogsForCustomers(new [] { statisticsFilterSettings.Customer });
            }

            //2. Fulltext
            if (!string.IsNullOrWhiteSpace(fulltext))
            {
                filter.FilterRecommendationLogsUsingFulltext(fulltext);
            }

            //3. Sales teams
            if (statisticsFilterSettings.SalesTeams != null && statisticsFilterSettings.SalesTeams.Count > 0)
            {
                filter.FilterRecommendationLogsForSalesTeams(statisticsFilterSettings.SalesTeams.ToArray());
            }

            return filter;
        }

        /// <summary>
        /// Builds the activity filter for the cost center statistics: an optional time span, an
        /// optional customer, and always the customer-activity condition, which the cast in
        /// LoadActivityCostCenters depends on.
        /// </summary>
        private BusinessLayer.Activities.ActivityCollectionFilterBuilder CreateFilterActivities(
            DateTime? from,
            DateTime? till,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            var filter = new BusinessLayer.Activities.ActivityCollectionFilterBuilder();

            if (from.HasValue || till.HasValue)
            {
                // A one-sided range, for example a from date with no till date, is passed as it
                // stands with its null bound.
                filter.FilterActivitiesWitihinTimeSpan(from, till);
            }

            if (statisticsFilterSettings.Customer != null)
            {
                filter.FilterActivitesForCustomer(statisticsFilterSettings.Customer);
            }

            filter.FilterCustomerActivites();

            return filter;
        }

        /// <summary>
        /// Same restriction rules as for orders and compensations; the definition types and order
        /// statuses apply only when some are selected.
        /// </summary>
        private BusinessLayer.BookingSheets.Order.BookingSheetOrderCollectionFilterBuilder CreateFilterBookingSheetOrderFilter(
            User user,
            StatisticsDataRestriction statisticsRestriction,
            string fulltextSearch,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            var filter = new BusinessLayer.BookingSheets.Order.BookingSheetOrderCollectionFilterBuilder();

            if (statisticsRestriction.Type == StatisticsDataRestrictionType.CurrentActivity)
            {
                var restriction = (CurrentActivityStatisticsDataRestriction)statisticsRestriction;
                // A current-activity restriction limits booking sheet orders to those created on
                // that activity; no date condition applies then.
                filter.FilterBookingSheetOrderCreatedOnActivity(restriction.Activity.CustomerActivityBl);
            }
            else
            {
                var restriction = (DateRangeStatisticsDataRestriction)statisticsRestriction;

                if (restriction.From.HasValue || restriction.Till.HasValue)
                {
                    filter.FilterBookingSheetOrderCreatedDateIsBetween(restriction.From, restriction.Till);
                }
            }

            if (!string.IsNullOrEmpty(fulltextSearch))
            {
                // For booking sheet orders the builder helper adds the fulltext term itself, while
                // for orders and compensations the public method adds it.
                filter.FilterBookingSheetOrdersUsingFulltext(fulltextSearch);
            }

            if (statisticsFilterSettings.SalesTeams != null && statisticsFilterSettings.SalesTeams.Count > 0)
            {
                filter.FilterBookingSheetOrdersBySalesTeam(statisticsFilterSettings.SalesTeams.ToArray());
            }

            if (statisticsFilterSettings.Customer != null)
            {
                filter.FilterBookingSheetOrderCreatedForCustomers(statisticsFilterSettings.Customer);
            }

            if (statisticsFilterSettings.BookingSheetDefinitionTypes != null && statisticsFilterSettings.BookingSheetDefinitionTypes.Count > 0)
            {
                // Definition types are mapped with PrepareBookingSheetDefinitionTypes, which
                // throws for any type other than Official or Suggested.
                filter.FilterBookingSheetOrdersWithDefinitionTypes(PrepareBookingSheetDefinitionTypes(statisticsFilterSettings.BookingSheetDefinitionTypes).ToArray());
            }

            if (statisticsFilterSettings.BookingSheetOrderStatuses != null && statisticsFilterSettings.BookingSheetOrderStatuses.Count > 0)
            {
                // Order statuses are cast directly between the two enums, which keeps their
                // numeric values, so the enums must share numbering for the intended statuses to
                // be selected.
                filter.FilterOrdersWithStatuses(statisticsFilterSettings.BookingSheetOrderStatuses.Select(x => (BusinessLayer.BookingSheets.Order.BookingSheetOrderStatus)x).ToArray());
            }

            return filter;
        }

        /// <summary>
        /// Example: [Suggested, Official] gives [Suggested, Official]. Any other value raises
        /// ArgumentException with the value's name as its message, so such a selection stops the
        /// whole load.
        /// </summary>
        private List<BusinessLayer.BookingSheets.Definition.BookingSheetType> PrepareBookingSheetDefinitionTypes(
            IEnumerable<BookingSheetType> statusesOfStatisticsFilterSettings)
        {
            var result = 
                new List<BusinessLayer.BookingSheets.Definition.BookingSheetType>();

            foreach (var statusOfGivenFilterSettings in statusesOfStatisticsFilterSettings)
            {
                switch (statusOfGivenFilterSettings)
                {
                    case BookingSheetType.Official:
                        result.Add(BusinessLayer.BookingSheets.Definition.BookingSheetType.Official);
                        break;
                    case BookingSheetType.Suggested:
                        result.Add(BusinessLayer.BookingSheets.Definition.BookingSheetType.Suggested);
                        break;
                    default:
                        throw new ArgumentException(statusOfGivenFilterSettings.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Maps each statistics approval status to business-layer approval statuses.
        /// WaitingForApproval and Created overlap in NotDetermined and NotApplicable, which is why
        /// Distinct runs at the end. Example: [WaitingForApproval, Created] adds six entries, and
        /// Distinct reduces them to [NotDetermined, NotApplicable, WaitingForApproval, NoStatus],
        /// keeping first-seen order.
        /// </summary>
        private List<BusinessLayer.Payments.ApprovalPaymentStatus> PrepareOutgoingPaymentStatuses(
            IEnumerable<ApprovalPaymentStatusForStatistics> statusesOfStatisticsFilterSettings)
        {
            var result = new List<BusinessLayer.Payments.ApprovalPaymentStatus>();

            foreach (var statusOfGivenFilterSettings in statusesOfStatisticsFilterSettings)
            {
                switch (statusOfGivenFilterSettings)
                {
                    case ApprovalPaymentStatusForStatistics.Approved:
                        result.Add(BusinessLayer.Payments.ApprovalPaymentStatus.Approved);
                        break;

                    case ApprovalPaymentStatusForStatistics.WaitingForApproval:
                        result.Add(BusinessLayer.Payments.ApprovalPaymentStatus.NotDetermined);
                        result.Add(BusinessLayer.Payments.ApprovalPaymentStatus.NotApplicable);
                        result.Add(BusinessLayer.Payments.ApprovalPaymentStatus.WaitingForApproval);
                        break;

                    case ApprovalPaymentStatusForStatistics.Created:
                        result.Add(BusinessLayer.Payments.ApprovalPaymentStatus.NotApplicable);
                        result.Add(BusinessLayer.Payments.ApprovalPaymentStatus.NoStatus);
                        result.Add(BusinessLayer.Payments.ApprovalPaymentStatus.NotDetermined);
                        break;

                    default:
                        // An unmapped value raises ArgumentException named after the value instead
                        // of being skipped.
                        throw new ArgumentException(statusOfGivenFilterSettings.ToString());
                }
            }

            return result.Distinct().ToList();
        }
        
        /// <summary>
        /// Builds the outgoing payment filter from the fulltext term, the restriction, sales teams,
        /// customer, approval statuses and payment types, each added only when set. It always
        /// excludes cancelled payments.
        /// </summary>
        private BusinessLayer.Payments.HistoricalPaymentCollectionFilterBuilder CreateOutgoingPaymentsFilter(StatisticsDataRestriction statisticsRestriction, string fullTextSearch, StatisticsFilterSettings statisticsFilterSettings)
        {
            var filter = new BusinessLayer.Payments.HistoricalPaymentCollectionFilterBuilder();

            if (!string.IsNullOrWhiteSpace(fullTextSearch))
            {
                filter.FilterPaymentsUsingFulltext(fullTextSearch);
            }

            if (statisticsRestriction.Type == StatisticsDataRestrictionType.CurrentActivity)
            {
                var restriction = (CurrentActivityStatisticsDataRestriction)statisticsRestriction;
                filter.FilterPaymentsCreatedOnActivity(restriction.Activity.CustomerActivityBl);
            }
            else
            {
                var restriction = (DateRangeStatisticsDataRestriction)statisticsRestriction;

                if (restriction.From.HasValue || restriction.Till.HasValue)
                {
                    filter.FilterPaymentsOnlyCreatedDateBetween(restriction.From, restriction.Till);
                }
            }

            //1. Sales teams
            if (statisticsFilterSettings.SalesTeams != null && statisticsFilterSettings.SalesTeams.Count > 0)
            {
                filter.FilterPaymentsOnlySalesTeams(statisticsFilterSettings.SalesTeams.ToArray());
            }

            //2. Customer
            if (statisticsFilterSettings.Customer != null)
            {
                filter.FilterPaymentsOnlyCustomers(new[] { statisticsFilterSettings.Customer });
            }

            //3. Approval statuses
            if (statisticsFilterSettings.ApprovalPaymentStatuses != null && statisticsFilterSettings.ApprovalPaymentStatuses.Count > 0
                && statisticsFilterSettings.ApprovalPaymentStatuses.Count != 3)
            {
                // Skipped when the selection is empty or holds exactly three entries; a
                // three-entry selection is treated like no selection and loads every approval
                // status. LoadHistoricalOutgoingPaymentsCollection then sorts the loaded payments
                // into wrappers.
                filter.FilterPaymentsWithApprovalStatuses(PrepareOutgoingPaymentStatuses(statisticsFilterSettings.ApprovalPaymentStatuses));
            }

            //4. Payment types
            if (statisticsFilterSettings.PaymentTypes != null && statisticsFilterSettings.PaymentTypes.Count > 0)
            {
                // Each selected payment type contributes its business-layer method type.
                filter.FilterPaymentsOnlyWithPaymentTypes(statisticsFilterSettings.PaymentTypes.Select(x => x.BlPaymentMethodType).ToArray());
            }
            
            // Cancelled payments are excluded whatever the other settings say.
            filter.FilterPaymentsNotCancelled();

            return filter;
        }

        /// <summary>
        /// Appends to the caller's list instead of returning a new one, so LoadFinalCompensations
        /// can call it twice into the same result.
        /// </summary>
        private void LoadFinalCompensationsFromCollection(BusinessLayer.Documents.Compensations.FinalCompensationCollectionFilterBuilder filter,
            List<FinalCompensation> result)
        {
            var loadedFinalCompensationCollection =
                new BusinessLayer.Documents.Compensations.FinalCompensationCollection();

            loadedFinalCompensationCollection.LoadItems(filter);

            foreach (var item in loadedFinalCompensationCollection)
            {
                result.Add(new FinalCompensation(item));
            }
        }

        /// <summary>
        /// After loading, each payment is wrapped as HistoricalPayment, RejectedPayment or
        /// WaitingForApprovalPayment. With one or two approval statuses selected,
        /// CreateFilteredPayment picks the wrapper and may return null to drop the payment. In all
        /// other cases the wrapper follows the payment's own approval status and method type.
        /// </summary>
        private void LoadHistoricalOutgoingPaymentsCollection(User user,
            BusinessLayer.Payments.HistoricalPaymentCollectionFilterBuilder filter, List<HistoricalPaymentBase> result,
            List<ApprovalPaymentStatusForStatistics> approvalPaymentStatuses)
        {
            var payments = user.BlUser.Payments;
            payments.LoadItems(filter);

            foreach (var payment in payments)
            {
                HistoricalPaymentBase filteredPayment;
                
                if (approvalPaymentStatuses != null && approvalPaymentStatuses.Count > 0 && approvalPaymentStatuses.Count < 3)
                {
                    // One or two selected statuses route here; the query has already been narrowed
                    // by the same selection through PrepareOutgoingPaymentStatuses.
                    filteredPayment = CreateFilteredPayment(approvalPaymentStatuses, payment);
                }
                else if ((payment.ApprovalStatus == BusinessLayer.Payments.ApprovalPaymentStatus.Approved ||
                    payment.ApprovalStatus == BusinessLayer.Payments.ApprovalPaymentStatus.NoStatus) &&
                    payment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.NonCheck || payment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.Check)
                {
                    filteredPayment = HistoricalPayment.Create(payment, new Customer(payment.Customer));
                }
                else if (payment.ApprovalStatus == BusinessLayer.Payments.ApprovalPaymentStatus.Rejected)
                {
                    // Payments not taken by the condition above but with Rejected approval are
                    // shown as rejected, and all remaining ones as waiting for approval.
                    filteredPayment = RejectedPayment.Create(payment, new Customer(payment.Customer));
                }
                else
                {
                    filteredPayment = WaitingForApprovalPayment.Create(payment, new Customer(payment.Customer));
                }

                // Only CreateFilteredPayment can yield null here; such payments are left out of
                // the result.
                if (filteredPayment != null)
                {
                    result.Add(filteredPayment);
                }
            }
        }

        /// <summary>
        /// Decides the wrapper for one payment when one or two approval statuses are selected, and
        /// returns null to exclude it. Cases are checked in order: single selections compare the
        /// first element with Count 1, pairs are tested with Contains. Lists that fit no case, such
        /// as one holding the same status twice, give null.
        /// </summary>
        private static HistoricalPaymentBase CreateFilteredPayment(List<ApprovalPaymentStatusForStatistics> approvalPaymentStatuses, BusinessLayer.Payments.HistoricalPayment historicalPayment)
        {
            HistoricalPaymentBase filteredPayment = null;
            
            // first case - Created status filter 
            if (approvalPaymentStatuses.Count == 1 && approvalPaymentStatuses[0] == ApprovalPaymentStatusForStatistics.Created)
            {
                if (historicalPayment.ApprovalStatus == BusinessLayer.Payments.ApprovalPaymentStatus.NoStatus &&
                    historicalPayment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.NonCheck ||
                    historicalPayment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.Check)
                {
                    filteredPayment = HistoricalPayment.Create(historicalPayment, new Customer(historicalPayment.Customer));
                }
            }
            //second case - WaitingForApproval status filter
            else if (approvalPaymentStatuses.Count == 1 && approvalPaymentStatuses[0] == ApprovalPaymentStatusForStatistics.WaitingForApproval)
            {
                // For a WaitingForApproval-only selection, only NonCheck payments are kept,
                // wrapped as waiting for approval; others return null.
                if (historicalPayment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.NonCheck)
                {
                    filteredPayment = WaitingForApprovalPayment.Create(historicalPayment, new Customer(historicalPayment.Customer));
                }
            }
            // third case - Created and Approved status filters
            else if (approvalPaymentStatuses.Contains(ApprovalPaymentStatusForStatistics.Created) &&
                     approvalPaymentStatuses.Contains(ApprovalPaymentStatusForStatistics.Approved))
            {
                if (historicalPayment.ApprovalStatus == BusinessLayer.Payments.ApprovalPaymentStatus.Approved ||
                    (historicalPayment.ApprovalStatus == BusinessLayer.Payments.ApprovalPaymentStatus.NoStatus &&
                     historicalPayment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.NonCheck ||
                     historicalPayment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.Check))
                {
                    filteredPayment = HistoricalPayment.Create(historicalPayment, new Customer(historicalPayment.Customer));
                }
            }
            // fourth case - only Approved status filter
            else if (approvalPaymentStatuses.Count == 1 && approvalPaymentStatuses[0] == ApprovalPaymentStatusForStatistics.Approved)
            {
                // For an Approved-only selection, the query filter already limits the approval
                // status to Approved, so every loaded payment is wrapped as historical without
                // further checks.
                filteredPayment = HistoricalPayment.Create(historicalPayment, new Customer(historicalPayment.Customer));
            }
            // fifth case - WaitingForApproval and Approved status filters
            else if (approvalPaymentStatuses.Contains(ApprovalPaymentStatusForStatistics.Approved) &&
                     approvalPaymentStatuses.Contains(ApprovalPaymentStatusForStatistics.WaitingForApproval))
            {
                // Approved payments and check payments count as historical. Everything else the
                // query returns is shown as waiting; from the mapping, that means NotDetermined,
                // NotApplicable or WaitingForApproval.
                if (historicalPayment.ApprovalStatus == BusinessLayer.Payments.ApprovalPaymentStatus.Approved ||
                    historicalPayment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.Check)
                {
                    filteredPayment = HistoricalPayment.Create(historicalPayment, new Customer(historicalPayment.Customer));
                }
                else
                {
                    filteredPayment = WaitingForApprovalPayment.Create(historicalPayment, new Customer(historicalPayment.Customer));
                }
            }
            // sixth case - Created and WaitingForApproval status filter 
            else if (approvalPaymentStatuses.Contains(ApprovalPaymentStatusForStatistics.Created) &&
                     approvalPaymentStatuses.Contains(ApprovalPaymentStatusForStatistics.WaitingForApproval))
            {
                // Check payments are historical and any other is waiting; the query has already
                // limited approval statuses to the union of the Created and WaitingForApproval
                // mappings.
                if (historicalPayment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.Check)
                {
                    filteredPayment = HistoricalPayment.Create(historicalPayment, new Customer(historicalPayment.Customer));
                }
                else
                {
                    filteredPayment = WaitingForApprovalPayment.Create(historicalPayment, new Customer(historicalPayment.Customer));
                }
            }
            return filteredPayment;
        }

        /// <summary>
        /// Each loaded order is cast to the concrete final class that matches its Type and wrapped.
        /// An order whose runtime class does not match its Type raises InvalidCastException, and a
        /// Type outside the three handled ones raises ArgumentException.
        /// </summary>
        private void LoadFinalBookingSheetOrdersFromCollection(User user,
            BusinessLayer.BookingSheets.Order.BookingSheetOrderCollectionFilterBuilder filter, List<BookingSheetOrder> result)
        {
            var bookingSheetOrders = user.BlUser.BookingSheetOrders;
            bookingSheetOrders.LoadItems(filter);

            foreach (var bookingSheetOrder in bookingSheetOrders)
            {
                var type = bookingSheetOrder.Type;
                switch (type)
                {
                    case BusinessLayer.BookingSheets.Definition.BookingSheetType.Suggested:
                        // The customer passed to Create is a new business-layer Customer built
                        // from the order customer's internal id, not the order's own customer
                        // object.
                        result.Add(FinalSuggestedBookingSheetOrder.Create((BusinessLayer.BookingSheets.Order.FinalSuggestedBookingSheetOrder)bookingSheetOrder, new BusinessLayer.Customers.Customer(bookingSheetOrder.Customer.CustomerInternalId)));
                        break;

                    case BusinessLayer.BookingSheets.Definition.BookingSheetType.Official:
                        result.Add(FinalOfficialBookingSheetOrder.Create((BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrder)bookingSheetOrder, new BusinessLayer.Customers.Customer(bookingSheetOrder.Customer.CustomerInternalId)));
                        break;

                    case BusinessLayer.BookingSheets.Definition.BookingSheetType.ConfirmedSuggested:
                        result.Add(FinalConfirmedSuggestedBookingSheetOrder.Create((BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrder)bookingSheetOrder, new BusinessLayer.Customers.Customer(bookingSheetOrder.Customer.CustomerInternalId)));
                        break;

                    default:
                        throw new ArgumentException(bookingSheetOrder.Type.ToString());
                }
            }
        }

        /// <summary>
        /// Every loaded expense is wrapped with Expense.Create, always with false as its second
        /// argument, and appended in load order.
        /// </summary>
        private void LoadExpensesFromCollection(User user,
            BusinessLayer.Expenses.ExpenseCollectionFilterBuilder filter, List<Expense> result)
        {
            var expenses = user.BlUser.Expenses;
            expenses.LoadItems(filter);

            foreach (var expenseItem in expenses)
            {
                result.Add(Expense.Create(expenseItem, false));
            }
        }
        
        private void PrepareCompensationFilterWithAllStatuses(BusinessLayer.Documents.Compensations.FinalCompensationCollectionFilterBuilder filter)
        {
            // A null or empty compensation status selection lists every business-layer
            // compensation status, as for orders.
            filter.FilterFinalCompensationsWithStatuses(Enum.GetValues(typeof(BusinessLayer.Documents.Compensations.CompensationStatus)).Cast<BusinessLayer.Documents.Compensations.CompensationStatus>());
        }

        /// <summary>
        /// Keeps only Accepted and Delivered from the selection; other statuses are skipped.
        /// Example: [Delivered, Created] gives [Delivered].
        /// </summary>
        private void PrepareCompensationFilterWithDeliveredAndAcceptedStatuses(BusinessLayer.Documents.Compensations.FinalCompensationCollectionFilterBuilder filter,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            List<BusinessLayer.Documents.Compensations.CompensationStatus> deliveredAndAcceptedStatus =
                new List<BusinessLayer.Documents.Compensations.CompensationStatus>();

            foreach (var status in statisticsFilterSettings.CompensationStatuses)
            {
                switch (status)
                {
                    case CompensationStatus.Accepted:
                        deliveredAndAcceptedStatus.Add(BusinessLayer.Documents.Compensations.CompensationStatus.Accepted);
                        break;
                    case CompensationStatus.Delivered:
                        deliveredAndAcceptedStatus.Add(BusinessLayer.Documents.Compensations.CompensationStatus.Delivered);
                        break;
                }
            }

            filter.FilterFinalCompensationsWithStatuses(deliveredAndAcceptedStatus);
        }

        /// <summary>
        /// Uses the same mapping as PrepareOrderFilterApprovalStatuses, but with compensation
        /// enums: Created adds NotDetermined and Rejected. The document status itself is fixed to
        /// Created. Example: [WaitingForApproval, Rejected] gives status Created with approval
        /// statuses [WaitingForApproval, Rejected].
        /// </summary>
        private void PrepareCompensationFilterWithCreatedStatuses(
            BusinessLayer.Documents.Compensations.FinalCompensationCollectionFilterBuilder createdStatusFilter,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            var approvalStatuses = new List<BusinessLayer.Documents.Compensations.Repository.CompensationApprovalStatus>();

            foreach (var status in statisticsFilterSettings.CompensationStatuses)
            {
                switch (status)
                {
                    case CompensationStatus.Created:
                        approvalStatuses.Add(BusinessLayer.Documents.Compensations.Repository.CompensationApprovalStatus.NotDetermined);
                        approvalStatuses.Add(BusinessLayer.Documents.Compensations.Repository.CompensationApprovalStatus.Rejected);
                        break;
                    case CompensationStatus.WaitingForApproval:
                        approvalStatuses.Add(BusinessLayer.Documents.Compensations.Repository.CompensationApprovalStatus.WaitingForApproval);
                        break;
                    case CompensationStatus.Approved:
                        approvalStatuses.Add(BusinessLayer.Documents.Compensations.Repository.CompensationApprovalStatus.Approved);
                        break;
                    case CompensationStatus.Rejected:
                        approvalStatuses.Add(BusinessLayer.Documents.Compensations.Repository.CompensationApprovalStatus.Rejected);
                        break;
                }
            }

            createdStatusFilter.FilterFinalCompensationsWithStatuses(new[] {BusinessLayer.Documents.Compensations.CompensationStatus.Created});

            createdStatusFilter.FilterFinalCompensationsWithApprovalStatuses(approvalStatuses);
        }

        /// <summary>
        /// Converts by numeric value through int, so the two priority enums must share values. An
        /// application value with no business-layer match yields an undefined enum value rather
        /// than an error.
        /// </summary>
        private BusinessLayer.Tasks.TaskPriority ToBlPosMTaskPriority(Tasks.TaskPriority taskPriority)
        {
            return (BusinessLayer.Tasks.TaskPriority)(int)taskPriority;
        }
    }
}
