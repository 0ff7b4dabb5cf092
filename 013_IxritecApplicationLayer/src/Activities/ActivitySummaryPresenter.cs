/*
 * Summarizes what was recorded during one customer activity: created orders, compensations,
 * booking sheet orders, outgoing payments and contracts, filled forms and monitorings, audited
 * locations and checked planograms. Each public async method builds a lambda, hands it to
 * CustomTaskScheduler.Schedule, and after the await returns a local that the lambda wrote, either
 * a count or a CollectionPresenter of application-layer wrappers. Most count and list pairs share
 * one private helper marked SchedulerInvocationRequired, so both apply the same filter. Each
 * helper builds a filter bound to the activity's CustomerActivityBl, takes a collection from the
 * customer (or from the user), and fills it with LoadItems. Nothing is cached here, so every call
 * loads again, and payments are sorted into three application-layer types by
 * CreateHistoricalPayment.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Contracts;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Compensations;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Locations;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Payments;
using Ixritec.ApplicationLayer.Planograms;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Contracts;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Locations;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Planograms;
using BookingSheetOrder = Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetOrder;
using FinalCompensation = Ixritec.ApplicationLayer.Documents.Compensations.FinalCompensation;
using FinalContract = Ixritec.ApplicationLayer.Contracts.FinalContract;
using FinalOrder = Ixritec.ApplicationLayer.Documents.Orders.FinalOrder;
using FormDefinition = Ixritec.ApplicationLayer.Forms.FormDefinition;
using HistoricalPayment = Ixritec.BusinessLayer.Payments.HistoricalPayment;
using MonitoringDefinition = Ixritec.ApplicationLayer.Monitorings.MonitoringDefinition;
using Planogram = Ixritec.ApplicationLayer.Planograms.Planogram;
using OrderStatus = Ixritec.BusinessLayer.Documents.Orders.OrderStatus;
using BookingSheetOrderStatus = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderStatus;
using ApprovalPaymentStatus = Ixritec.BusinessLayer.Payments.ApprovalPaymentStatus;
using PaymentMethodTypes = Ixritec.BusinessLayer.Payments.PaymentMethodTypes;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Read-only summary view over one CustomerActivity; it holds no state besides the activity, so
    /// calls can be made in any order and repeated.
    /// </summary>
    public class ActivitySummaryPresenter
    {
        #region Fields

        /// <summary>
        /// Every query reads CustomerActivityBl from this activity, and through it the customer and
        /// user whose collections are loaded.
        /// </summary>
        private readonly CustomerActivity _activity;

        #endregion

        #region Constructors

        /// <summary>
        /// There is no null check, so a null activity only shows up when a method first reads it
        /// inside a scheduled action.
        /// </summary>
        internal ActivitySummaryPresenter(CustomerActivity activity)
        {
            _activity = activity;
        }

        #endregion

        #region Methods

        #region Orders

        /// <summary>
        /// Gets the created orders count.
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetCreatedOrdersCountAsync()
        {
            // Written by the lambda and read only after the scheduled work is awaited; it stays 0
            // if the action never assigns it.
            var ordersCount = 0;

            Action action = () =>
            {
                // The helper is marked SchedulerInvocationRequired, so it is called here, inside
                // the scheduled action, and not on the caller's thread.
                var finalOrders = GetCreatedOrdersCollection();
                ordersCount = finalOrders.Count;
            };

            await CustomTaskScheduler.Schedule(action);

            return ordersCount;
        }

        /// <summary>
        /// Gets the created orders list presenter.
        /// </summary>
        /// <returns></returns>
        public async Task<FinalOrdersListPresenter> GetCreatedOrdersListPresenterAsync()
        {
            // Stays null unless the action runs to the assignment, for example if loading throws
            // first.
            var listPresenter = default(FinalOrdersListPresenter);

            Action action = () =>
            {
                var finalOrders = GetCreatedOrdersCollection();

                // The presenter gets the loaded business-layer collection plus a factory that
                // wraps each order in an application-layer FinalOrder when needed.
                listPresenter = new FinalOrdersListPresenter(finalOrders, o => new FinalOrder(o));
            };

            await CustomTaskScheduler.Schedule(action);

            return listPresenter;
        }

        /// <summary>
        /// Gets the created orders collection.
        /// </summary>
        /// <returns></returns>
        [SchedulerInvocationRequired]
        private FinalOrderCollection GetCreatedOrdersCollection()
        {
            // Two filters are combined: the order must be created on this activity and must have
            // status Created.
            var ordersFilter = new FinalOrderCollectionFilterBuilder();
            ordersFilter.FilterFinalOrdersCreatedOnActivity(_activity.CustomerActivityBl);
            // Only Created passes, so an order made on this activity that has since moved to
            // another status is left out of both the count and the list.
            ordersFilter.FilterFinalOrdersWithStatuses(new OrderStatus[] { OrderStatus.Created });

            // The collection comes from the customer's FinalOrders property and is filled in place
            // by LoadItems, then returned as that same object.
            var orders = _activity.CustomerActivityBl.Customer.FinalOrders;
            orders.LoadItems(ordersFilter);

            return orders;
        }

        #endregion

        #region Compensations

        /// <summary>
        /// Gets the created compensations count.
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetCreatedCompensationsCountAsync()
        {
            var compensationsCount = 0;

            Action action = () =>
            {
                var finalCompensations = GetCreatedCompensationsCollection();
                compensationsCount = finalCompensations.Count;
            };

            await CustomTaskScheduler.Schedule(action);

            return compensationsCount;
        }

        /// <summary>
        /// Gets the created compensations.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<FinalCompensation>> GetCreatedCompensationsAsync()
        {
            var result = default(CollectionPresenter<FinalCompensation>);

            Action action = () =>
            {
                // ToList forces every wrapper to be built inside the scheduled action, not later
                // when the presenter is enumerated.
                var activities = GetCreatedCompensationsCollection().Select(c => new FinalCompensation(c)).ToList();
                result = new CollectionPresenter<FinalCompensation>(activities);
            };

            await CustomTaskScheduler.Schedule(action);

            return result;
        }

        /// <summary>
        /// Gets the created compenstations collection.
        /// </summary>
        /// <returns></returns>
        [SchedulerInvocationRequired]
        private FinalCompensationCollection GetCreatedCompensationsCollection()
        {
            // Unlike orders, no status filter is added here, so every compensation created on the
            // activity is included whatever its status.
            var compenstations = _activity.CustomerActivityBl.Customer.FinalCompensations;

            var compensationsFilter = new FinalCompensationCollectionFilterBuilder();
            compensationsFilter.FilterFinalCompensationsCreatedOnActivity(_activity.CustomerActivityBl);

            compenstations.LoadItems(compensationsFilter);

            return compenstations;
        }

        #endregion

        #region Booking sheet orders

        /// <summary>
        /// Gets the created booking sheet orders count.
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetCreatedBookingSheetOrdersCountAsync()
        {
            var ordersCount = 0;

            Action action = () =>
            {
                var orders = GetCreatedBookingSheetOrdersCollection();
                ordersCount = orders.Count;
            };

            await CustomTaskScheduler.Schedule(action);

            return ordersCount;
        }

        /// <summary>
        /// Gets the booking sheet orders presenter.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<BookingSheetOrder>> GetCreatedBookingSheetOrdersAsync()
        {
            var orders = default(CollectionPresenter<BookingSheetOrder>);
            // The factory is created on the caller's side but used only inside the action, once
            // per loaded order.
            var bookinSheetOrderFactory = new BookingSheetOrderFactory();

            Action action = () =>
            {
                var itemsOnPage = GetCreatedBookingSheetOrdersCollection()
                    .Select(x => bookinSheetOrderFactory.CreateBookingSheetOrder(x, _activity.CustomerActivityBl.Customer)).ToList();
                orders = new CollectionPresenter<BookingSheetOrder>(itemsOnPage);
            };

            await CustomTaskScheduler.Schedule(action);

            return orders;
        }

        /// <summary>
        /// Gets the created booking sheets created on activity.
        /// </summary>
        /// <returns></returns>
        [SchedulerInvocationRequired]
        private BookingSheetOrderCollection GetCreatedBookingSheetOrdersCollection()
        {
            var ordersFilter = new BookingSheetOrderCollectionFilterBuilder();
            ordersFilter.FilterBookingSheetOrderCreatedOnActivity(_activity.CustomerActivityBl);
            // Both Suggested and Final booking sheet orders count as created. Any other status is
            // left out of both the count and the list.
            ordersFilter.FilterOrdersWithStatuses(new[] { BookingSheetOrderStatus.Suggested, BookingSheetOrderStatus.Final });

            // Booking sheet orders are fetched for the customer as seen by the activity's user,
            // unlike most other collections here, which come from the customer alone.
            var orders = _activity.CustomerActivityBl.Customer.GetBookingSheetOrders(_activity.CustomerActivityBl.User);

            orders.LoadItems(ordersFilter);

            return orders;
        }

        #endregion

        #region Outgoing payments

        /// <summary>
        /// Get the outgoging payments count.
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetCreatedOutgoingPaymentsCountAsync()
        {
            var paymentsCount = 0;

            Action action = () =>
            {
                // The count and the list share this helper, so the count equals the number of
                // payments the list would show.
                var payments = GetCreatedOutgoingPaymentsCollection();
                paymentsCount = payments.Count;
            };

            await CustomTaskScheduler.Schedule(action);

            return paymentsCount;
        }

        /// <summary>
        /// Gets the all outgoing payments.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<HistoricalPaymentBase>> GetCreatedOutgoingPaymentsAsync()
        {
            var customerPayments = default(CollectionPresenter<HistoricalPaymentBase>);

            Action action = () =>
            {
                var itemsOnPage = GetCreatedOutgoingPaymentsCollection()
                    .Select(CreateHistoricalPayment).ToList();

                customerPayments = new CollectionPresenter<HistoricalPaymentBase>(itemsOnPage);
            };

            await CustomTaskScheduler.Schedule(action);

            return customerPayments;
        }

        /// <summary>
        /// Gets the created outgoing payments.
        /// </summary>
        /// <returns></returns>
        [SchedulerInvocationRequired]
        private HistoricalPaymentCollection GetCreatedOutgoingPaymentsCollection()
        {
            var customerPaymentsFilter = new HistoricalPaymentCollectionFilterBuilder();
            // Only payments created on this activity are kept.
            customerPaymentsFilter.FilterPaymentsCreatedOnActivity(_activity.CustomerActivityBl);
            // Cancelled payments are removed from both the count and the list.
            customerPaymentsFilter.FilterPaymentsNotCancelled();
            // Filled in place by LoadItems and returned as the same object taken from the
            // customer's HistoricalPayments property.
            var customerPayments = _activity.CustomerActivityBl.Customer.HistoricalPayments;
            customerPayments.LoadItems(customerPaymentsFilter);

            return customerPayments;
        }

        #endregion

        #region Contracts

        /// <summary>
        /// Gets the created contracts count.
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetCreatedContractsCountAsync()
        {
            var contractsCount = 0;

            Action action = () =>
            {
                var finalContracts = GetCreatedContractsCollection();
                contractsCount = finalContracts.Count;
            };

            await CustomTaskScheduler.Schedule(action);

            return contractsCount;
        }

        /// <summary>
        /// Gets the created contracts.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<FinalContract>> GetCreatedContractsAsync()
        {
            var result = default(CollectionPresenter<FinalContract>);

            Action action = () =>
            {
                var activities = GetCreatedContractsCollection()
                    .Select(c => FinalContract.Create(c, false, _activity.GetCustomer())).ToList();

                result = new CollectionPresenter<FinalContract>(activities);
            };

            await CustomTaskScheduler.Schedule(action);

            return result;
        }

        /// <summary>
        /// Gets the created contracts collection.
        /// </summary>
        /// <returns></returns>
        [SchedulerInvocationRequired]
        private FinalContractCollection GetCreatedContractsCollection()
        {
            var contracts = _activity.CustomerActivityBl.Customer.FinalContracts;

            // No status filter applies, so every contract created on the activity is included.
            var contractsFilter = new FinalContractCollectionFilterBuilder();
            contractsFilter.FilterFinalContractsCreatedOnActivity(_activity.CustomerActivityBl);
            contracts.LoadItems(contractsFilter);

            return contracts;
        }

        #endregion

        #region Filled forms

        /// <summary>
        /// Gets the filled forms count.
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetFilledFormsCountAsync()
        {
            var formsCount = 0;

            Action action = () =>
            {
                // This count is not built from the helper that GetFilledFormsAsync uses. It loads
                // the user's form answers filtered to this activity and to non-system forms, while
                // the list loads form definitions answered on the activity, so the two come from
                // different collections and filters.
                var userFormAnswers = _activity.CustomerActivityBl.User.FormAnswers;

                var formAnswersFilter = new FormAnswerCollectionFilterBuilder();
                formAnswersFilter.FilterFormAnswersFilledOnActivity(_activity.CustomerActivityBl);
                formAnswersFilter.FilterOnlyNonSystemForms();
                // LoadItems fills the user's FormAnswers collection in place before its Count is
                // read.
                userFormAnswers.LoadItems(formAnswersFilter);

                formsCount = userFormAnswers.Count;
            };

            await CustomTaskScheduler.Schedule(action);

            return formsCount;
        }

        /// <summary>
        /// Gets the filled forms.
        /// </summary>
        /// <param name="fulltextSearch">The fulltext search.</param>
        /// <returns></returns>
        public async Task<CollectionPresenter<FormDefinition>> GetFilledFormsAsync(string fulltextSearch = null)
        {
            // Left null if loading fails before the presenter is assigned.
            var result = default(CollectionPresenter<FormDefinition>);

            Action action = () =>
            {
                // Each definition is wrapped together with the application-layer activity, not
                // only its business-layer part.
                var forms = GetFilledFormsDefinitionCollection(fulltextSearch).Select(f => new FormDefinition(f, _activity)).ToList();
                result = new CollectionPresenter<FormDefinition>(forms);
            };

            await CustomTaskScheduler.Schedule(action);

            return result;
        }

        /// <summary>
        /// Gets the filled forms definition collection.
        /// </summary>
        /// <param name="fulltextSearch">The fulltext search.</param>
        /// <returns></returns>
        [SchedulerInvocationRequired]
        private FormDefinitionCollection GetFilledFormsDefinitionCollection(string fulltextSearch)
        {
            // Definitions come from every form definition of the customer for this activity; the
            // filter then keeps only those answered on it.
            var formsDefinitionCollection = _activity.CustomerActivityBl.Customer.GetAllFormDefinitions(_activity.CustomerActivityBl);
            var formDefinitionsFilter = new FormDefinitionCollectionFilterBuilder();
            formDefinitionsFilter.FilterFormsAnsweredOnActivity(_activity.CustomerActivityBl);

            // A null or empty search skips the fulltext filter, so both give the same result as
            // calling with no argument.
            if (!string.IsNullOrEmpty(fulltextSearch))
                formDefinitionsFilter.FilterFormsUsingFulltext(fulltextSearch);

            formsDefinitionCollection.LoadItems(formDefinitionsFilter);

            return formsDefinitionCollection;
        }

        #endregion

        #region Filled monitorings

        /// <summary>
        /// Gets the filled monitorings count.
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetFilledMonitoringsCountAsync()
        {
            var monitoringsCount = 0;

            Action action = () =>
            {
                // Called with the default null search, so the count never applies a fulltext
                // filter even when a later list call does.
                var monitorings = GetFilledMonitoringsDefinitionCollection();
                monitoringsCount = monitorings.Count;
            };

            await CustomTaskScheduler.Schedule(action);

            return monitoringsCount;
        }

        /// <summary>
        /// Gets the filled monitorings based on the optional parameters.
        /// </summary>
        /// <param name="fulltextSearch">The fulltext search.</param>
        /// <returns></returns>
        public async Task<CollectionPresenter<MonitoringDefinition>> GetFilledMonitoringsAsync(string fulltextSearch = null)
        {
            var result = default(CollectionPresenter<MonitoringDefinition>);

            Action action = () =>
            {
                var monitorings = GetFilledMonitoringsDefinitionCollection(fulltextSearch)
                    .Select(m => new MonitoringDefinition(m, _activity.GetCustomer().BlCustomer)).ToList();

                result = new CollectionPresenter<MonitoringDefinition>(monitorings);
            };

            await CustomTaskScheduler.Schedule(action);

            return result;
        }

        /// <summary>
        /// Gets the filled monitoring definition collection.
        /// </summary>
        /// <param name="fulltextSearch">The fulltext search.</param>
        /// <returns></returns>
        [SchedulerInvocationRequired]
        private MonitoringDefinitionCollection GetFilledMonitoringsDefinitionCollection(string fulltextSearch = null)
        {
            var monitoringFilter = new MonitoringDefinitionCollectionFilterBuilder();
            // Keeps only monitoring definitions answered on this activity.
            monitoringFilter.FilterMonintoringsAnsweredOnActivity(_activity.CustomerActivityBl);

            // As with forms, null and empty both skip the fulltext filter.
            if (!string.IsNullOrEmpty(fulltextSearch))
                monitoringFilter.FilterMonitoringsUsingFulltext(fulltextSearch);

            // The filter is applied only when LoadItems runs, so building it before fetching the
            // collection does not change the result.
            var monitoringDefinitions = _activity.CustomerActivityBl.Customer.GetAllAvailableMonitorings(_activity.CustomerActivityBl);
            monitoringDefinitions.LoadItems(monitoringFilter);

            return monitoringDefinitions;
        }

        #endregion

        #region Audited locations

        /// <summary>
        /// Gets the audited locations count.
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetAuditedLocationsCountAsync()
        {
            var locationsCount = 0;

            Action action = () =>
            {
                // Count and list share the helper, so both see the same locations.
                var locations = GetAuditedLocationsCollection();
                locationsCount = locations.Count;
            };

            await CustomTaskScheduler.Schedule(action);

            return locationsCount;
        }

        /// <summary>
        /// Gets the audited locations.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<EditableLocation>> GetAuditedLocationsAsync()
        {
            var result = default(CollectionPresenter<EditableLocation>);

            Action action = () =>
            {
                var locations = GetAuditedLocationsCollection();

                // Each EditableLocation is given the whole loaded collection as well as its own
                // item, with the flag set to false.
                var locationsOnActivity = locations.Select(l => new EditableLocation(l, locations, false)).ToList();
                result = new CollectionPresenter<EditableLocation>(locationsOnActivity);
            };

            await CustomTaskScheduler.Schedule(action);

            return result;
        }

        /// <summary>
        /// Gets the audited locations collection.
        /// </summary>
        /// <returns></returns>
        [SchedulerInvocationRequired]
        private LocationCollection GetAuditedLocationsCollection() 
        {
            // Locations are fetched from the customer for this activity, then narrowed by the
            // filter below.
            var locations = _activity.CustomerActivityBl.Customer.GetLocations(_activity.CustomerActivityBl);

            var locationsFilter = new LocationCollectionFilterBuilder();
            // A location counts as audited here only if it was created on this activity.
            locationsFilter.FilterLocationsCreatedOnActivity(_activity.CustomerActivityBl);

            locations.LoadItems(locationsFilter);

            return locations;
        }

        /// <summary>
        /// Gets the checked planograms count.
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetCheckedPlanogramsCountAsync()
        {
            var planogramsCount = 0;

            Action action = () =>
            {
                // Shares the helper with GetCheckedPlanogramsAsync, so the count matches the list
                // length.
                var planograms = GetCheckedPlanogramsCollection();
                planogramsCount = planograms.Count;
            };

            await CustomTaskScheduler.Schedule(action);

            return planogramsCount;
        }

        #endregion

        #region Planograms

        /// <summary>
        /// Gets the checked planograms.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<Planogram>> GetCheckedPlanogramsAsync()
        {
            // Stays null if the action does not reach the assignment.
            CollectionPresenter<Planogram> planogramsPresenter = null;

            Action action = () =>
            {
                var planograms = GetCheckedPlanogramsCollection();

                // Wrapped inside the action and materialized with ToList so no loading happens
                // later on another thread.
                var planogramsOnActivity = planograms.Select(p => new Planogram(p)).ToList();
                planogramsPresenter = new CollectionPresenter<Planogram>(planogramsOnActivity);
            };

            await CustomTaskScheduler.Schedule(action);

            return planogramsPresenter;
        }

        /// <summary>
        /// Gets the planograms collection.
        /// </summary>
        /// <returns></returns>
        [SchedulerInvocationRequired]
        private PlanogramCollection GetCheckedPlanogramsCollection()
        {
            // Planograms come from the customer for this activity and are narrowed by the filter.
            var planograms = _activity.CustomerActivityBl.Customer.GetPlanograms(_activity.CustomerActivityBl);

            var planogramsFilter = new PlanogramCollectionFilterBuilder();
            // Only planograms checked on this activity remain after LoadItems.
            planogramsFilter.FilterOnlyPlanogramsCheckedOnActivity(_activity.CustomerActivityBl);
            planograms.LoadItems(planogramsFilter);

            return planograms;
        }

        #endregion

        /// <summary>
        /// Creates the historical payment in business layer based on the <paramref name="historicalPayment"/> information .
        /// </summary>
        /// <param name="historicalPayment">The historical payment.</param>
        private HistoricalPaymentBase CreateHistoricalPayment(HistoricalPayment historicalPayment)
        {
            // Traced outcomes: Approved with a Check method gives a HistoricalPayment; Approved
            // with any other method type fails the first test, is not Rejected, and so becomes a
            // WaitingForApprovalPayment; Rejected gives a RejectedPayment whatever the method; any
            // status other than Approved, NotApplicable or Rejected falls through to
            // WaitingForApprovalPayment.
            var appPayment = default(HistoricalPaymentBase);

            // Both conditions must hold: status Approved or NotApplicable, and a NonCheck or Check
            // payment method.
            if (((historicalPayment.ApprovalStatus == ApprovalPaymentStatus.Approved) ||
                (historicalPayment.ApprovalStatus == ApprovalPaymentStatus.NotApplicable)) &&
                ((historicalPayment.PaymentMethod.Type == PaymentMethodTypes.NonCheck) ||
                (historicalPayment.PaymentMethod.Type == PaymentMethodTypes.Check)))
            {
                // Payments.HistoricalPayment is the application-layer type; the bare name
                // HistoricalPayment is aliased to the business-layer type, which is the parameter
                // type. A new Customer wrapper is made for every payment.
                appPayment = Payments.HistoricalPayment.Create(historicalPayment, new Customer(historicalPayment.Customer));
            }
            else if (historicalPayment.ApprovalStatus == ApprovalPaymentStatus.Rejected)
            {
                // Rejection is tested only after the first branch fails, but a rejected payment
                // cannot pass it, since that branch needs Approved or NotApplicable.
                appPayment = Payments.RejectedPayment.Create(historicalPayment, new Customer(historicalPayment.Customer));
            }
            else
            {
                // Catch-all branch for every case the two tests above do not match.
                appPayment = Payments.WaitingForApprovalPayment.Create(historicalPayment, new Customer(historicalPayment.Customer));
            }

            return appPayment;
        }

        #endregion
    }
}
