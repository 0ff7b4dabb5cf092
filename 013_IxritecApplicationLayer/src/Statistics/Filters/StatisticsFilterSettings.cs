/*
 * Collects the current selection of every statistics filter in one mutable object. Each filter's
 * SetFilter writes its value through one of the Set methods, for example SetTaskMandatory,
 * SetTaskPriorities and SetTaskTypes. Application-layer inputs are reduced to what is stored:
 * codelist items, sales teams, customers and budget data are unwrapped to their business-layer
 * objects, while status, type and priority values are stored as they are. The getters expose the
 * stored values.
 */
using System.Collections.Generic;
using BlBudgetData = Ixritec.BusinessLayer.Budgets.BudgetData;
using BlCodelistItem = Ixritec.BusinessLayer.Codelists.CodelistItem;
using BlCustomer = Ixritec.BusinessLayer.Customers.Customer;
using BlSalesTeam = Ixritec.BusinessLayer.SalesTeams.SalesTeam;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    internal class StatisticsFilterSettings
    {
        /// <summary>
        /// Every list field is readonly and created once in the constructor. The setters refill
        /// these lists in place with Clear and Add, so a list obtained from a getter stays the same
        /// object and reflects later selections.
        /// </summary>
        private readonly List<ApplicationLayer.Documents.Orders.OrderStatus> _orderStatuses;
        private readonly List<BlCodelistItem> _orderTypes;
        private readonly List<BlSalesTeam> _salesTeams;
        private readonly List<BlCodelistItem> _expenseTypes;
        /// <summary>
        /// These single-object selections start null and are replaced as a whole by their setters.
        /// </summary>
        private BlBudgetData _expenseBudget;          
        private BlCustomer _customer;
        private BlCustomer _wholesaler;
        private readonly List<ApplicationLayer.Documents.Compensations.CompensationStatus> _compensationStatuses;
        private readonly List<BlCodelistItem> _compensationTypes;
        private readonly List<ApplicationLayer.BookingSheets.Definition.BookingSheetType> _bookingSheetDefinitionTypes;
        private readonly List<ApplicationLayer.BookingSheets.Order.BookingSheetOrderStatus> _bookingSheetOrderStatuses;
        private readonly List<ApprovalPaymentStatusForStatistics> _approvalPaymentStatuses;
        private readonly List<ApplicationLayer.Payments.PaymentMethodType> _paymentTypes;
        private readonly List<BlCodelistItem> _taskTypes;
        private readonly List<ApplicationLayer.Tasks.TaskPriority> _taskPriorities;
        /// <summary>
        /// Null is what TaskMandatoryStatisticsFilter stores when it is given null, and that filter
        /// then reports itself as not filtering.
        /// </summary>
        private bool? _taskMandatory;
        private bool _orderMyOnly;
        private bool _compensationMyOnly;

        internal StatisticsFilterSettings()
        {
            _orderStatuses = new List<ApplicationLayer.Documents.Orders.OrderStatus>();
            _approvalPaymentStatuses = new List<ApprovalPaymentStatusForStatistics>();
            _paymentTypes = new List<ApplicationLayer.Payments.PaymentMethodType>();
            _bookingSheetDefinitionTypes = new List<ApplicationLayer.BookingSheets.Definition.BookingSheetType>();
            _bookingSheetOrderStatuses = new List<ApplicationLayer.BookingSheets.Order.BookingSheetOrderStatus>();
            _orderTypes = new List<BlCodelistItem>();
            _salesTeams = new List<BlSalesTeam>();
            _customer = null;
            _wholesaler = null;
            _expenseBudget = null;
            _expenseTypes = new List<BlCodelistItem>();
            _compensationStatuses = new List<ApplicationLayer.Documents.Compensations.CompensationStatus>();
            _compensationTypes = new List<BlCodelistItem>();
            _taskTypes = new List<BlCodelistItem>();
            _taskPriorities = new List<ApplicationLayer.Tasks.TaskPriority>();

            // Both flags start true, while every list starts empty and every single-object
            // selection starts null.
            _orderMyOnly = true;
            _compensationMyOnly = true;
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, so any change a caller makes to it changes
        /// the settings.
        /// </summary>
        internal List<ApplicationLayer.Documents.Orders.OrderStatus> OrderStatuses
        {
            get { return _orderStatuses; }
        }

        internal List<BlCodelistItem> OrderTypes
        {
            get { return _orderTypes; }
        }

        internal List<BlSalesTeam> SalesTeams
        {
            get { return _salesTeams; }
        }

        internal BlCustomer Customer
        {
            get { return _customer; }
        }

        internal BlBudgetData ExpenseBudget
        {
            get { return _expenseBudget; }
        }

        internal BlCustomer Wholesaler
        {
            get { return _wholesaler; }
        }

        internal List<ApplicationLayer.Documents.Compensations.CompensationStatus> CompensationStatuses
        {
            get { return _compensationStatuses; }
        }

        internal List<ApplicationLayer.BookingSheets.Definition.BookingSheetType> BookingSheetDefinitionTypes
        {
            get { return _bookingSheetDefinitionTypes; }
        }

        internal List<ApplicationLayer.BookingSheets.Order.BookingSheetOrderStatus> BookingSheetOrderStatuses
        {
            get { return _bookingSheetOrderStatuses; }
        }

        internal List<ApprovalPaymentStatusForStatistics> ApprovalPaymentStatuses
        {
            get { return _approvalPaymentStatuses; }
        }

        internal List<ApplicationLayer.Payments.PaymentMethodType> PaymentTypes
        {
            get { return _paymentTypes; }
        }

        internal List<BlCodelistItem> TaskTypes
        {
            get { return _taskTypes; }
        }

        internal List<ApplicationLayer.Tasks.TaskPriority> TaskPriorities
        {
            get { return _taskPriorities; }
        }

        internal bool? TaskMandatory
        {
            get { return _taskMandatory; }
        }

        internal bool OrderMyOnly
        {
            get { return _orderMyOnly; }
        }

        internal bool CompensationMyOnly
        {
            get { return _compensationMyOnly; }
        }

        internal List<BlCodelistItem> ExpenseTypes
        {
            get { return _expenseTypes; }
        }

        internal List<BlCodelistItem> CompensationTypes
        {
            get { return _compensationTypes; }
        }

        internal void SetOrderStatuses(List<ApplicationLayer.Documents.Orders.OrderStatus> statuses)
        {
            // The selection is replaced, not merged: [A, B] followed by a call with [C] leaves
            // [C], and an empty list leaves nothing. The argument must not be null because its
            // Count is read.
            _orderStatuses.Clear();
            if (statuses.Count > 0)
            {
                foreach (var status in statuses)
                {
                    _orderStatuses.Add(status);
                }
            }
        }

        internal void SetOrderTypes(List<ApplicationLayer.Codelists.CodelistItem> types)
        {
            _orderTypes.Clear();
            if (types.Count > 0)
            {
                foreach (var type in types)
                {
                    // Only the business-layer item behind each application-layer codelist item is
                    // kept. The sales team, compensation type, task type and expense type setters
                    // unwrap in the same way.
                    _orderTypes.Add(type.BlCodelistItem);
                }
            }
        }

        internal void SetSalesTeams(List<ApplicationLayer.SalesTeams.SalesTeam> salesTeams)
        {
            _salesTeams.Clear();
            if (salesTeams.Count > 0)
            {
                foreach (var salesTeam in salesTeams)
                {
                    _salesTeams.Add(salesTeam.BlSalesTeam);
                }
            }
        }

        internal void SetCustomer(ApplicationLayer.Customers.Customer customer)
        {
            // Passing null clears the customer, and otherwise the business-layer customer is
            // stored.
            _customer = customer == null ? null : customer.BlCustomer;
        }

        internal void SetTaskMandatory(bool? taskMandatory)
        {
            _taskMandatory = taskMandatory;
        }

        internal void SetOrderMyOnly(bool value)
        {
            _orderMyOnly = value;
        }

        internal void SetCompensationMyOnly(bool value)
        {
            _compensationMyOnly = value;
        }

        internal void SetWholesaler(ApplicationLayer.Customers.Customer wholesaler)
        {
            // As with the customer, null clears the wholesaler.
            _wholesaler = wholesaler == null ? null : wholesaler.BlCustomer;
        }

        internal void SetExpenseBudget(ApplicationLayer.Budgets.BudgetData expenseBudget)
        {
            // Null clears the expense budget, and otherwise the business-layer budget data is
            // stored.
            _expenseBudget = expenseBudget == null ? null : expenseBudget.BlBudgetData;
        }

        internal void SetCompensationStatuses(List<ApplicationLayer.Documents.Compensations.CompensationStatus> statuses)
        {
            _compensationStatuses.Clear();
            if (statuses.Count > 0)
            {
                foreach (var status in statuses)
                {
                    // Compensation statuses are stored as given, with no unwrapping.
                    _compensationStatuses.Add(status);
                }
            }
        }

        internal void SetCompensationTypes(List<ApplicationLayer.Codelists.CodelistItem> types)
        {
            _compensationTypes.Clear();
            if (types.Count > 0)
            {
                foreach (var type in types)
                {
                    _compensationTypes.Add(type.BlCodelistItem);
                }
            }
        }

        internal void SetBookingSheetDefinitionTypes(List<ApplicationLayer.BookingSheets.Definition.BookingSheetType> types)
        {
            _bookingSheetDefinitionTypes.Clear();
            if (types.Count > 0)
            {
                foreach (var type in types)
                {
                    _bookingSheetDefinitionTypes.Add(type);
                }
            }
        }

        internal void SetBookingSheetOrderStatuses(List<ApplicationLayer.BookingSheets.Order.BookingSheetOrderStatus> types)
        {
            _bookingSheetOrderStatuses.Clear();
            if (types.Count > 0)
            {
                foreach (var type in types)
                {
                    // The parameter holds booking sheet order statuses despite its name. They are
                    // copied as given after the list is cleared.
                    _bookingSheetOrderStatuses.Add(type);
                }
            }
        }

        internal void SetTaskPriorities(List<ApplicationLayer.Tasks.TaskPriority> types)
        {
            // TaskPriorityStatisticsFilter calls this with a list it has already turned from null
            // into empty, so that path never passes null here.
            _taskPriorities.Clear();
            if (types.Count > 0)
            {
                foreach (var type in types)
                {
                    _taskPriorities.Add(type);
                }
            }
        }

        internal void SetTaskTypes(List<ApplicationLayer.Codelists.CodelistItem> types)
        {
            _taskTypes.Clear();
            if (types.Count > 0)
            {
                foreach (var type in types)
                {
                    // Each task type is reduced to its business-layer codelist item. An empty
                    // argument leaves no task types selected.
                    _taskTypes.Add(type.BlCodelistItem);
                }
            }
        }

        internal void SetApprovalPaymentStatuses(List<ApprovalPaymentStatusForStatistics> statuses)
        {
            _approvalPaymentStatuses.Clear();
            if (statuses.Count > 0)
            {
                foreach (var status in statuses)
                {
                    // Approval payment statuses are copied unchanged into the cleared list.
                    _approvalPaymentStatuses.Add(status);
                }
            }
        }

        internal void SetPaymentTypes(List<ApplicationLayer.Payments.PaymentMethodType> types)
        {
            _paymentTypes.Clear();
            if (types.Count > 0)
            {
                foreach (var type in types)
                {
                    _paymentTypes.Add(type);
                }
            }
        }

        internal void SetExpenseTypes(List<ApplicationLayer.Codelists.CodelistItem> expenseTypes)
        {
            _expenseTypes.Clear();
            if (expenseTypes.Count > 0)
            {
                foreach (var expenseType in expenseTypes)
                {
                    // Each expense type is reduced to its business-layer codelist item, following
                    // the same clear-then-add pattern as the other list setters.
                    _expenseTypes.Add(expenseType.BlCodelistItem);
                }
            }
        }
    }
}
