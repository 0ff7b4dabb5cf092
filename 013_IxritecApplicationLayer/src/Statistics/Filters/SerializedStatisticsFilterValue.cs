/*
 * Copies the selections of a set of statistics filters into flat properties of internal ids, enum
 * lists and nullable flags, and later rebuilds filter values from those properties. The internal
 * constructor reads each filter through LoadFilterValue. SetFilterValueAsync goes the other way:
 * for each filter, SetValueAsync loads the matching business-layer collection and turns each
 * stored id back into a full object. Stored ids that no longer resolve are dropped. A scalar id of
 * 0 means nothing was selected, and in that case the filter being restored keeps its current
 * value.
 */
namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.BookingSheets.Definition;
    using Ixritec.ApplicationLayer.BookingSheets.Order;
    using Ixritec.ApplicationLayer.Budgets;
    using Ixritec.ApplicationLayer.Codelists;
    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Customers;
    using Ixritec.ApplicationLayer.Payments;
    using Ixritec.ApplicationLayer.SalesTeams;
    using Ixritec.ApplicationLayer.Tasks;
    using Ixritec.ApplicationLayer.Users;

    using Compensations = Ixritec.ApplicationLayer.Documents.Compensations;
    using Orders = Ixritec.ApplicationLayer.Documents.Orders;
    using Task = System.Threading.Tasks.Task;

    [DataContract]
    public class SerializedStatisticsFilterValue
    {
        /// <summary>
        /// Starts every list property as an empty list, so the Where calls in SetValueAsync never
        /// see null on a fresh instance. Scalar ids start at 0, meaning none selected, and the
        /// nullable flags start as null.
        /// </summary>
        public SerializedStatisticsFilterValue()
        {
            this.SalesTeamsIds = new System.Collections.Generic.List<int>();
            this.OrderTypesIds = new System.Collections.Generic.List<int>();
            this.OrderStatuses = new System.Collections.Generic.List<Orders.OrderStatus>();
            this.CompensationTypesIds = new System.Collections.Generic.List<int>();
            this.CompensationStatuses = new System.Collections.Generic.List<Compensations.CompensationStatus>();
            this.OutgoingPaymentTypesIds = new System.Collections.Generic.List<int>();
            this.ExpenseTypesIds = new System.Collections.Generic.List<int>();
            this.BookingSheetOrderTypes = new System.Collections.Generic.List<BookingSheetType>();
            this.BookingSheetOrderStatuses = new System.Collections.Generic.List<BookingSheetOrderStatus>();
            this.OutgoingPaymentAprrovalPaymentStatuses = new System.Collections.Generic.List<ApprovalPaymentStatusForStatistics>();
            this.TaskTypesIds = new System.Collections.Generic.List<int>();
            this.TaskPriorities = new System.Collections.Generic.List<TaskPriority>();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so any list whose filter is absent from the
        /// sequence stays empty. If two filters share a Type, the later one overwrites the earlier
        /// one's property.
        /// </summary>
        internal SerializedStatisticsFilterValue(
            System.Collections.Generic.IEnumerable<StatisticsFilter> filters) : this()
        {
            foreach (var filter in filters)
            {
                // The Type is passed separately, and LoadFilterValue casts the filter to the
                // concrete class chosen by that Type. A filter whose class does not match its Type
                // therefore throws InvalidCastException.
                this.LoadFilterValue(filter.Type, filter);
            }
        }

        public string TimeSet { get; set; }

        public System.Collections.Generic.List<int> SalesTeamsIds { get; set; }
        /// <summary>
        /// 0 means no customer is selected. SetValueAsync skips the lookup for 0, so no real
        /// customer can be stored with internal id 0.
        /// </summary>
        public int CustomerId { get; set; }

        public System.Collections.Generic.List<int> OrderTypesIds { get; set; }
        public System.Collections.Generic.List<Orders.OrderStatus> OrderStatuses { get; set; }
        public int WholesalerId { get; set; }

        public System.Collections.Generic.List<int> CompensationTypesIds { get; set; }
        public System.Collections.Generic.List<Compensations.CompensationStatus> CompensationStatuses { get; set; }

        public System.Collections.Generic.List<BookingSheetType> BookingSheetOrderTypes { get; set; }
        public System.Collections.Generic.List<BookingSheetOrderStatus> BookingSheetOrderStatuses { get; set; }

        /// <summary>
        /// As with CustomerId and WholesalerId, 0 means no budget is selected, and the restore step
        /// skips the lookup.
        /// </summary>
        public int ExpenseBudgetId { get; set; }
        public System.Collections.Generic.List<int> ExpenseTypesIds { get; set; }

        public System.Collections.Generic.List<ApprovalPaymentStatusForStatistics> OutgoingPaymentAprrovalPaymentStatuses { get; set; }
        public System.Collections.Generic.List<int> OutgoingPaymentTypesIds { get; set; }

        /// <summary>
        /// Passed through unchanged in both directions, so null survives a round trip as null. The
        /// two MyOnly flags behave differently.
        /// </summary>
        public bool? TaskMandatory { get; set; }
        public System.Collections.Generic.List<TaskPriority> TaskPriorities { get; set; }
        public System.Collections.Generic.List<int> TaskTypesIds { get; set; }

        /// <summary>
        /// On restore, null turns into true. See the OrderMyOnly case in SetValueAsync.
        /// </summary>
        public bool? OrderMyOnly { get; set; }

        public bool? CompensationMyOnly { get; set; }

        /// <summary>
        /// Awaits each filter in turn, so each filter's lookups finish before the next filter
        /// starts. The user limits which sales teams and budgets can be restored.
        /// </summary>
        public async Task SetFilterValueAsync(System.Collections.Generic.IEnumerable<StatisticsFilter> filters, User user)
        {
            foreach (var filter in filters)
            {
                await this.SetValueAsync(filter.Type, filter, user);
            }
        }

        /// <summary>
        /// Extracts the value from one filter and stores it as ids or copies it as-is. Any filter
        /// type not listed in the switch is ignored.
        /// </summary>
        private void LoadFilterValue(StatisticsFilterType filterType, StatisticsFilter filter)
        {
            switch (filterType)
            {
                case StatisticsFilterType.SalesTeam:
                    var salesTeams = ((SalesTeamStatisticsFilter)filter).Value;

                    // If the filter holds no list, SalesTeamsIds keeps its previous contents,
                    // which is the empty list from the constructor unless an earlier filter set
                    // it.
                    if (salesTeams != null)
                    {
                        // Stores the business-layer internal ids. SetValueAsync looks these up
                        // again in a collection limited to the user.
                        this.SalesTeamsIds = salesTeams.Select(x => x.BlSalesTeam.SalesTeamInternalId).ToList();
                    }

                    break;
                case StatisticsFilterType.Customer:
                    var customer = ((CustomerStatisticsFilter)filter).Value;

                    // A missing customer leaves CustomerId at its current value, normally 0, which
                    // the restore step reads as no selection.
                    if (customer != null)
                    {
                        this.CustomerId = customer.CustomerInternalId;
                    }

                    break;
                case StatisticsFilterType.OrderType:
                    var orderTypes = ((OrderTypeStatisticsFilter)filter).Value;

                    if (orderTypes != null)
                    {
                        this.OrderTypesIds = orderTypes.Select(x => x.CodelistItemInternalId).ToList();
                    }

                    break;
                case StatisticsFilterType.OrderMyOnly:
                    var orderMyOnly = ((OrderMyOnlyStatisticsFilter)filter).Value;

                    // The nullable flag is copied unchanged. Null stays null here and is only
                    // interpreted on restore.
                    this.OrderMyOnly = orderMyOnly;

                    break;
                case StatisticsFilterType.OrderStatus:
                    var orderStatuses = ((OrderStatusStatisticsFilter)filter).Value;

                    // Assigned by reference with no null check. The snapshot shares the filter's
                    // list instance, and a null Value becomes a null property, which the restore
                    // step handles with ?.ToList().
                    this.OrderStatuses = orderStatuses;

                    break;
                case StatisticsFilterType.OrderWholesaler:
                    var wholesaler = ((OrderWholesalerStatisticsFilter)filter).Value;

                    if (wholesaler != null)
                    {
                        this.WholesalerId = wholesaler.CustomerInternalId;
                    }

                    break;
                case StatisticsFilterType.CompensationType:
                    var compensationTypes = ((CompensationTypeStatisticsFilter)filter).Value;

                    if (compensationTypes != null)
                    {
                        this.CompensationTypesIds = compensationTypes.Select(x => x.CodelistItemInternalId).ToList();
                    }

                    break;
                case StatisticsFilterType.CompensationMyOnly:
                    var compensationMyOnly = ((CompensationMyOnlyStatisticsFilter)filter).Value;

                    this.CompensationMyOnly = compensationMyOnly;

                    break;
                case StatisticsFilterType.CompensationStatus:
                    var compensationStatuses = ((CompensationStatusStatisticsFilter)filter).Value;

                    this.CompensationStatuses = compensationStatuses;

                    break;
                case StatisticsFilterType.BookingSheetOrderStatus:
                    var bookingSheetOrderStatuses = ((BookingSheetOrderStatusStatisticsFilter)filter).Value;

                    this.BookingSheetOrderStatuses = bookingSheetOrderStatuses;

                    break;
                case StatisticsFilterType.BookingSheetOrderType:
                    var bookingSheetOrderTypes = ((BookingSheetOrderTypeStatisticsFilter)filter).Value;

                    this.BookingSheetOrderTypes = bookingSheetOrderTypes;

                    break;
                case StatisticsFilterType.ExpenseBudget:
                    var expenseBudget = ((ExpenseBudgetStatisticsFilter)filter).Value;

                    if (expenseBudget != null)
                    {
                        this.ExpenseBudgetId = expenseBudget.BudgetInternalId;
                    }

                    break;
                case StatisticsFilterType.ExpenseType:
                    var expenseTypes = ((ExpenseTypeStatisticsFilter)filter).Value;

                    if (expenseTypes != null)
                    {
                        this.ExpenseTypesIds = expenseTypes.Select(x => x.CodelistItemInternalId).ToList();
                    }

                    break;
                case StatisticsFilterType.OutgoingPaymentStatus:
                    var outgoingPaymentStatuses = ((OutgoingPaymentStatusStatisticsFilter)filter).Value;

                    this.OutgoingPaymentAprrovalPaymentStatuses = outgoingPaymentStatuses;

                    break;
                case StatisticsFilterType.OutgoingPaymentType:
                    var outgoingPaymentTypes = ((OutgoingPaymentTypeStatisticsFilter)filter).Value;

                    if (outgoingPaymentTypes != null)
                    {
                        // Keyed by the internal id of the underlying payment method type.
                        // SetValueAsync resolves this id with GetPaymentMethodType.
                        this.OutgoingPaymentTypesIds = outgoingPaymentTypes.Select(x => x.BlPaymentMethodType.PaymentTypeInternalId).ToList();
                    }

                    break;
                case StatisticsFilterType.TaskMandatory:
                    var taskMandatory = ((TaskMandatoryStatisticsFilter)filter).Value;

                    this.TaskMandatory = taskMandatory;

                    break;
                case StatisticsFilterType.TaskPriority:
                    var taskPriorities = ((TaskPriorityStatisticsFilter)filter).Value;

                    this.TaskPriorities = taskPriorities;

                    break;
                case StatisticsFilterType.TaskType:
                    var taskTypes = ((TaskTypeStatisticsFilter)filter).Value;

                    if (taskTypes != null)
                    {
                        this.TaskTypesIds = taskTypes.Select(x => x.CodelistItemInternalId).ToList();
                    }

                    break;
            }
        }

        /// <summary>
        /// The whole switch runs inside a delegate given to CustomTaskScheduler.Schedule. The
        /// awaited task completes only after the loads and assignments for this filter are done.
        /// </summary>
        private async Task SetValueAsync(StatisticsFilterType statisticFilterType, StatisticsFilter filter, User user)
        {
            await CustomTaskScheduler.Schedule(
                       () =>
                           {
                               switch (statisticFilterType)
                               {
                                   case StatisticsFilterType.SalesTeam:
                                       var teams = new Ixritec.BusinessLayer.SalesTeams.SalesTeamCollection();
                                       // The filter builder limits the team collection to teams
                                       // available to the user, so stored ids for teams the user
                                       // cannot see are dropped on restore.
                                       var filters = new Ixritec.BusinessLayer.SalesTeams.SalesTeamCollectionFilterBuilder();

                                       filters.FilterSalesTeamForUserOnly(user.BlUser);

                                       teams.LoadItems(filters);

                                       // Each stored id is looked up twice, once to test that it
                                       // exists and once to wrap it. Example: stored ids [3, 7],
                                       // and the user can see only team 3, so Value becomes a
                                       // one-item list holding team 3.
                                       var selectedTeams = this.SalesTeamsIds.Where(x => teams.GetSalesTeam(x) != null)
                                           .Select(x => new SalesTeam(teams.GetSalesTeam(x)));

                                       if (selectedTeams != null)
                                       {
                                           ((SalesTeamStatisticsFilter)filter).Value = selectedTeams.ToList();
                                       }

                                       break;
                                   case StatisticsFilterType.Customer:
                                       var customers = new Ixritec.BusinessLayer.Customers.CustomerCollection();

                                       // The full customer collection is loaded even when
                                       // CustomerId is 0 and no lookup follows.
                                       customers.LoadItems();

                                       if (this.CustomerId != 0)
                                       {
                                           // If the customer no longer exists, SetNewValue is not
                                           // called and the filter keeps its current value instead
                                           // of being cleared.
                                           var customer = customers.GetCustomerByInternalId(this.CustomerId);

                                           if (customer != null)
                                           {
                                               ((CustomerStatisticsFilter)filter).SetNewValue(new Customer(customer));
                                           }
                                       }

                                       break;
                                   case StatisticsFilterType.OrderType:
                                       // Ids are checked against all order types available on the
                                       // static collection. The filter's list is always replaced,
                                       // so if every stored id is unknown the result is an empty
                                       // list.
                                       var availableTypes = Ixritec.BusinessLayer.Documents.Orders.Order.AllAvailableOrderTypes;

                                       availableTypes.LoadItems();

                                       ((OrderTypeStatisticsFilter)filter).Value = this.OrderTypesIds.Where(
                                               x => availableTypes.GetCodelistItem(x) != null).Select(
                                               x => new CodelistItem(availableTypes.GetCodelistItem(x)))
                                           .ToList();

                                       break;
                                   // A missing flag restores as true. Example: null gives true,
                                   // false gives false, true gives true.
                                   case StatisticsFilterType.OrderMyOnly:
                                       ((OrderMyOnlyStatisticsFilter)filter).Value = !this.OrderMyOnly.HasValue ||
                                                                          this.OrderMyOnly.Value;

                                       break;
                                   case StatisticsFilterType.OrderStatus:
                                       ((OrderStatusStatisticsFilter)filter).Value = this.OrderStatuses?.ToList();

                                       break;
                                   case StatisticsFilterType.OrderWholesaler:
                                       var wholesalers = new Ixritec.BusinessLayer.Customers.CustomerCollection();

                                       wholesalers.LoadItems();

                                       if (this.WholesalerId != 0)
                                       {
                                           // Looked up in its own customer collection, using the
                                           // same rules as the Customer case: 0 skips the lookup,
                                           // and a missing match leaves the filter unchanged.
                                           var wholesaler = wholesalers.GetCustomerByInternalId(this.WholesalerId);

                                           if (wholesaler != null)
                                           {
                                               ((OrderWholesalerStatisticsFilter)filter).SetNewValue(new Customer(wholesaler));
                                           }
                                       }

                                       break;
                                   case StatisticsFilterType.CompensationType:
                                       var availableCompensationTypes =
                                           Ixritec.BusinessLayer.Documents.Compensations.CompensationDraft
                                               .AllAvailableCompensationTypes;

                                       // Compensation type ids are checked against the static
                                       // collection of available compensation types, using the
                                       // same drop-unknown-ids approach as order types.
                                       availableCompensationTypes.LoadItems();

                                       ((CompensationTypeStatisticsFilter)filter).Value = this
                                           .CompensationTypesIds
                                           .Where(x => availableCompensationTypes.GetCodelistItem(x) != null)
                                           .Select(
                                               x => new CodelistItem(availableCompensationTypes.GetCodelistItem(x)))
                                           .ToList();

                                       break;
                                   case StatisticsFilterType.CompensationMyOnly:
                                       ((CompensationMyOnlyStatisticsFilter)filter).Value = !this.CompensationMyOnly.HasValue ||
                                                                          this.CompensationMyOnly.Value;

                                       break;
                                   case StatisticsFilterType.CompensationStatus:
                                       ((CompensationStatusStatisticsFilter)filter).Value = this.CompensationStatuses?.ToList();

                                       break;
                                   case StatisticsFilterType.BookingSheetOrderStatus:
                                       ((BookingSheetOrderStatusStatisticsFilter)filter).Value = this.BookingSheetOrderStatuses?.ToList();

                                       break;
                                   case StatisticsFilterType.BookingSheetOrderType:
                                       ((BookingSheetOrderTypeStatisticsFilter)filter).Value = this.BookingSheetOrderTypes?.ToList();

                                       break;
                                   case StatisticsFilterType.ExpenseBudget:
                                       // Budgets come from the user's own budget collection, so
                                       // only that user's budgets can be restored. The match is
                                       // the first budget whose BudgetInternalId equals the stored
                                       // id.
                                       var availableBudgets = user.BlUser.Budgets;

                                       availableBudgets.LoadItems();

                                       if (this.ExpenseBudgetId != 0)
                                       {
                                           var budget = availableBudgets.FirstOrDefault(x => x.BudgetInternalId == this.ExpenseBudgetId);

                                           if (budget != null)
                                           {
                                               ((ExpenseBudgetStatisticsFilter)filter).SetNewValue(BudgetData.Create(budget));
                                           }
                                       }

                                       break;
                                   case StatisticsFilterType.ExpenseType:
                                       var availableExpenseTypes = Ixritec.BusinessLayer.Expenses.Expense.AvailableTypes;

                                       availableExpenseTypes.LoadItems();

                                       ((ExpenseTypeStatisticsFilter)filter).Value = this.ExpenseTypesIds.Where(
                                               x => availableExpenseTypes.GetCodelistItem(x) != null).Select(
                                               x => new CodelistItem(availableExpenseTypes.GetCodelistItem(x)))
                                           .ToList();

                                       break;
                                   // Unlike the other enum lists, this one is assigned without
                                   // ?.ToList(), so the filter and this snapshot share the same
                                   // list instance.
                                   case StatisticsFilterType.OutgoingPaymentStatus:
                                       ((OutgoingPaymentStatusStatisticsFilter)filter).Value = this.OutgoingPaymentAprrovalPaymentStatuses;

                                       break;
                                   case StatisticsFilterType.OutgoingPaymentType:
                                       var allPaymentMethodTypes = Ixritec.BusinessLayer.Payments.EditablePayment.AllAvailablePaymentMethodTypes;

                                       allPaymentMethodTypes.LoadItems();

                                       // Each resolved business type passes through
                                       // CreateHistoricalPaymentMethodTypeFor, which throws for
                                       // any kind other than NonCheck or Check. One such stored id
                                       // makes the whole restore fail when ToList runs.
                                       var paymentTypes = this.OutgoingPaymentTypesIds.Where(x => allPaymentMethodTypes.GetPaymentMethodType(x) != null)
                                           .Select(x => this.CreateHistoricalPaymentMethodTypeFor(allPaymentMethodTypes.GetPaymentMethodType(x)));

                                       if (paymentTypes != null)
                                       {
                                           ((OutgoingPaymentTypeStatisticsFilter)filter).Value = paymentTypes.ToList();
                                       }

                                       break;
                                   case StatisticsFilterType.TaskMandatory:
                                       ((TaskMandatoryStatisticsFilter)filter).Value = this.TaskMandatory;

                                       break;
                                   case StatisticsFilterType.TaskPriority:
                                       ((TaskPriorityStatisticsFilter)filter).Value = this.TaskPriorities?.ToList();

                                       break;
                                   case StatisticsFilterType.TaskType:
                                       // Task type ids are checked against the static available
                                       // types, so ids that no longer exist are left out of the
                                       // restored list.
                                       var availableTaskTypes = Ixritec.BusinessLayer.Tasks.Task.AvailableTypes;

                                       availableTaskTypes.LoadItems();

                                       ((TaskTypeStatisticsFilter)filter).Value = this.TaskTypesIds.Where(
                                               x => availableTaskTypes.GetCodelistItem(x) != null).Select(
                                               x => new CodelistItem(availableTaskTypes.GetCodelistItem(x)))
                                           .ToList();

                                       break;
                               }
                           });
        }

        /// <summary>
        /// Chooses the application-layer historical wrapper from the business type's Type tag, then
        /// downcasts to the matching business class. If the tag and the runtime class disagree, the
        /// cast throws InvalidCastException. Any other tag throws InvalidOperationException, with
        /// the type appended to the message.
        /// </summary>
        private PaymentMethodType CreateHistoricalPaymentMethodTypeFor(Ixritec.BusinessLayer.Payments.PaymentMethodType paymentMethodType)
        {
            PaymentMethodType result = paymentMethodType.Type switch
            {
                Ixritec.BusinessLayer.Payments.PaymentMethodTypes.NonCheck => new HistoricalNonCheckPaymentMethodType(
                (Ixritec.BusinessLayer.Payments.HistoricalNonCheckPaymentMethodType)paymentMethodType),
                Ixritec.BusinessLayer.Payments.PaymentMethodTypes.Check => new HistoricalCheckPaymentMethodType(
                (Ixritec.BusinessLayer.Payments.HistoricalCheckPaymentMethodType)paymentMethodType),
                _ => throw new System.InvalidOperationException(
                                      "Invalid payment method type" + paymentMethodType.Type),
           };
            return result;
        }
    }
}
