/*
 * Presents an attendee of an external calendar activity as an IUser, so it can pass through code
 * that works with application users. Email is read from the attendee's Address and FirstName from
 * its Name, and IsFromLocalDatabase is fixed at false. Every other property and method throws
 * NotSupportedException. Code that may receive one of these wrappers can read only those three
 * members without an exception. It can use IsFromLocalDatabase to tell this wrapper apart from one
 * around a stored user.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Cars;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.DistributionLists;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Devices;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Expenses;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.Messages;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.ReceivablePayments;
using Ixritec.BusinessLayer.RouteTemplates;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Warehouses;
using Ixritec.BusinessLayer.Absences;
using Ixritec.BusinessLayer.WorkingDay;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Targets;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Activities.ActivityExternalCalendar
{
    using Task = System.Threading.Tasks.Task;
    using CustomerActivity = Ixritec.BusinessLayer.Activities.CustomerActivity;
    /// <summary>
    /// Holds no state beyond the wrapped attendee, so each member either forwards to it, returns a
    /// constant, or throws.
    /// </summary>
    internal class ExternalActivityUserWrapper : IUser
    {
        /// <summary>
        /// The attendee whose Address and Name back Email and FirstName; it is set once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly ExternalCalendarActivityUser _externalCalendarActivityUser;

        internal ExternalActivityUserWrapper(ExternalCalendarActivityUser externalCalendarActivityUser)
        {
            _externalCalendarActivityUser = externalCalendarActivityUser;
        }

        /// <summary>
        /// Budgets, cars and the other per-user data have no counterpart on an external attendee,
        /// so these getters throw NotSupportedException on every read rather than return empty
        /// values.
        /// </summary>
        public BudgetCollection Budgets => throw new NotSupportedException();
        public CarCollection Cars => throw new NotSupportedException();
        public CashDeskCollection CashDesks => throw new NotSupportedException();
        public Configuration Configuration => throw new NotSupportedException();
        public SalesTeam DefaultSalesTeam => throw new NotSupportedException();
        public Device Device => throw new NotSupportedException();
        public DistributionListCollection DistributionLists => throw new NotSupportedException();
        public DriversLogCollection DriversLogs => throw new NotSupportedException();
        /// <summary>
        /// The address the external calendar gives for the attendee is the only contact detail
        /// available, and it is exposed unchanged as the e-mail.
        /// </summary>
        public string Email => _externalCalendarActivityUser.Address;
        public bool ExistsDirLicense => throw new NotSupportedException();
        public ExpenseCollection Expenses => throw new NotSupportedException();
        public string Fax => throw new NotSupportedException();
        public FinalCompensationCollection FinalCompensations => throw new NotSupportedException();
        public FinalOrderCollection FinalOrders => throw new NotSupportedException();
        /// <summary>
        /// The whole display name from the external calendar goes into FirstName, while LastName
        /// throws, so a name built from both parts fails for these attendees.
        /// </summary>
        public string FirstName => _externalCalendarActivityUser.Name;
        public FormDefinitionCollection FormDefinitions => throw new NotSupportedException();
        public BookingSheetOrderCollection BookingSheetOrders => throw new NotSupportedException();
        public FormAnswerCollection FormAnswers => throw new NotSupportedException();
        public HistoricalMonitoringAnswerCollection MonitoringAnswers => throw new NotSupportedException();
        public HistoricalPaymentCollection Payments => throw new NotSupportedException();
        public HistoricalReceivablePaymentCollection ReceivablePayments => throw new NotSupportedException();
        /// <summary>
        /// Id, LoginName, SynchronizationId and UserInternalId all throw, so an external attendee
        /// cannot be matched by any identifier of a stored user.
        /// </summary>
        public string Id => throw new NotSupportedException();
        /// <summary>
        /// Returns false so callers can distinguish these wrappers from wrappers around stored
        /// users before touching members that throw.
        /// </summary>
        public bool IsFromLocalDatabase => false;
        public string LastName => throw new NotSupportedException();
        public string LoginName => throw new NotSupportedException();
        public string Mobile => throw new NotSupportedException();
        public CodelistItem Occupation => throw new NotSupportedException();
        public string Phone => throw new NotSupportedException();
        public string ProfilePictureFileName => throw new NotSupportedException();
        public MessageCollection ReceivedMessages => throw new NotSupportedException();
        public RouteTemplateCollection RouteTemplates => throw new NotSupportedException();
        public SecurityRole SecurityRole => throw new NotSupportedException();
        public MessageCollection SentMessages => throw new NotSupportedException();
        public string SynchronizationId => throw new NotSupportedException();
        public TargetCollection Targets => throw new NotSupportedException();
        public TaskCollection Tasks => throw new NotSupportedException();
        public AbsenceCollection Absences => throw new NotSupportedException();
        public TripCollection Trips => throw new NotSupportedException();
        public int UserInternalId => throw new NotSupportedException();
        public Warehouse Warehouse => throw new NotSupportedException();

        /// <summary>
        /// The methods below throw NotSupportedException too. SetProfilePhotoNameAsync is not an
        /// async method, so it throws as soon as it is called instead of returning a faulted Task.
        /// </summary>
        public CustomerContactCollection GetAllContacts()
        {
            throw new NotSupportedException();
        }

        public FormDefinition GetServiceRequestDefinition(CustomerActivity activity)
        {
            throw new NotSupportedException();
        }

        public byte[] Print(DateTime dateTime, int daysCount, ActivitiesListPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            throw new NotSupportedException();
        }

        public PrintFile PrintActivities(DateTime dateTime, int daysCount, ActivitiesListPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            throw new NotSupportedException();
        }

        public void SetFrontendVersion(string frontendVersion)
        {
            throw new NotSupportedException();
        }

        public Task SetProfilePhotoNameAsync(string profilePhotoName)
        {
            throw new NotSupportedException();
        }
    }
}
