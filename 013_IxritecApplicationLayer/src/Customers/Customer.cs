/*
 * Wraps a business-layer customer record for the application layer. Plain properties read straight
 * through to the wrapped object. Anything that loads data or needs rights is async: many methods
 * first await a permission check on the session user and throw InvalidOperationException when it
 * fails. The business-layer work then runs inside a CustomTaskScheduler.Schedule block, which
 * stores its result in a captured local that is wrapped in a presenter or application-layer type
 * after the await. The current user, trip and default sales team always come from
 * ApplicationSessionContext.Instance. Each instance keeps a cache of sales-team data, lazily
 * loaded default payer ids, and an optimisation settings object used when the position is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.ApplicationLayer.BookingSheets;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Contracts;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers.Data;
using Ixritec.ApplicationLayer.Documents.Compensations;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Notices;
using Ixritec.ApplicationLayer.Objectives;
using Ixritec.ApplicationLayer.Payments;
using Ixritec.ApplicationLayer.PosMaterials;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Recommendations;
using Ixritec.ApplicationLayer.ReceivablePayments;
using Ixritec.ApplicationLayer.SalesFolder;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.ShelfAudits;
using Ixritec.ApplicationLayer.StoreRatings;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.Warehouses;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Objectives;
using Ixritec.BusinessLayer.ReceivablePayments;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.StoreRatings;
using Ixritec.BusinessLayer.Tasks;
using Ixritec.BusinessLayer.Users;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;
using FinalCompensation = Ixritec.ApplicationLayer.Documents.Compensations.FinalCompensation;
using FinalOrder = Ixritec.ApplicationLayer.Documents.Orders.FinalOrder;
using SalesTeam = Ixritec.ApplicationLayer.SalesTeams.SalesTeam;
using User = Ixritec.ApplicationLayer.Users.User;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Implements ICustomerInfo and IRelatableObject over one business customer. Each instance owns
    /// its own sales-team data cache and default payer ids. Two wrappers of the same record compare
    /// equal, but they do not share those caches, so data cached on one is not visible through the
    /// other.
    /// </summary>
    public class Customer : ICustomerInfo, IRelatableObject
    {
        #region Private fields

        /// <summary>
        /// The wrapped business customer. Every data property below reads through to it on each
        /// access instead of copying values at construction, so a property always returns whatever
        /// the business object holds at that moment.
        /// </summary>
        private readonly BusinessLayer.Customers.Customer _customer;
        /// <summary>
        /// Sales-team data cache keyed by SalesTeamInternalId. GetSTDataAsync fills it on demand.
        /// Nothing in this class removes entries, so every later call for the same team returns the
        /// first object built for that team.
        /// </summary>
        private readonly Dictionary<int, CustomerSTData> _customerSTDataDictionary;
        /// <summary>
        /// Created once per customer. SavePositionAsync reads its travel-time setting to decide
        /// whether activity dates must have their travel-time caches cleared after the new position
        /// is stored.
        /// </summary>
        private readonly ActivitiesOptimisationSettings _activitiesOptimisationSettings;

        /// <summary>
        /// Filled lazily by GetDefaultPayerIds, where null means not loaded yet. Once set, the
        /// stored result is returned on every later call and is not reloaded for the life of this
        /// wrapper.
        /// </summary>
        private IEnumerable<int> _defaultPayerIds;

        #endregion

        #region Constructor

        /// <summary>
        /// Internal, so only code in this assembly creates wrappers. It only stores the given
        /// business object and creates the empty cache and settings objects. It loads nothing, so
        /// the first database work happens in later member calls.
        /// </summary>
        internal Customer(BusinessLayer.Customers.Customer customer)
        {
            _customer = customer;
            _customerSTDataDictionary = new Dictionary<int, CustomerSTData>();
            _activitiesOptimisationSettings = new ActivitiesOptimisationSettings();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Returns the unique identifier of the object.
        /// </summary>
        public int UniqueIdentifier => CustomerInternalId;

        /// <summary>
        /// Returns the type of the customer.
        /// </summary>
        public CustomerInfoType Type => CustomerInfoType.Customer;

        /// <summary>
        /// Returns the internal identifier of the customer.
        /// </summary>
        public int CustomerInternalId => _customer.CustomerInternalId;

        /// <summary>
        /// Returns the name of the customer.
        /// </summary>
        public string Name => _customer.Name;

        /// <summary>
        /// Returns the name 2 of the customer.
        /// </summary>
        public string Name2 => _customer.Name2;

        /// <summary>
        /// Returns the name 3 of the customer.
        /// </summary>
        public string Name3 => _customer.Name3;

        /// <summary>
        /// Returns the name 4 of the customer.
        /// </summary>
        public string Name4 => _customer.Name4;

        /// <summary>
        /// Returns the address 1 of the customer.
        /// </summary>
        public string Address1 => _customer.Address1;

        /// <summary>
        /// Returns the address 2 of the customer.
        /// </summary>
        public string Address2 => _customer.Address2;

        /// <summary>
        /// Returns the city of the customer.
        /// </summary>
        public string City => _customer.City;

        /// <summary>
        /// Returns the zip of the customer.
        /// </summary>
        public string Zip => _customer.Zip;

        /// <summary>
        /// Returns the district of the customer.
        /// </summary>
        public string District => _customer.District;

        /// <summary>
        /// Returns the country of the customer.
        /// </summary>
        public string Country => _customer.Country;

        /// <summary>
        /// Returns the state of the customer.
        /// </summary>
        public string State => _customer.State;

        /// <summary>
        /// Returns the payment limit of the customer.
        /// </summary>
        public decimal? PaymentLimit => _customer.PaymentLimit;

        #endregion

        #region Public methods

        /// <summary>
        /// Returns campaign with last version at customer.
        /// </summary>
        /// <returns>Instance of <see cref="CampaignPresenter"/>.</returns>
        /// <exception cref="InvalidOperationException">Missing permission to view campaigns.</exception>
        public async Task<CampaignPresenter> GetCampaignsPresenterAsync()
        {
            // The campaign permission is awaited before the presenter is built. A user without it
            // gets an InvalidOperationException that carries no message, and no CampaignPresenter
            // is created.
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewCampaignsAsync())
            {
                throw new InvalidOperationException();
            }

            return new CampaignPresenter(this);
        }

        /// <summary>
        /// Returns an instance of a presenter of notices associated with the customer.
        /// </summary>
        /// <returns>Instance of <see cref="NoticePresenter"/>.</returns>
        public NoticePresenter NoticePresenter => new NoticePresenter(this);

        /// <summary>
        /// Returns an instance of a presenter of recommendations associated with the customer.
        /// </summary>
        /// <returns>Instance of <see cref="RecommendationPresenter"/>.</returns>
        public RecommendationPresenter RecommendationPresenter => new RecommendationPresenter(this);

        /// <summary>
        /// Returns an instance of a presenter of shelf audits associated with the customer.
        /// </summary>
        /// <returns>Instance of <see cref="ShelfAuditPresenter"/>.</returns>
        /// <exception cref="InvalidOperationException">Missing permission to view shelves audits.</exception>
        public async Task<ShelfAuditPresenter> GetShelfAuditPresenterAsync()
        {
            // Shelf audits use the same monitorings-and-shelf-audits permission that
            // GetAvailableCustomerMonitoringsAsync checks, so changing that permission affects
            // both features together.
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewMonitoringsAndShelfAuditsAsync())
            {
                throw new InvalidOperationException();
            }

            return new ShelfAuditPresenter(this);
        }

        /// <summary>
        /// Returns an instance of a presenter of receivables associated with the customer.
        /// </summary>
        /// <returns>Instance of <see cref="ReceivableListPresenter"/>.</returns>
        /// <exception cref="InvalidOperationException">Missing permission to view receivable payments.</exception>
        public async Task<ReceivableListPresenter> GetReceivableListPresenterAsync()
        {
            // Guarded by the receivable-payments view permission. The failure is an
            // InvalidOperationException with no message, thrown before any open items are loaded.
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewReceivablesPaymentsAsync())
            {
                throw new InvalidOperationException();
            }

            // Written by the scheduled delegate and read only after the await has completed, so
            // the presenter below receives the loaded collection.
            OpenItemCollection openItems = null;

            // Loads the open items for the current session user inside the scheduled block. The
            // internal GetOpenItems method makes the same call directly, with no scheduling and no
            // permission check.
            await CustomTaskScheduler.Schedule(() =>
                {
                    openItems = _customer.GetOpenItems(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                });

            return new ReceivableListPresenter(openItems, this);
        }

        /// <summary>
        /// Returns an instance of a presenter of tasks associated with the customer.
        /// </summary>
        public TaskPresenter TaskPresenter => new TaskPresenter(() => _customer.GetTasks(ApplicationSessionContext.Instance.CurrentUser.BlUser, null), this, null);

        /// <summary>
        /// Returns the position of the customer.
        /// </summary>
        public Infrastructure.GeographicCoordinates Position
        {
            // Builds a new application-layer coordinate object on every read, or returns null when
            // the business customer has no position. Two reads therefore never return the same
            // instance, and callers should compare the coordinate values instead.
            get
            {
                Infrastructure.GeographicCoordinates differenceCoordinate = null;

                if (_customer.Position != null)
                {
                    differenceCoordinate = new Infrastructure.GeographicCoordinates(_customer.Position);
                }

                return differenceCoordinate;
            }
        }

        /// <summary>
        /// Return the safety radius in meters.
        /// </summary>
        public int? SafetyRadiusInMeters => _customer.SafetyRadiusInMeters;

        /// <summary>
        /// Returns an instance of a presenter of customer relationships associated with the customer and current user.
        /// </summary>
        public CustomerRelationshipsPresenter CustomerRelationshipsPresenter => new CustomerRelationshipsPresenter(this);

        /// <summary>
        /// Returns an instance of a presenter of contracts associated with the customer.
        /// </summary>
        /// <returns>Instance of <see cref="ContractsPresenter"/>.</returns>
        /// <exception cref="InvalidOperationException">Missing permission to view contracts.</exception>
        public async Task<ContractsPresenter> GetContractsPresenterAsync()
        {
            // Contracts need their own view permission. Without it the call throws an
            // InvalidOperationException with no message before ContractsPresenter is constructed.
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewContractsAsync())
            {
                throw new InvalidOperationException();
            }

            return new ContractsPresenter(this);
        }

        /// <summary>
        /// Returns a flag indicating whether the edit of the position is allowed.
        /// </summary>
        /// <returns>Returns <c>true</c> if the edit of the position is allowed; otherwise <c>false</c>.</returns>
        public async Task<bool> IsEditPositionAllowedAsync()
        {
            // Starts as false and is overwritten inside the scheduled block with the
            // IsEditCustomerGPSAllowed flag from the current business user's configuration.
            // SavePositionAsync relies on this method for its own check.
            var result = false;

            await CustomTaskScheduler.Schedule(() =>
                {
                    result = ApplicationSessionContext.Instance.CurrentUser.BlUser.Configuration.IsEditCustomerGPSAllowed;
                });

            return result;
        }

        /// <summary>
        /// Saves the position of the customer.
        /// </summary>
        /// <param name="position">New position of the customer.</param>
        /// <exception cref="InvalidOperationException">When edit of customer position is not allowed.</exception>
        public async System.Threading.Tasks.Task SavePositionAsync(Infrastructure.GeographicCoordinates position)
        {
            // Uses the same configuration flag as IsEditPositionAllowedAsync, so the check a UI
            // performs and the save always agree. When editing is not allowed, the call throws
            // before anything is written.
            if (!await IsEditPositionAllowedAsync())
            {
                throw new InvalidOperationException();
            }

            // Collects the calendar dates whose travel-time caches must be cleared. It stays empty
            // when travel times are not in use, and then the final loop clears nothing.
            var activityCalendarDates = new List<DateTime>();

            // Awaited outside the scheduled block. Because the test below is == true, a null
            // result is treated the same as false, and in that case no activities are queried.
            bool? activeTravelTime = await _activitiesOptimisationSettings.GetUseTravelTimesAsync();

            await CustomTaskScheduler.Schedule(() =>
                {
                    // Converts the position to business-layer coordinates (latitude, longitude,
                    // accuracy) and saves it for the current user. A null position fails here with
                    // a NullReferenceException, after the permission check has passed.
                    _customer.SavePosition(new BusinessLayer.Infrastructure.GeographicCoordinates(position.Latitude, position.Longitude, position.Accuracy), ApplicationSessionContext.Instance.CurrentUser.BlUser);

                    if (activeTravelTime == true)
                    {
                        // Chooses the day to inspect: the running trip's calendar date when a trip
                        // exists; otherwise the calendar date computed for the current user at the
                        // current time, reduced to its date part.
                        var currentDay = ApplicationSessionContext.Instance.CurrentTrip != null ? ApplicationSessionContext.Instance.CurrentTrip.CalendarDate : CalendarDateStorage.Instance.GetCalendarDate(ApplicationSessionContext.Instance.CurrentUser, CurrentDateTime.Instance.Get()).Date;
                        // GetDayTime returns a pair. Item1 and Item2 are used below as the start
                        // and end of the time span that limits the activity query.
                        var workingHourSpan = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, currentDay, currentDay);
                        var activityCollection = new BusinessLayer.Activities.ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                        var activityFilter = new BusinessLayer.Activities.ActivityCollectionFilterBuilder();
                        activityFilter.FilterActivitiesWitihinTimeSpan(workingHourSpan.Item1, workingHourSpan.Item2);
                        activityFilter.FilterActivitesForCustomer(_customer);
                        activityCollection.LoadItems(activityFilter);
                        // Keeps only activities whose type has the StandardCustomerActivity flag.
                        // Each one is wrapped as a CustomerActivity to read its calendar date, and
                        // Distinct removes repeats, so each affected date is cleared once. The
                        // explicit cast requires every such activity to be a business-layer
                        // CustomerActivity.
                        activityCalendarDates = activityCollection.Where(x => new CodelistItem(x.Type).Flags.IsSet(ActivityTypeFlags.StandardCustomerActivity)).Select((x) => new CustomerActivity(new BlWrapperCustomerActivity((BusinessLayer.Activities.CustomerActivity)x)).CalendarDate).Distinct().ToList();
                    }
                });

            // Cache clearing runs after the scheduled block, with one awaited call per distinct
            // date in list order. An empty list makes the save the only effect.
            foreach (var activityCalendarDate in activityCalendarDates)
            {
                await TravelTimeStorage.ClearCacheAsync(activityCalendarDate);
            }
        }

        /// <summary>
        /// Returns default instance of a presenter of payments associated with the customer and current user.
        /// </summary>
        public async Task<PaymentsPresenter> GetPaymentsPresenterAsync()
        {
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewPaymentsAsync())
            {
                throw new InvalidOperationException();
            }

            // The payment mode from the user configuration picks the presenter. Global gives
            // GlobalPaymentsPresenter; every other mode gives SalesTeamDependentPaymentsPresenter.
            // Both are returned through the PaymentsPresenter base type.
            PaymentsPresenter presenter = (await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetPaymentModeAsync() == PaymentMode.Global
                ? new GlobalPaymentsPresenter(this) : new SalesTeamDependentPaymentsPresenter(this));

            return presenter;
        }

        /// <summary>
        /// Delegates to a new ActivitiesPresenter and passes this customer. It makes no permission
        /// or trip check of its own; all validation comes from that presenter.
        /// </summary>
        public async Task<QuickStartActivityValidation> CanQuickStartActivityAsync()
        {
            var activityPresenter = new ActivitiesPresenter();

            return await activityPresenter.CanQuickStartActivityAsync(this);
        }

        /// <summary>
        /// These contact, registration, credit, flag and custom-field properties read through to
        /// the business customer on each access and pass null values on unchanged.
        /// </summary>
        public string Id => _customer.Id;

        public int? InternationalLocationNumber => _customer.InternationalLocationNumber;

        public string Phone => _customer.Phone;

        public string Mobile => _customer.Mobile;

        public string Fax => _customer.Fax;

        public string Email => _customer.Email;

        public string Webpage => _customer.Webpage;

        public string Note => _customer.Note;

        public string VatCode => _customer.VatCode;

        public string EuRegistrationCode => _customer.EuRegistrationCode;

        public string RegistrationCode => _customer.RegistrationCode;

        public string Account => _customer.Account;
        
        public string IBAN => _customer.IBAN;

        public decimal? Credit => _customer.Credit;

        public decimal? CreditLimit => _customer.CreditLimit;

        public bool IsWholesaler => _customer.IsWholesaler;

        public string TextField1 => _customer.TextField1;

        public string TextField2 => _customer.TextField2;

        public int? IntegerField1 => _customer.IntegerField1;

        public int? IntegerField2 => _customer.IntegerField2;

        public decimal? DecimalField1 => _customer.DecimalField1;

        public decimal? DecimalField2 => _customer.DecimalField2;

        /// <summary>
        /// Returns a flag indicating whether the customer is credit blocked.
        /// </summary>
        public bool IsCreditBlocked => _customer.IsCreditBlocked;

        public bool IsActivityBlocked => _customer.IsActivityBlocked;

        /// <summary>
        /// Returns an instance of presenter containing information about stocks.
        /// </summary>
        /// <returns>An instance of presenter containing information about stocks.</returns>
        public async Task<SalesFolderPresenter> GetSalesFolderPresenterAsync()
        {
            // Both sales folder presenters depend on this one view permission. Without it, the
            // call throws before the presenter is built with the current session user and this
            // customer.
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewSalesFolderAsync())
            {
                throw new InvalidOperationException();
            }
            return new SalesFolderPresenter(ApplicationSessionContext.Instance.CurrentUser, this);
        }

        /// <summary>
        /// Returns an instance of presenter containing information about OCB promotions.
        /// </summary>
        /// <returns>An instance of presenter containing information about OCB promotions.</returns>
        public async Task<OcbSalesFolderPresenter> GetOcbSalesFolderPresenterAsync()
        {
            // Same permission check as GetSalesFolderPresenterAsync, and built from the same
            // arguments. Only the presenter type differs between the two methods.
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewSalesFolderAsync())
            {
                throw new InvalidOperationException();
            }
            return new OcbSalesFolderPresenter(ApplicationSessionContext.Instance.CurrentUser, this);
        }

        /// <summary>
        /// Returns the instance of a presenter of booking sheets.
        /// </summary>
        /// <returns>Instance of <see cref="BookingSheetsPresenter"/>.</returns>
        /// <exception cref="InvalidOperationException">Missing permission to view booking sheets.</exception>
        public async Task<BookingSheetsPresenter> GetBookingSheetsPresenterAsync()
        {
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewBookingSheetsAsync())
            {
                throw new InvalidOperationException();
            }

            // Unlike most presenters in this class, BookingSheetsPresenter receives the
            // business-layer customer rather than this wrapper.
            return new BookingSheetsPresenter(BlCustomer);
        }

        /// <summary>
        /// Returns an instance of a presenter of orders associated with the customer.
        /// </summary>
        /// <returns>Instance of <see cref="OrdersPresenter"/>.</returns>
        /// <exception cref="InvalidOperationException">Missing permission to view orders.</exception>
        public async Task<OrdersPresenter> GetOrdersPresenterAsync()
        {
            // Runs first and synchronously. With no running trip, the method throws "Trip is not
            // currently running" before any permission lookup is awaited.
            ThrowExceptionIfTripIsNotCurrentlyRunning();

            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewOrdersAsync())
            {
                throw new InvalidOperationException();
            }

            // Both rights are needed: viewing orders and creating orders outside an activity. If
            // either is missing, the call throws an InvalidOperationException with no message.
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToCreateOrderOutsideActivityAsync())
            {
                throw new InvalidOperationException();
            }

            return new OrdersPresenter(this, true);
        }

        /// <summary>
        /// Returns an collection presenter of available extended summary print templates.
        /// </summary>
        /// <returns>Available extended summary print templates ordered by name.</returns>
        public async Task<CollectionPresenter<CustomerExtendedSummaryPrintTemplate>> GetAvailableExtendedSummaryPrintTemplates()
        {
            // Delegates to the static CustomerPresenter method with no arguments, so the template
            // list does not depend on which customer it is called on.
            return await CustomerPresenter.GetAvailableExtendedSummaryPrintTemplates();
        }

        /// <summary>
        /// Asynchronously prints print template with extended database summary for customer.
        /// </summary>
        /// <param name="printTemplate">Print template.</param>
        /// <param name="printEngineExportType">Print export type.</param>
        /// <returns>Generated outbound print file data.</returns>
        public async Task<PrintFile> PrintAsync(CustomerExtendedSummaryPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            // Both locals are set inside the scheduled block. Any exception from Print is stored
            // there rather than escaping the delegate, and it is raised again after the await.
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            Exception exception = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    // The application-layer export type is cast to the business-layer enum by its
                    // underlying value, so members of the two enums must keep matching numbers.
                    printFile = _customer.Print(printTemplate.BlCustomerExtendedSummaryPrintTemplate, (BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            });

            // Raises the captured exception on the caller's side of the await. Using throw on a
            // stored exception object starts a new stack trace at this point.
            if (exception != null)
            {
                throw exception;
            }

            PrintFile result = null;

            // A null business print file produces a null result rather than an empty PrintFile
            // wrapper.
            if (printFile != null)
            {
                result = new PrintFile(printFile);
            }

            return result;
        }

        /// <summary>
        /// Returns the type of a relatable object.
        /// </summary>
        public RelatableObjectType RelatableObjectType => RelatableObjectType.Customer;

        #endregion

        #region Internal properties

        /// <summary>
        /// Gives other application-layer types the same wrapped business instance. In this class it
        /// feeds the booking sheets presenter, the monitoring definitions and the sales-team
        /// filters.
        /// </summary>
        internal BusinessLayer.Customers.Customer BlCustomer => _customer;

        #endregion

        #region Internal methods

        /// <summary>
        /// Same load as in GetReceivableListPresenterAsync, but it runs directly in the caller
        /// without CustomTaskScheduler and without any permission check.
        /// </summary>
        internal OpenItemCollection GetOpenItems()
        {
            return _customer.GetOpenItems(ApplicationSessionContext.Instance.CurrentUser.BlUser);
        }

        /// <summary>
        /// Returns <see cref="CustomerPosMaterialsPresenter"/>, the presenter for POS materials related to the current customer.
        /// </summary>
        /// <returns>Instance of customer POS materials presenter.</returns>
        public async Task<CustomerPosMaterialsPresenter> GetCustomerPosMaterialsPresenterAsync()
        {
            // The presenter is constructed before the permission check, so it is created even when
            // the call then throws. Only the return depends on the check.
            var posMaterialPresenter = new CustomerPosMaterialsPresenter(this);

            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewPosMaterialsAsync())
            {
                throw new InvalidOperationException();
            }

            return posMaterialPresenter;
        }

        /// <summary>
        /// Returns the instance of the customer sales team data.
        /// </summary>
        /// <param name="salesTeam">Sales team of the customer data.</param>
        public async Task<CustomerSTData> GetSTDataAsync(SalesTeam salesTeam = null)
        {
            CustomerSTData customerSTData = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    // Uses the current user's default sales team unless salesTeam is given, in
                    // which case that team's business object is used. Without a team argument,
                    // results follow whatever the default team is at call time.
                    var st = ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam;
                    if (salesTeam != null)
                    {
                        st = salesTeam.BlSalesTeam;
                    }
                    // Looks up the cache by SalesTeamInternalId. On a miss, the data is built from
                    // the business customer, wrapped by CustomerSTData.Create and stored. For
                    // example, two calls without an argument for a user whose default team id is 7
                    // return the same object, stored under key 7.
                    if (
                        !_customerSTDataDictionary.TryGetValue(
                            st.SalesTeamInternalId, out customerSTData))
                    {
                        customerSTData = CustomerSTData.Create(this, _customer.GetSTData(st));
                        _customerSTDataDictionary.Add(st.SalesTeamInternalId, customerSTData);
                    }
                });

            return customerSTData;
        }

        /// <summary>
        /// Returns <see cref="CollectionPresenter<FinalCompensation>"/>, the presenter for final compensations related to the current customer.
        /// </summary>
        /// <param name="searchText">Text for getting suggested compensations.</param>
        /// <param name="onlyMyFinalCompensations">Enumerates suggestion of user that is logged in.</param>
        /// <returns>Instance of final sales compensations presenter.</returns>
        public async Task<CollectionPresenter<FinalCompensation>> GetFinalCompensationAsync(string searchText = null, bool onlyMyFinalCompensations = false)
        {
            // The filter is built before scheduling. Null or whitespace search text adds no
            // fulltext condition, and the flag limits results to compensations created by the
            // current user. With neither, all of the customer's final compensations are loaded.
            var collectionFinalCompensationsBuilder = new FinalCompensationCollectionFilterBuilder();
            if (!String.IsNullOrWhiteSpace(searchText))
            {
                collectionFinalCompensationsBuilder.FilterFinalCompensationsUsingFulltext(searchText);
            }
            if (onlyMyFinalCompensations)
            {
                collectionFinalCompensationsBuilder.FilterFinalCompensationsCreatedByUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            }

            List<FinalCompensation> finalCompensations = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    // Loads the customer's final compensations with the filter and wraps each
                    // business item as a FinalCompensation inside the block. The list is fully
                    // built before the presenter sees it.
                    var blFinalCompensations = _customer.FinalCompensations;
                    blFinalCompensations.LoadItems(collectionFinalCompensationsBuilder);
                    finalCompensations = blFinalCompensations.Select(x => new FinalCompensation(x)).ToList();
                });

            return new CollectionPresenter<FinalCompensation>(finalCompensations);
        }

        /// <summary>
        /// Returns the instance of the presenter of objectives for customer.
        /// </summary>
        /// <param name="activity">An instance of <see cref="CustomerActivity" is an activity to which the objectives are related.class./></param>
        /// <returns>Instance of presenter.</returns>
        public async Task<ObjectivesPresenter> GetObjectivesPresenterAsync(CustomerActivity activity)
        {
            ObjectivesPresenter objectivesPresenter = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    // The activity must not be null: its business activity selects which
                    // objectives apply to this customer, and the presenter receives that business
                    // collection directly.
                    var blCustomerObjectives = _customer.GetObjectivesForCustomer(activity.CustomerActivityBl);
                    objectivesPresenter = new ObjectivesPresenter(blCustomerObjectives);
                });

            return objectivesPresenter;
        }

        /// <summary>
        /// Returns the instance of historical payment collection presenter.
        /// </summary>
        /// <returns>Instance of <see cref="HistoricalReceivablePaymentListPresenter"/>.</returns>
        public async Task<HistoricalReceivablePaymentListPresenter> GetHistoricalPaymentCollectionAsync()
        {
            HistoricalReceivablePaymentCollection historicalPaymentCollection = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    // Loaded with no filter, so every historical receivable payment of the
                    // customer is included. The presenter gets the business collection itself.
                    historicalPaymentCollection = _customer.HistoricalReceivablePayments;

                    historicalPaymentCollection.LoadItems();
                });

            return new HistoricalReceivablePaymentListPresenter(historicalPaymentCollection);
        }

        /// <summary>
        /// Asynchronously returns the collection presenter of available form definitions for <see cref="Customer"/>.
        /// </summary>
        /// <param name="activity">An instance of <see cref="CustomerActivity"/> for which results are intended.</param>
        /// <param name="fulltextSearch">Fulltext condition, can be <c>null</c>.</param>
        public async Task<CollectionPresenter<FormDefinition>> GetFormDefinitionCollectionAsync(CustomerActivity activity, string fulltextSearch = null)
        {
            var formDefinitions = new List<FormDefinition>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // Form definitions are resolved for the given activity's business object, so a
                // null activity fails here. A null or empty fulltext leaves the filter without
                // conditions.
                var blFormDefinitionCollection = _customer.GetFormDefinitions(activity.CustomerActivityBl);

                var blFormDefinitionFilterBuilder = new BusinessLayer.Forms.FormDefinitionCollectionFilterBuilder();
                if (!String.IsNullOrEmpty(fulltextSearch))
                {
                    blFormDefinitionFilterBuilder.FilterFormsUsingFulltext(fulltextSearch);
                }
                // Passes the FormName and then the FormInternalId sorting, in that order, and the
                // wrappers are added in the order the collection yields them.
                blFormDefinitionCollection.LoadItems(blFormDefinitionFilterBuilder, BusinessLayer.Forms.FormDefinitionSorting.FormName, BusinessLayer.Forms.FormDefinitionSorting.FormInternalId);

                foreach (var blFormDefinition in blFormDefinitionCollection)
                {
                    formDefinitions.Add(new FormDefinition(blFormDefinition));
                }
            });

            return new CollectionPresenter<FormDefinition>(formDefinitions);
        }

        /// <summary>
        /// Asynchronously returns the collection presenter of historical form definitions for <see cref="Customer"/>.
        /// </summary>
        /// <param name="fulltextSearch">Fulltext condition, can be <c>null</c>.</param>
        public async Task<CollectionPresenter<FormDefinition>> GetHistoricalFormDefinitionsAsync(string fulltextSearch = null)
        {
            // Both dictionaries are keyed by FormDefinitionInternalId, so repeated answers to one
            // form collapse into a single entry. Mandatory-for-day definitions are kept apart so
            // that they can be listed first.
            var mandatoryFormDefinitions = new Dictionary<int, FormDefinition>();
            var formDefinitions = new Dictionary<int, FormDefinition>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var blFormAnswerCollection = _customer.HistoricalFormAnswers;

                var blFormAnswerfilterBuilder = new BusinessLayer.Forms.FormAnswerCollectionFilterBuilder();
                if (!String.IsNullOrEmpty(fulltextSearch))
                {
                    blFormAnswerfilterBuilder.FilterFormsUsingFulltext(fulltextSearch);
                }
                blFormAnswerCollection.LoadItems(blFormAnswerfilterBuilder);

                // Each historical answer contributes its form definition, and AddFormToDictionary
                // keeps only the first wrapper per id. For example, three answers to form 12 and
                // one answer to form 40 give two entries.
                foreach (var blFormAnswer in blFormAnswerCollection)
                {
                    var blFormDefinition = blFormAnswer.FormDefinition;

                    if (blFormDefinition.MandatoryForDay)
                    {
                        AddFormToDictionary(mandatoryFormDefinitions, blFormDefinition);
                    }
                    else
                    {
                        AddFormToDictionary(formDefinitions, blFormDefinition);
                    }
                }
            });

            // Each group is sorted by Name on its own. The mandatory group then comes first in the
            // combined list and the rest follow, rather than one list sorted across both groups.
            var mandatoryFormDefinitionList = mandatoryFormDefinitions.Values.OrderBy(x => x.Name).ToList();
            var formDefinitionList = formDefinitions.Values.OrderBy(x => x.Name).ToList();

            var distinctFormDefinitions = new List<FormDefinition>();
            distinctFormDefinitions.AddRange(mandatoryFormDefinitionList);
            distinctFormDefinitions.AddRange(formDefinitionList);

            return new CollectionPresenter<FormDefinition>(distinctFormDefinitions);
        }

        /// <summary>
        /// Asynchronously returns the collection presenter of form definitions for <see cref="Customer"/> for preview mode.
        /// </summary>
        /// <param name="activityType">The type of the activity.</param>
        /// <param name="validAt"><see cref="DateTime"/> for which assignments are valid.</param>
        public async Task<CollectionPresenter<FormDefinition>> GetFormDefinitionsForPreviewAsync(CodelistItem activityType = null, DateTime? validAt = null)
        {
            var mandatoryFormDefinitions = new Dictionary<int, FormDefinition>();
            var formDefinitions = new Dictionary<int, FormDefinition>();
            var allFormDefinitions = new List<BusinessLayer.Forms.FormDefinition>();

            // Definitions available on the activity are added before those linked to tasks. When
            // an id appears in both sources, the entry built from the activity source is the one
            // kept.
            allFormDefinitions.AddRange(await GetFormDefinitionsAvailableOnActivityAsync(activityType, validAt));
            allFormDefinitions.AddRange(await GetFormDefinitionsLinkedToTasksAsync(activityType, validAt));

            foreach (var blFormDefinition in allFormDefinitions)
            {
                // PreviewMode is set on every business definition, including duplicates that are
                // skipped below. It is set before the wrapper is created, which happens only for
                // the first occurrence of each id.
                blFormDefinition.PreviewMode = true;

                // MandatoryForDay chooses the group, and ContainsKey keeps only the first
                // definition per id within that group.
                if (blFormDefinition.MandatoryForDay)
                {
                    if (!mandatoryFormDefinitions.ContainsKey(blFormDefinition.FormDefinitionInternalId))
                    {
                        mandatoryFormDefinitions.Add(blFormDefinition.FormDefinitionInternalId, new FormDefinition(blFormDefinition));
                    }
                }
                else
                {
                    if (!formDefinitions.ContainsKey(blFormDefinition.FormDefinitionInternalId))
                    {
                        formDefinitions.Add(blFormDefinition.FormDefinitionInternalId, new FormDefinition(blFormDefinition));
                    }
                }
            }
            // The result lists mandatory definitions by name, then the others by name, each id
            // once per group.
            var mandatoryFormDefinitionList = mandatoryFormDefinitions.Values.OrderBy(x => x.Name).ToList();
            var formDefinitionList = formDefinitions.Values.OrderBy(x => x.Name).ToList();

            var distinctFormDefinitions = new List<FormDefinition>();
            distinctFormDefinitions.AddRange(mandatoryFormDefinitionList);
            distinctFormDefinitions.AddRange(formDefinitionList);

            return new CollectionPresenter<FormDefinition>(distinctFormDefinitions);
        }

        /// <summary>
        /// Returns filtered collection of presenters containing information about the definitions of monitoring for the <see cref="Customer"/>.
        /// </summary>
        /// <param name="activity">An instance indicating activity the monitorings is filled on.</param>
        /// <param name="digitalMerchandisingOnly">Indicates if only monitorings with enabled DM option should be loaded.</param>
        /// <param name="fulltextSearch">Indicates if only monitorings filtered by full text should be loaded.</param>
        public async Task<CollectionPresenter<MonitoringDefinition>> GetAvailableMonitoringsAsync(CustomerActivity activity, bool digitalMerchandisingOnly = false, string fulltextSearch = null)
        {
            // This overload leaves the preview flag at the helper's default of false, so disabled
            // monitorings are listed without being switched to preview mode.
            return await GetAvailableCustomerMonitoringsAsync(activity, digitalMerchandisingOnly, fulltextSearch);
        }

        /// <summary>
        /// Returns filtered collection of presenters containing information about the definitions of monitoring for the <see cref="Customer"/>.
        /// </summary>
        /// <param name="allowPreviewModeForDisabledMonitorings">Determines whether customers with disabled monitorings should be available for reviewing or not.</param>
        /// <param name="activity">An instance indicating activity the monitorings is filled on.</param>
        /// <param name="digitalMerchandisingOnly">
        ///     Indicates if only monitorings with enabled DM option should be loaded.
        /// </param>
        /// <param name="fulltextSearch">Indicates if only monitorings filtered by full text should be loaded.</param>
        public async Task<CollectionPresenter<MonitoringDefinition>> GetAvailableMonitoringsAsync(
            bool allowPreviewModeForDisabledMonitorings,
            CustomerActivity activity,
            bool digitalMerchandisingOnly = false,
            string fulltextSearch = null)
        {
            // Passes the preview flag last because the private helper takes it as its final
            // parameter, while this public overload takes it first.
            var result = await GetAvailableCustomerMonitoringsAsync(
                             activity, digitalMerchandisingOnly, fulltextSearch, allowPreviewModeForDisabledMonitorings);

            return result;
        }

        /// <summary>
        /// Returns filtered collection of presenters containing information about historical monitorings for the <see cref="Customer"/>.
        /// </summary>
        /// <param name="activity">Activity for which monitorings are filled.</param>
        /// <param name="user">User which filled monitoring.</param>
        /// <param name="fulltextSearch">Fulltext string to filter monitorings.</param>
        public async Task<CollectionPresenter<HistoricalMonitoringAnswer>> GetHistoricalMonitoringsAsync(CustomerActivity activity = null, User user = null, string fulltextSearch = null)
        {
            // The activity and user filters are added only when those arguments are non-null. With
            // neither, only the fulltext condition can limit the answers, and it is added only for
            // non-empty text.
            var filter = CreateHistoricalMonitoringAnswerCollectionFilter(user, activity);

            if (!string.IsNullOrEmpty(fulltextSearch))
            {
                filter.FilterMonitoringsUsingFulltext(fulltextSearch);
            }

            var historicalMonitoringAnswers = new List<HistoricalMonitoringAnswer>();

            await CustomTaskScheduler.Schedule(() =>
                {
                    var historicalMonitoringAnswerCollection = _customer.GetHistoricalMonitorings();
                    historicalMonitoringAnswerCollection.LoadItems(filter);

                    foreach (var historicalMonitoringAnswer in historicalMonitoringAnswerCollection)
                    {
                        // A new MonitoringDefinition wrapper, tied to this customer's business
                        // object, is built for each answer. Two answers to the same definition
                        // therefore get separate wrapper instances.
                        var monitoringDefinition = new MonitoringDefinition(historicalMonitoringAnswer.MonitoringDefinition, _customer);

                        historicalMonitoringAnswers.Add(new HistoricalMonitoringAnswer(historicalMonitoringAnswer, monitoringDefinition));
                    }
                });

            return new CollectionPresenter<HistoricalMonitoringAnswer>(historicalMonitoringAnswers);
        }

        /// <summary>
        /// Asynchronously returns the collection presenter of monitoring definitions for preview mode.
        /// </summary>
        /// <param name="activityType">The type of the activity.</param>
        /// <param name="validAt"><see cref="DateTime"/> for which assignments are valid.</param>
        /// <param name="allowPreviewModeForDisabledMonitorings">
        ///     Determines whether customers with disabled monitorings should be available for reviewing or not.
        /// </param>
        /// <param name="fullText">
        ///     Search string.
        /// </param>
        public async Task<CollectionPresenter<MonitoringDefinition>> GetMonitoringDefinitionsForPreviewAsync(
            CodelistItem activityType = null, 
            DateTime? validAt = null,
            bool allowPreviewModeForDisabledMonitorings = true,
            string fullText = null)
        {
            // Unlike the GetAvailableMonitoringsAsync overloads, preview of disabled monitorings
            // defaults to true here. Both sources receive the same activity type, date and search
            // text.
            var mandatoryMonitoringDefinitions = new Dictionary<int, MonitoringDefinition>();
            var monitoringDefinitions = new Dictionary<int, MonitoringDefinition>();
            var allMonitoringDefinitions = new List<BusinessLayer.Monitorings.MonitoringDefinition>();

            allMonitoringDefinitions.AddRange(
                await GetMonitoringDefinitionsAvailableOnActivityAsync(activityType, validAt, fullText));
            allMonitoringDefinitions.AddRange(
                await GetMonitoringDefinitionsLinkedToTasksAsync(activityType, validAt, fullText));

            foreach (var blMonitoringDefinition in allMonitoringDefinitions)
            {
                // A definition is put in preview mode when it is enabled or when the flag allows
                // disabled ones. A disabled definition with the flag false keeps its current
                // PreviewMode and is still added to the result.
                if (blMonitoringDefinition.Enabled || allowPreviewModeForDisabledMonitorings)
                {
                    blMonitoringDefinition.PreviewMode = true;
                }

                // Monitorings are grouped by MandatoryForActivity, whereas forms use
                // MandatoryForDay. The first definition per id wins, and activity-sourced entries
                // were added first.
                if (blMonitoringDefinition.MandatoryForActivity)
                {
                    if (!mandatoryMonitoringDefinitions.ContainsKey(blMonitoringDefinition.MonitoringDefinitionInternalId))
                    {
                        mandatoryMonitoringDefinitions.Add(blMonitoringDefinition.MonitoringDefinitionInternalId, new MonitoringDefinition(blMonitoringDefinition, BlCustomer));
                    }
                }
                else
                {
                    if (!monitoringDefinitions.ContainsKey(blMonitoringDefinition.MonitoringDefinitionInternalId))
                    {
                        monitoringDefinitions.Add(blMonitoringDefinition.MonitoringDefinitionInternalId, new MonitoringDefinition(blMonitoringDefinition, BlCustomer));
                    }
                }
            }

            // Same ordering as the form preview: mandatory definitions by name first, then the
            // others by name.
            var mandatoryMonitoringDefinitionList = mandatoryMonitoringDefinitions.Values.OrderBy(x => x.Name).ToList();
            var monitoringDefinitionList = monitoringDefinitions.Values.OrderBy(x => x.Name).ToList();

            var distinctMonitoringDefinitions = new List<MonitoringDefinition>();
            distinctMonitoringDefinitions.AddRange(mandatoryMonitoringDefinitionList);
            distinctMonitoringDefinitions.AddRange(monitoringDefinitionList);

            return new CollectionPresenter<MonitoringDefinition>(distinctMonitoringDefinitions);
        }

        /// <summary>
        /// Returns the instance of the final orders list presenter.
        /// </summary>
        /// <returns>Instance of <see cref="FinalOrdersListPresenter"/>
        /// </returns>
        /// <param name="searchText">Text for getting suggested final orders.</param>
        public async Task<FinalOrdersListPresenter> GetFinalOrdersListPresenterAsync(string searchText = null)
        {
            // Only non-whitespace search text adds a fulltext condition. Otherwise all of the
            // customer's final orders are loaded.
            var collectionFinalOrderFilterBuilder = new FinalOrderCollectionFilterBuilder();
            if (!String.IsNullOrWhiteSpace(searchText))
            {
                collectionFinalOrderFilterBuilder.FilterFinalOrdersUsingFulltext(searchText);
            }

            FinalOrdersListPresenter result = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    var blFinalOrders = _customer.FinalOrders;

                    blFinalOrders.LoadItems(collectionFinalOrderFilterBuilder);

                    // The presenter receives the loaded business collection and a converter that
                    // wraps each item as a FinalOrder, so wrapping happens inside the presenter
                    // rather than here.
                    result = new FinalOrdersListPresenter(blFinalOrders, x => new FinalOrder(x));
                });

            return result;
        }

        /// <summary>
        /// Gets a value indicating whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            var result = false;

            // Equality is by internal id only, as is the hash code.
            var customer = obj as Customer;
            // A null obj, or an object of any other type, leaves result false. Only another
            // Customer with the same CustomerInternalId compares equal.
            if (customer != null)
            {
                result = customer.CustomerInternalId == this.CustomerInternalId;
            }

            return result;
        }

        /// <summary>
        /// Hashing the same CustomerInternalId that Equals compares keeps equal wrappers in the
        /// same dictionary or set bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return CustomerInternalId.GetHashCode();
        }

        /// <summary>
        /// Asynchronously returns <see cref="CustomerModificationRequest"/> if any else <c>null</c>.
        /// </summary>
        /// <returns>Instance of <see cref="CustomerModificationRequest"/>.</returns>
        public async Task<CustomerModificationRequest> GetPendingCustomerModificationRequestAsync()
        {
            CustomerModificationRequest result = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    // Asks the business customer for a pending request for the current user. When
                    // there is none, the method returns null and loads no permissions.
                    var pendingModifications = _customer.GetPendingModificationRequest(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    if (pendingModifications != null)
                    {
                        var blPermissions = ApplicationSessionContext.Instance.CurrentUser.BlUser.SecurityRole.SecurityPermissions;
                        // The role's security permissions are loaded on every call that finds a
                        // request and are passed with that request to
                        // CustomerModificationRequest.Create.
                        blPermissions.LoadItems();

                        result = CustomerModificationRequest.Create(this, blPermissions, pendingModifications);
                    }
                });

            return result;
        }

        /// <summary>
        /// Asynchronously checks listed product at customer.
        /// </summary>
        /// <returns>True, if customer has listed products, otherwise false.</returns>
        public async Task<bool> CheckExistAnyProductListedAtCustomerAsync()
        {
            var result = false;

            await CustomTaskScheduler.Schedule(() =>
                {
                    // Runs the business-layer listed-product check inside the scheduled block. The
                    // result defaults to false until the block sets it.
                    result = _customer.CheckExistAnyProductListedAtCustomer();
                });

            return result;
        }

        /// <summary>
        /// Asynchronously checks power product at customer.
        /// </summary>
        /// <returns>True, if customer has power products, otherwise false.</returns>
        public async Task<bool> CheckExistAnyPowerProductAtCustomerAsync()
        {
            var result = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                // The power-product check calls CheckExistAnyProductOnCustomerMinimumMustList on
                // the business customer.
                result = _customer.CheckExistAnyProductOnCustomerMinimumMustList();
            });

            return result;
        }

        /// <summary>
        /// Returns listed product presenter.
        /// </summary>
        /// <returns>Instance of <see cref="ListedProductPresenter"/>.</returns>
        public async Task<ListedProductPresenter> GetListedProductPresenterAsync()
        {
            var allSalesTeams = await GetAllBlSalesTeamsAsync();

            // When the user shares no sales team with this customer, the list falls back to the
            // user's default team alone, so the presenter always receives exactly one team in that
            // case.
            if (allSalesTeams.Count <= 0)
            {
                allSalesTeams = new List<BusinessLayer.SalesTeams.SalesTeam> { ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam };
            }

            return new ListedProductPresenter(_customer, allSalesTeams);
        }

        /// <summary>
        /// Returns power product presenter.
        /// </summary>
        /// <returns>Instance of <see cref="PowerProductPresenter"/>.</returns>
        public async Task<PowerProductPresenter> GetPowerProductPresenterAsync()
        {
            var allSalesTeams = await GetAllBlSalesTeamsAsync();

            // Same fallback as GetListedProductPresenterAsync: an empty shared-team list is
            // replaced by the current user's default sales team.
            if (allSalesTeams.Count <= 0)
            {
                allSalesTeams = new List<BusinessLayer.SalesTeams.SalesTeam> { ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam };
            }

            return new PowerProductPresenter(_customer, allSalesTeams);
        }

        /// <summary>
        /// Asynchronously gets last visit on this customer.
        /// </summary>
        /// <param name="user">Instance of <see cref="User"/>.</param>
        public async Task<DateTime?> GetLastVisitAsync(User user = null)
        {
            DateTime? lastVisit = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // A null user means the current session user. The last visit comes straight from
                // GetLastVisitForUser and is null when the business layer has none.
                lastVisit = _customer.GetLastVisitForUser(user != null ? user.BlUser : ApplicationSessionContext.Instance.CurrentUser.BlUser);
            });

            return lastVisit;
        }

        /// <summary>
        /// Asynchronously calculates priority of a customer from last visit.
        /// </summary>
        /// <param name="user">Instance of <see cref="User"/></param>
        /// <returns>Instance of <see cref="VisitPriority"/> or <c>null</c>, if <c>NULL</c> was entered in <c>Expected Visit Frequency</c> CIS parameter.</returns>
        public async Task<VisitPriority> CalculateVisitPriorityAsync(User user = null)
        {
            DateTime? lastVisit = null;
            VisitPriority result = null;
            var expectedVisitFrequency = 0;
            CustomerVisitPriorityData visitPriorityVisitPriorityData = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var salesTeamCollection = new SalesTeamCollection();
                var salesTeamFilterBuilder = new SalesTeamCollectionFilterBuilder();
                // Loads the sales teams shared by the given user, or the session user when none is
                // given, and this customer. Their data supplies the visit frequency.
                salesTeamFilterBuilder.FilterSalesTeamForUserAndCustomer(user != null ? user.BlUser : ApplicationSessionContext.Instance.CurrentUser.BlUser, BlCustomer);
                salesTeamCollection.LoadItems(salesTeamFilterBuilder);

                var stDatas = new List<BusinessLayer.Customers.CustomerSTData>();
                foreach (var salesTeam in salesTeamCollection)
                {
                    stDatas.Add(_customer.GetSTData(salesTeam));
                }

                // Max over nullable values ignores nulls and returns null for an empty or all-null
                // list, which becomes 0 and disables priority. For example, teams with 12 and 26
                // visits a year give 26.
                expectedVisitFrequency = stDatas.Max(x => x.ExpectedVisitFrequency) ?? 0;

                // The visit priority configuration comes from a static business method. It
                // supplies PerformedBy, CalculationMethod and Intervals for the steps below.
                visitPriorityVisitPriorityData = BusinessLayer.Customers.Customer.GetVisitPriorityData();

                // Called inside the scheduled block, as SchedulerInvocationRequired asks.
                // PerformedBy decides whose visits count, and the user falls back to the session
                // user.
                lastVisit = GetLastVisitAccordingConfig(visitPriorityVisitPriorityData.PerformedBy, user ?? ApplicationSessionContext.Instance.CurrentUser);
            });

            if (expectedVisitFrequency > 0)
            {
                // If expected visit frequency = 0 => priority is disabled
                if (!lastVisit.HasValue)
                {
                    // With no recorded visit, both modes take their colour from 100 percent.
                    // DaysLeft mode reports 0 days left and the other mode reports 100 percent.
                    if (visitPriorityVisitPriorityData.CalculationMethod == CustomerVisitPriorityCalculationMethod.DaysLeft)
                    {
                        result = new VisitPriority
                                        {
                                            Value = 0,
                                            IsDaysLeft = true,
                                            Color = GetColorFromInterval(100, visitPriorityVisitPriorityData.Intervals)
                        };
                    }
                    else
                    {
                        result = new VisitPriority
                                        {
                                            Value = 100,
                                            IsDaysLeft = false,
                                            Color = GetColorFromInterval(100, visitPriorityVisitPriorityData.Intervals)
                        };
                    }
                }
                else
                {
                    // Days since the last visit count whole dates and ignore the time of day. For
                    // example, a visit at 23:00 yesterday seen at 08:00 today counts as 1 day.
                    var currentDate = CurrentDateTime.Instance.Get().Date;
                    var numSinceLastVisit = (currentDate - lastVisit.Value.Date).Days;
                    // The elapsed share of the expected interval is days × visits per year / 365 ×
                    // 100, floored and clamped at 0. For example, 30 days at 12 a year: 360 / 365
                    // = 0.986, times 100 is 98.6, floored to 98. A last visit dated in the future
                    // gives 0.
                    var actualValue = Math.Max(0, Convert.ToInt32(Math.Floor(numSinceLastVisit * expectedVisitFrequency / 365.0 * 100)));

                    if (visitPriorityVisitPriorityData.CalculationMethod == CustomerVisitPriorityCalculationMethod.DaysLeft)
                    {
                        // Days left is floor(365 / frequency) minus the elapsed days, and it goes
                        // negative once overdue. For example, at 12 a year floor(30.42) = 30, so
                        // 30 elapsed days leave 0 and 40 leave −10.
                        var averageVisitPriority = Convert.ToInt32(Math.Floor(365.0 / expectedVisitFrequency) - numSinceLastVisit);

                        // In DaysLeft mode the value is days left, but the colour still comes from
                        // the elapsed percentage, so the intervals are configured on the same
                        // 0..100+ scale in both modes.
                        result = new VisitPriority
                                        {
                                            Value = averageVisitPriority,
                                            IsDaysLeft = true,
                                            Color = GetColorFromInterval(actualValue, visitPriorityVisitPriorityData.Intervals)
                        };
                    }
                    else
                    {
                        // Percentage mode reports actualValue directly, and it can pass 100 when
                        // overdue. For example, 45 days at 12 a year: 540 / 365 × 100 = 147.9,
                        // floored to 147.
                        result = new VisitPriority
                                        {
                                            Value = actualValue,
                                            IsDaysLeft = false,
                                            Color = GetColorFromInterval(actualValue, visitPriorityVisitPriorityData.Intervals)
                        };
                    }
                }
            }

            // Stays null when the expected visit frequency is 0, including when the user and
            // customer share no sales team.
            return result;
        }

        /// <summary>
        /// Asynchronously gets collection of presenters containing historical activity data.
        /// </summary>
        /// <param name="myOnly">Flag to determine whether collection contains all activities or only actual users</param>
        public async Task<CollectionPresenter<ActivityHistory>> GetHistoricalActivitiesAsync(bool myOnly = true)
        {
            var historicalActivities = new List<ActivityHistory>();

            await CustomTaskScheduler.Schedule(() =>
                                            {
                                                // Historical activities are requested for the
                                                // current user. myOnly then chooses between a filter
                                                // limited to that user and an unfiltered load.
                                                var actCol = _customer.GetHistoricalActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                                                if (myOnly == true)
                                                {
                                                    var filter = new BusinessLayer.Activities.ActivityCollectionFilterBuilder();

                                                    filter.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                                                    actCol.LoadItems(filter);
                                                }
                                                else
                                                {
                                                    actCol.LoadItems();
                                                }

                                                foreach (var act in actCol)
                                                {
                                                    // Each loaded activity is cast to a business-layer
                                                    // CustomerActivity before wrapping, so the
                                                    // collection must contain only that type.
                                                    historicalActivities.Add(new ActivityHistory((BusinessLayer.Activities.CustomerActivity)act));
                                                }
                                            });

            return new CollectionPresenter<ActivityHistory>(historicalActivities);
        }

        /// <summary>
        /// Asynchronously gets presenter containing warehouse data.
        /// </summary>
        public async Task<Warehouse> GetWarehouseAsync()
        {
            Warehouse warehouse = null;

            // The user is read before scheduling. The warehouse is the user's own, paired with
            // this customer, and it is null when the user has no warehouse.
            var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;

            await CustomTaskScheduler.Schedule(() =>
                {
                    if (user.Warehouse != null)
                    {
                        warehouse = Warehouse.Create(user.Warehouse, this);
                    }
                });

            return warehouse;
        }

        /// <summary>
        /// Asynchronously returns <see cref="CustomerModificationRequestDraft"/>.
        /// </summary>
        /// <returns>Instance of <see cref="CustomerModificationRequestDraft"/>.</returns>
        /// <exception cref="InvalidOperationException">Missing permission to edit customer.</exception>
        /// <exception cref="InvalidOperationException">User has no permission to edit this customer.</exception>
        /// <exception cref="InvalidOperationException">Unable edit already edited customer.</exception>
        public async Task<CustomerModificationRequestDraft> EditAsync()
        {
            // Checks run in a fixed order: edit permission, then any pending request, then the
            // configured modification rule. Each failure throws InvalidOperationException with its
            // own message, and the draft is requested only when all three pass.
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToEditCustomerAsync())
            {
                throw new InvalidOperationException("Missing permission to edit customer");
            }

            // This performs a full pending-request load, including the security permissions load
            // when a request exists, only to test it against null.
            if (await HasPendingModificationRequest())
            {
                throw new InvalidOperationException("Unable edit already edited customer");
            }

            if (!await HasAllowEditCustomerAsync())
            {
                throw new InvalidOperationException("Editing customer is not allowed");
            }

            CustomerModificationRequestDraft result = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    var blPermissions = ApplicationSessionContext.Instance.CurrentUser.BlUser.SecurityRole.SecurityPermissions;
                    blPermissions.LoadItems();

                    // RequestEdit creates the draft for the current user. The permissions are
                    // loaded in the same block and passed with the draft to
                    // CustomerModificationRequestDraft.Create.
                    var draft = _customer.RequestEdit(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                    result = CustomerModificationRequestDraft.Create(this, blPermissions, draft);
                });

            return result;
        }

        /// <summary>
        /// Returns a flag indicating whether the customer has pending modification request or not.
        /// </summary>
        public async Task<bool> HasPendingModificationRequest()
        {
            // True exactly when GetPendingCustomerModificationRequestAsync returns a request, so
            // it costs the same load.
            return await GetPendingCustomerModificationRequestAsync() != null;
        }

        /// <summary>
        /// Method to check permission for creating customer modification request.
        /// </summary>
        public async Task<bool> CanEditCustomerAsync()
        {
            // Combines only the edit permission with the absence of a pending request. It does not
            // consult HasAllowEditCustomerAsync, so it can return true where EditAsync throws
            // "Editing customer is not allowed".
            var hasPermissionToEditCustomer = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToEditCustomerAsync();
            if (hasPermissionToEditCustomer)
            {
                // The pending request is looked up only when the permission is granted, so a user
                // without the permission causes no load.
                var hasPendingModificationRequest = await HasPendingModificationRequest();
                hasPermissionToEditCustomer = !hasPendingModificationRequest;
            }
            return hasPermissionToEditCustomer;
        }

        /// <summary>
        /// Method to check config param of modification request.
        /// </summary>
        public async Task<bool> HasAllowEditCustomerAsync()
        {
            // Stays empty when _customer is null, because the scheduled block then adds nothing.
            var listCustomerSTData = new List<BusinessLayer.Customers.CustomerSTData>();
            var result = false;

            // The sales teams are awaited before the scheduled block, so listCustomerSTData is
            // filled when it is read below.
            var listSalesTeam = _customer != null ? await GetAllSalesTeamsAsync() : null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_customer != null)
                    {
                        // Each shared sales team yields its business sales-team data, found
                        // through the wrapper's BlSalesTeam.
                        listCustomerSTData = listSalesTeam.Select(st => _customer.GetSTData(st.BlSalesTeam)).ToList();
                    }
                });

            // All always allows editing. ProspectOnly needs every team's data to be a prospect,
            // and LiveOnly needs none to be one. Any other value leaves the result false. For
            // example, one prospect team and one live team pass only under All.
            var isEditCustomerAllowed = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetCustomerModificationPermissionAsync();
            // An empty sales-team list makes both All checks true, so ProspectOnly and
            // LiveOnly are then both allowed.
            if ((isEditCustomerAllowed == CustomerModificationPermission.All || (isEditCustomerAllowed == CustomerModificationPermission.ProspectOnly && listCustomerSTData.All(x => x.IsProspect)) || (isEditCustomerAllowed == CustomerModificationPermission.LiveOnly && listCustomerSTData.All(x => !x.IsProspect))))
            {
                result = true;
            }

            return result;
        }

        public async Task<CollectionPresenter<SalesTeam>> GetAllSalesTeamsAsync()
        {
            // Wraps each shared business sales team in an application-layer SalesTeam. A new list
            // is built on every call.
            return new CollectionPresenter<SalesTeam>((await GetAllBlSalesTeamsAsync()).Select(x => new SalesTeam(x)).ToList());
        }

        public async Task<IEnumerable<string>> GetCustomInfoAsync(User user, ICustomerCustomInfoFormater customInfoFormatter)
        {
            var repository = new CustomInfoRepository(this);
            // The sales team always comes from the session user's default team, while the user
            // argument and the formatter are passed through unchanged to the repository.
            return await repository.GetCustomInfoAsync(await ApplicationSessionContext.Instance.CurrentUser.GetDefaultSalesTeamAsync(), customInfoFormatter, user);
        }

        public async Task<decimal?> GetStoreRatingValueAsync()
        {
            // Starts at Lowest and is replaced inside the block by the StoreRatingScore configured
            // on the current business user.
            var configStoreRating = StoreRatingScore.Lowest;

            await CustomTaskScheduler.Schedule(() =>
            {
                var cuurentUser = ApplicationSessionContext.Instance.CurrentUser;
                configStoreRating = cuurentUser.BlUser.StoreRatingScore;
            });

            // The raw value comes from the overload taking a StoreRatingScore, and it is scaled by
            // a StoreRatingFormater created with null.
            var storeRatingValue = await GetStoreRatingValueAsync(configStoreRating);

            return new StoreRatingFormater(null).GetScaledStoreRatingValue(storeRatingValue, true);
        }

        public async Task<CustomerActivityType> GetCustomerActivityTypeAsync(CodelistItem activityType)
        {
            CustomerActivityType result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // activityType must not be null, since its business codelist item selects the
                // customer's activity type.
                var customerActivityType = _customer.GetCustomerActivityType(activityType.BlCodelistItem);
                result = new CustomerActivityType(customerActivityType);
            });

            return result;
        }

        public async Task<CollectionPresenter<CustomerActivityType>> GetAllCustomerActivityTypesAsync(SalesTeam salesTeam)
        {
            var resultList = new List<CustomerActivityType>();

            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Codelists.CodelistItemCollectionFilterBuilder codelistItemCollectionFilterBuilder = new CodelistItemCollectionFilterBuilder();
                codelistItemCollectionFilterBuilder.FilterCodelistItemForSalesTeams(salesTeam.BlSalesTeam);
                // The sales-team filter is applied by loading the static AllAvailableTypes
                // collection itself. Every type loaded there is then resolved for this customer
                // and wrapped.
                BusinessLayer.Activities.CustomerActivity.AllAvailableTypes.LoadItems(codelistItemCollectionFilterBuilder);
                foreach (var activityType in BusinessLayer.Activities.CustomerActivity.AllAvailableTypes)
                {
                    var customerActivityType = _customer.GetCustomerActivityType(activityType);
                    resultList.Add(new CustomerActivityType(customerActivityType));
                }
            });

            return new CollectionPresenter<CustomerActivityType>(resultList);
        }

        /// <summary>
        /// Asynchronously returns codelist item which is contained in custom info.
        /// </summary>
        /// <param name="salesTeam">Sales team</param>
        public async Task<CodelistItem> GetCustomerActivityTypeForPreviewAsync(SalesTeam salesTeam)
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // The team's last activity is preferred. Its type is used only when both the
                // activity and its Type are non-null.
                var lastActivity = _customer.GetLastActivity(salesTeam.BlSalesTeam);
                // if last activity exists and has also set type then use it
                if (lastActivity != null && lastActivity.Type != null)
                {
                    result = new CodelistItem(lastActivity.Type);
                }
                else
                {
                    // otherwise use default type from custom info
                    var customerActivityType = _customer.GetCustomerActivityType(salesTeam.BlSalesTeam);
                    // When neither a typed last activity nor a customer activity type exists, the
                    // result stays null.
                    if (customerActivityType != null)
                    {
                        result = new CodelistItem(customerActivityType.Type);
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// The twelve GetCodelistNValueAsync methods share one pattern: they read the numbered
        /// codelist value inside the scheduled block and wrap it, or return null when it is unset.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customer.Codelist1Value != null)
                {
                    result = new CodelistItem(_customer.Codelist1Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customer.Codelist2Value != null)
                {
                    result = new CodelistItem(_customer.Codelist2Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customer.Codelist3Value != null)
                {
                    result = new CodelistItem(_customer.Codelist3Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customer.Codelist4Value != null)
                {
                    result = new CodelistItem(_customer.Codelist4Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customer.Codelist5Value != null)
                {
                    result = new CodelistItem(_customer.Codelist5Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customer.Codelist6Value != null)
                {
                    result = new CodelistItem(_customer.Codelist6Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist7ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customer.Codelist7Value != null)
                {
                    result = new CodelistItem(_customer.Codelist7Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist8ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customer.Codelist8Value != null)
                {
                    result = new CodelistItem(_customer.Codelist8Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist9ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customer.Codelist9Value != null)
                {
                    result = new CodelistItem(_customer.Codelist9Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist10ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customer.Codelist10Value != null)
                {
                    result = new CodelistItem(_customer.Codelist10Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist11ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customer.Codelist11Value != null)
                {
                    result = new CodelistItem(_customer.Codelist11Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist12ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Same null-or-wrap pattern as the other codelist getters, for the twelfth value.
                if (_customer.Codelist12Value != null)
                {
                    result = new CodelistItem(_customer.Codelist12Value);
                }
            });

            return result;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Scheduled wrapper around GetAllBlSalesTeams. It returns a fresh list on every call, with
        /// no caching.
        /// </summary>
        internal async Task<List<BusinessLayer.SalesTeams.SalesTeam>> GetAllBlSalesTeamsAsync()
        {
            List<BusinessLayer.SalesTeams.SalesTeam> salesTeams = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                salesTeams = GetAllBlSalesTeams();
            });

            return salesTeams;
        }

        /// <summary>
        /// Marked SchedulerInvocationRequired, and in this class it is called only from the
        /// scheduled block in CalculateVisitPriorityAsync. LoggedUser and AnyUserFromSameSalesTeam
        /// pass the given user's business object, AnyUser ignores it, and any other value returns
        /// null.
        /// </summary>
        [SchedulerInvocationRequired]
        internal DateTime? GetLastVisitAccordingConfig(CustomerLastVisitPerformedBy customerLastVisitPerformedBy, User user)
        {
            DateTime? lastVisit = null;
            switch (customerLastVisitPerformedBy)
            {
                case CustomerLastVisitPerformedBy.LoggedUser:
                    lastVisit = _customer.GetLastVisitForUser(user.BlUser);
                    break;
                case CustomerLastVisitPerformedBy.AnyUserFromSameSalesTeam:
                    lastVisit = _customer.GetLastVisitForAnyUserFromSameSalesTeam(user.BlUser);
                    break;
                case CustomerLastVisitPerformedBy.AnyUser:
                    lastVisit = _customer.GetLastVisitForAnyUser();
                    break;
            }

            return lastVisit;
        }

        internal string GetColorFromInterval(int value, IEnumerable<CustomerVisitPriorityInterval> intervals)
        {
            // Reuses the sequence when it is already an array; otherwise it is copied once, so the
            // two searches below do not enumerate it twice.
            var intervalsArray = intervals as CustomerVisitPriorityInterval[] ?? intervals.ToArray();
            // The first interval's colour is the default when no interval contains the value. An
            // empty sequence makes First throw InvalidOperationException.
            var color = intervalsArray.First().Color;
            // The first interval with Start ≤ value and value not above End − 1 wins. For example,
            // with intervals 0–50 and 50–100, the value 49 takes the first, 50 takes the second,
            // and 130 falls back to the first interval's colour.
            var interval = intervalsArray.FirstOrDefault(x => x.Start <= value && !(x.End - 1 < value));
            if (interval != null)
            {
                color = interval.Color;
            }

            return color;
        }

        [SchedulerInvocationRequired]
        internal List<BusinessLayer.SalesTeams.SalesTeam> GetAllBlSalesTeams()
        {
            var resultList = new List<BusinessLayer.SalesTeams.SalesTeam>();

            var currentUser = ApplicationSessionContext.Instance.CurrentUser;
            var salesTeamFilterBuilder = new SalesTeamCollectionFilterBuilder();
            // Filters to the sales teams shared by the current session user and this customer,
            // then copies them into a new list.
            salesTeamFilterBuilder.FilterSalesTeamForUserAndCustomer(currentUser.BlUser, BlCustomer);
            var salesTeamCollection = new SalesTeamCollection();
            salesTeamCollection.LoadItems(salesTeamFilterBuilder);

            foreach (var salesTeam in salesTeamCollection)
            {
                resultList.Add(salesTeam);
            }

            return resultList;
        }

        internal async Task<decimal?> GetStoreRatingValueAsync(StoreRatingScore storeRatingScore)
        {
            decimal? finalStoreRatingValue = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                DateTime? storeRatingDate = null;

                var currentUser = ApplicationSessionContext.Instance.CurrentUser;
                var salesTeamCollection = new SalesTeamCollection();
                var salesTeamFilterBuilder = new SalesTeamCollectionFilterBuilder();
                salesTeamFilterBuilder.FilterSalesTeamForUserAndCustomer(currentUser.BlUser, _customer);
                salesTeamCollection.LoadItems(salesTeamFilterBuilder);

                var listSalesTeam = new List<BusinessLayer.SalesTeams.SalesTeam>();

                var showAllValues = true;

                // With SalesTeamSequence, only the user's default team counts, and only if it is
                // among the shared teams; otherwise no team is read and the result is null.
                // showAllValues stays true in this mode.
                if (storeRatingScore == StoreRatingScore.SalesTeamSequence)
                {
                    if (salesTeamCollection.Contains(currentUser.BlUser.DefaultSalesTeam))
                    {
                        listSalesTeam.Add(currentUser.BlUser.DefaultSalesTeam);
                    }
                }
                else
                {
                    listSalesTeam.AddRange(salesTeamCollection);
                    // showAllValues set to true means keep the higher rating on ties by date, and
                    // false keeps the lower one. Lowest also ends up with false
                    // here.
                    showAllValues = storeRatingScore == StoreRatingScore.Highest;
                }

                foreach (var salesTeam in listSalesTeam)
                {
                    // Store ratings are loaded per team for the current user, and the last item of
                    // the loaded collection is taken as that team's latest rating.
                    var customerStoreRatings = _customer.GetSTData(salesTeam).GetStoreRatings(currentUser.BlUser, new StoreRatingFormater(null));
                    customerStoreRatings.LoadItems();
                    var storeRating = customerStoreRatings.LastOrDefault();
                    if (storeRating != null)
                    {
                        // Ratings without a date are skipped entirely and never change the date or
                        // the value.
                        if (storeRating.Date.HasValue)
                        {
                            if (storeRatingDate.HasValue)
                            {
                                // A rating dated earlier than the latest date seen so far is
                                // skipped, so a later-dated rating always replaces the value from
                                // an earlier one.
                                if (storeRatingDate.Value > storeRating.Date.Value)
                                {
                                    continue;
                                }
                            }

                            // The date is advanced before the rating is compared. The
                            // Highest/Lowest comparison applies only between ratings of the same
                            // date.
                            var isSameDate = storeRatingDate == storeRating.Date;
                            storeRatingDate = storeRating.Date.Value;

                            // A rating with a newer date but no value still advances the date
                            // without changing the stored value.
                            if (storeRating.Rating.HasValue)
                            {
                                // Ties on the same date keep the higher rating under
                                // showAllValues, otherwise the lower. For example, team A rates 3
                                // and team B rates 4 on the same day: Highest gives 4 and Lowest
                                // gives 3, while a later-dated 2 from team C gives 2.
                                if (finalStoreRatingValue.HasValue && isSameDate)
                                {
                                    if (!showAllValues && finalStoreRatingValue.Value <= storeRating.Rating.Value)
                                    {
                                        continue;
                                    }

                                    if (showAllValues && finalStoreRatingValue.Value >= storeRating.Rating.Value)
                                    {
                                        continue;
                                    }
                                }
                                finalStoreRatingValue = storeRating.Rating.Value;
                            }
                        }
                    }
                }
            });

            return finalStoreRatingValue;
        }

        internal EditableReceivablePayment AddReceivablePayment()
        {
            // Creates the payment for the current user directly, without scheduling or a
            // permission check.
            return _customer.AddReceivablePayment(ApplicationSessionContext.Instance.CurrentUser.BlUser);
        }

        internal List<Contact> GetAvailableContacts(List<EmailRecipient> emailRecipients, string searchString = null)
        {
            var result = new List<Contact>();

            var contactCollectionFilter = new ContactCollectionFilterBuilder();
            // One filter object, limited to contacts with a filled email, is reused for the
            // customer's own contacts and for every related contact.
            contactCollectionFilter.FilterContactsWithFilledEmail();

            var currentCustomerContacts = _customer.ContactInformation;
            currentCustomerContacts.LoadItems(contactCollectionFilter);

            foreach (var currentCustomerContact in currentCustomerContacts)
            {
                var addedContact = new Contact(currentCustomerContact, _customer);

                var existingEmailRecipients = emailRecipients.FirstOrDefault(x => string.Compare(x.Email, addedContact.Email, true)== 0);

                if (existingEmailRecipients != null)
                {
                    addedContact.IsAlreadyAdded = true;
                    addedContact.IsReadOnly = existingEmailRecipients.IsReadOnly;
                }

                result.Add(addedContact);
            }

            // searchString applies only to these relations. The customer's own contacts above are
            // always included in full.
            var allCustomerRelations = _customer.GetRelationsFromCustomer(ApplicationSessionContext.Instance.CurrentUser.BlUser, true);

            var relationFilter = new RelationFromCustomerCollectionFilterBuilder();
            relationFilter.FilterRelationshipsToContact();

            if (!string.IsNullOrWhiteSpace(searchString))
            {
                relationFilter.FilterCustomersUsingFulltext(searchString);
            }

            allCustomerRelations.LoadItems(relationFilter);

            // The explicit loop type casts each relation, relying on the filter to return only
            // relations to contacts.
            foreach (BusinessLayer.Customers.CustomerToContactRelation relation in allCustomerRelations)
            {
                var blRelationContacts = relation.Contact.ContactInformation;
                blRelationContacts.LoadItems(contactCollectionFilter);

                foreach (var blRelationContact in blRelationContacts)
                {
                    var addedContact = new Contact(blRelationContact, relation.Contact);

                    // Same case-insensitive recipient matching as for the customer's own contacts.
                    // A contact with the same email in both lists appears twice.
                    var existingEmailRecipients = emailRecipients.FirstOrDefault(x => string.Compare(x.Email, addedContact.Email, true)==0);

                    if (existingEmailRecipients != null)
                    {
                        addedContact.IsAlreadyAdded = true;
                        addedContact.IsReadOnly = existingEmailRecipients.IsReadOnly;
                    }

                    result.Add(addedContact);
                }
            }

            // Sorted by Name, then by Email for equal names.
            return result.OrderBy(x => x.Name).ThenBy(x => x.Email).ToList();
        }

        internal IEnumerable<int> GetDefaultPayerIds()
        {
            // Loaded on the first call only. The call is not scheduled, and later calls return the
            // stored ids even if the payers change.
            if (_defaultPayerIds == null)
            {
                var customers = new CustomerCollection();
                var customerCollectionFilter = new CustomerCollectionFilterBuilder();
                customerCollectionFilter.FilterCustomerDefaultPayers(_customer);
                _defaultPayerIds = customers.LoadItems(customerCollectionFilter);
            }

            return _defaultPayerIds;
        }

        /// <summary>
        /// Used for both the mandatory and the other dictionary despite the parameter name. It
        /// keeps the first wrapper for each FormDefinitionInternalId.
        /// </summary>
        private static void AddFormToDictionary(Dictionary<int, FormDefinition> mandatoryFormDefinitions, BusinessLayer.Forms.FormDefinition formDefinition)
        {
            if (!mandatoryFormDefinitions.ContainsKey(formDefinition.FormDefinitionInternalId))
            {
                mandatoryFormDefinitions.Add(formDefinition.FormDefinitionInternalId, new FormDefinition(formDefinition));
            }
        }

        private BusinessLayer.Monitorings.HistoricalMonitoringAnswerCollectionFilterBuilder CreateHistoricalMonitoringAnswerCollectionFilter(User user, CustomerActivity activity)
        {
            var filter = new BusinessLayer.Monitorings.HistoricalMonitoringAnswerCollectionFilterBuilder();

            // Each condition is added only for a non-null argument, so the caller may pass either,
            // both or neither.
            if (activity != null)
            {
                filter.FilterMonitoringAnswersFilledOn(activity.CustomerActivityBl);
            }

            if (user != null)
            {
                filter.FilterMonitoringAnswersFilledBy(user.BlUser);
            }

            return filter;
        }

        /// <summary>
        /// Provides exception if <see cref="Trip"/> is not currently running.
        /// </summary>
        private void ThrowExceptionIfTripIsNotCurrentlyRunning()
        {
            // Only the presence of CurrentTrip is tested; any non-null trip counts as running.
            if (ApplicationSessionContext.Instance.CurrentTrip == null)
            {
                throw new InvalidOperationException("Trip is not currently running");
            }
        }

        private async Task<List<BusinessLayer.Forms.FormDefinition>> GetFormDefinitionsLinkedToTasksAsync(CodelistItem activityType = null, DateTime? validAt = null)
        {
            var formDefinitions = new List<BusinessLayer.Forms.FormDefinition>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;

                var taskFilter = new TaskCollectionFilterBuilder();
                // validAt contributes only its date part. A null activity type leaves the
                // hidden-for-type filter off, and linkage to a form is always required.
                if (validAt != null)
                {
                    taskFilter.FilterOnlyValidTasks(validAt.Value.Date);
                }

                if (activityType != null)
                {
                    taskFilter.FilterOnlyNotHiddenTaskForActivityType(activityType.BlCodelistItem);
                }
                taskFilter.FilterOnlyTaskLinkedToForm();

                var customerTasks = _customer.GetAllTasks(user);
                customerTasks.LoadItems(taskFilter);

                foreach (var task in customerTasks)
                {
                    var formDefinition = task.GetFormDefinition();
                    // Tasks without a form are skipped. Each id is kept once, checked by a linear
                    // scan of the list built so far.
                    if (formDefinition != null && formDefinitions.All(x => x.FormDefinitionInternalId != formDefinition.FormDefinitionInternalId))
                    {
                        formDefinitions.Add(formDefinition);
                    }
                }
            });

            return formDefinitions;
        }

        private async Task<List<BusinessLayer.Forms.FormDefinition>> GetFormDefinitionsAvailableOnActivityAsync(CodelistItem activityType = null, DateTime? validAt = null)
        {
            var formDefinitions = new List<BusinessLayer.Forms.FormDefinition>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;

                // No de-duplication is done here; duplicates across both sources are removed by
                // GetFormDefinitionsForPreviewAsync.
                var blFormDefinitionCollection = _customer.GetAllFormDefinitionForPreview(user, activityType?.BlCodelistItem, validAt);
                blFormDefinitionCollection.LoadItems();

                formDefinitions.AddRange(blFormDefinitionCollection.ToList());
            });

            return formDefinitions;
        }

        private async Task<List<BusinessLayer.Monitorings.MonitoringDefinition>> GetMonitoringDefinitionsLinkedToTasksAsync(CodelistItem activityType = null, DateTime? validAt = null, string search = null)
        {
            var monitoringDefinitions = new List<BusinessLayer.Monitorings.MonitoringDefinition>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;

                var taskFilter = new TaskCollectionFilterBuilder();
                if (validAt != null)
                {
                    taskFilter.FilterOnlyValidTasks(validAt.Value.Date);
                }

                if (activityType != null)
                {
                    taskFilter.FilterOnlyNotHiddenTaskForActivityType(activityType.BlCodelistItem);
                }

                // Non-whitespace search text goes into the linked-to-monitoring filter; otherwise
                // the unfiltered variant still limits tasks to those with a monitoring.
                if (!string.IsNullOrWhiteSpace(search))
                {
                    taskFilter.FilterOnlyTaskLinkedToMonitoring(search);
                }
                else
                {
                    taskFilter.FilterOnlyTaskLinkedToMonitoring();
                }
                

                var customerTasks = _customer.GetAllTasks(user);
                customerTasks.LoadItems(taskFilter);

                foreach (var task in customerTasks)
                {
                    var monitoring = task.GetMonitoringDefinition();
                    // Each task that passes the filter is expected to return a definition. Ids are
                    // kept once, checked by a linear scan.
                    if (monitoringDefinitions.All(x => x.MonitoringDefinitionInternalId != monitoring.MonitoringDefinitionInternalId))
                    {
                        monitoringDefinitions.Add(monitoring);
                    }
                }
            });

            return monitoringDefinitions;
        }

        private async Task<List<BusinessLayer.Monitorings.MonitoringDefinition>> GetMonitoringDefinitionsAvailableOnActivityAsync(CodelistItem activityType = null, DateTime? validAt = null, string search = null)
        {
            var monitoringDefinitions = new List<BusinessLayer.Monitorings.MonitoringDefinition>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;

                // The business call takes validAt before the activity type, the reverse of the
                // form preview call. Fulltext is applied only for non-whitespace search text.
                var monitoringCollection = _customer.GetAllMonitoringDefinitionsForPreview(user, validAt, activityType?.BlCodelistItem);
                var filter = new BusinessLayer.Monitorings.MonitoringDefinitionCollectionFilterBuilder();

                if (!string.IsNullOrWhiteSpace(search))
                {
                    filter.FilterMonitoringsUsingFulltext(search);
                }

                monitoringCollection.LoadItems(filter);

                monitoringDefinitions.AddRange(monitoringCollection.ToList());
            });

            return monitoringDefinitions;
        }

        private async Task<CollectionPresenter<MonitoringDefinition>> GetAvailableCustomerMonitoringsAsync(CustomerActivity activity, bool digitalMerchandisingOnly = false, string fulltextSearch = null, bool allowPreviewModeForDisabledMonitorings = false)
        {
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewMonitoringsAndShelfAuditsAsync())
            {
                throw new InvalidOperationException();
            }

            var monitorings = new List<MonitoringDefinition>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // The activity must not be null. Its business object selects the monitorings, and
                // the filter adds the digital-merchandising and fulltext conditions only when
                // requested.
                var monitoringsForCustomer = _customer.GetAvailableMonitorings(activity.CustomerActivityBl);
                var monitoringFilter = new BusinessLayer.Monitorings.MonitoringDefinitionCollectionFilterBuilder();
                if (digitalMerchandisingOnly)
                {
                    monitoringFilter.FilterDigitalMerchandisingMonitoringOnly();
                }
                if (!string.IsNullOrEmpty(fulltextSearch))
                {
                    monitoringFilter.FilterMonitoringsUsingFulltext(fulltextSearch);
                }

                // Loaded with mandatory-for-activity definitions first, then by name ascending, so
                // no regrouping is needed afterwards.
                monitoringsForCustomer.LoadItems(
                    monitoringFilter,
                    BusinessLayer.Monitorings.MonitoringDefinitionSorting.MonitoringDefinitionMandatoryForActivityDescending,
                    BusinessLayer.Monitorings.MonitoringDefinitionSorting.MonitoringDefinitionNameAscending);

                foreach (var monitoringDefinition in monitoringsForCustomer)
                {
                    // Here only disabled definitions are put in preview mode, and only when
                    // allowed. Enabled ones keep their current PreviewMode, unlike the preview
                    // method, which also sets it on enabled definitions.
                    if (!monitoringDefinition.Enabled && allowPreviewModeForDisabledMonitorings)
                    {
                        monitoringDefinition.PreviewMode = true;
                    }

                    monitorings.Add(new MonitoringDefinition(monitoringDefinition, _customer));
                }
            });

            return new CollectionPresenter<MonitoringDefinition>(monitorings);
        }

        #endregion
    }
}
