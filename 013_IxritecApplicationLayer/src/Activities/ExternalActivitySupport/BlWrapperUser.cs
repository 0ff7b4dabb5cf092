/*
 * Adapts a stored business-layer User to the IUser interface so it can stand alongside wrapped
 * external attendees. Nearly every property and method forwards straight to the wrapped User, and
 * IsFromLocalDatabase is fixed at true. Profile photo updates run through CustomTaskScheduler and
 * are awaited. Frontend version updates resend the device details already stored on the user.
 */
namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    using Task = System.Threading.Tasks.Task;
    using CustomerActivity = Ixritec.BusinessLayer.Activities.CustomerActivity;
    using System.Threading.Tasks;
    using BusinessLayer.Budgets;
    using BusinessLayer.Cars;
    using BusinessLayer.Codelists;
    using BusinessLayer.Configurations;
    using BusinessLayer.DistributionLists;
    using BusinessLayer.Documents.Compensations;
    using BusinessLayer.Documents.Orders;
    using BusinessLayer.Expenses;
    using BusinessLayer.Forms;
    using BusinessLayer.BookingSheets.Order;
    using BusinessLayer.Infrastructure.Printing;
    using BusinessLayer.Messages;
    using BusinessLayer.Monitorings;
    using BusinessLayer.Payments;
    using BusinessLayer.ReceivablePayments;
    using BusinessLayer.RouteTemplates;
    using BusinessLayer.SalesTeams;
    using BusinessLayer.Targets;
    using BusinessLayer.Tasks;
    using BusinessLayer.Devices;
    using BusinessLayer.Absences;
    using BusinessLayer.PrintTemplates;
    using BusinessLayer.Users;
    using BusinessLayer.Warehouses;
    using BusinessLayer.WorkingDay;
    using BusinessLayer.Activities;
    using BusinessLayer.Customers;
    using Core.AyncSupport;

    /// <summary>
    /// The getters keep no copies and read the wrapped User on every access, so they always return
    /// whatever the User's properties give at that moment.
    /// </summary>
    internal class BlWrapperUser : IUser
    {
        internal BlWrapperUser(User user)
        {
            User = user;
        }

        public BudgetCollection Budgets => User.Budgets;
        public CarCollection Cars => User.Cars;
        public CashDeskCollection CashDesks => User.CashDesks;
        public Configuration Configuration => User.Configuration;
        public SalesTeam DefaultSalesTeam => User.DefaultSalesTeam;
        public Device Device => User.Device;
        public DistributionListCollection DistributionLists => User.DistributionLists;
        public DriversLogCollection DriversLogs => User.DriversLogs;
        public string Email => User.Email;
        public bool ExistsDirLicense => User.ExistsDirLicense;
        public ExpenseCollection Expenses => User.Expenses;
        public string Fax => User.Fax;
        public FinalCompensationCollection FinalCompensations => User.FinalCompensations;
        public FinalOrderCollection FinalOrders => User.FinalOrders;
        public string FirstName => User.FirstName;
        public FormDefinitionCollection FormDefinitions => User.FormDefinitions;
        public BookingSheetOrderCollection BookingSheetOrders => User.BookingSheetOrders;
        public FormAnswerCollection FormAnswers => User.FormAnswers;
        public HistoricalMonitoringAnswerCollection MonitoringAnswers => User.MonitoringAnswers;
        public HistoricalPaymentCollection Payments => User.Payments;
        public HistoricalReceivablePaymentCollection ReceivablePayments => User.ReceivablePayments;
        public string Id => User.Id;
        /// <summary>
        /// True marks a wrapper around a stored user, the counterpart of the false returned by the
        /// external attendee wrapper.
        /// </summary>
        public bool IsFromLocalDatabase => true;
        public string LastName => User.LastName;
        public string LoginName => User.LoginName;
        public string Mobile => User.Mobile;
        public CodelistItem Occupation => User.Occupation;
        public string Phone => User.Phone;
        public string ProfilePictureFileName => User.ProfilePictureFileName;
        public MessageCollection ReceivedMessages => User.ReceivedMessages;
        public RouteTemplateCollection RouteTemplates => User.RouteTemplates;
        public SecurityRole SecurityRole => User.SecurityRole;
        public MessageCollection SentMessages => User.SentMessages;
        public string SynchronizationId => User.SynchronizationId;
        public TargetCollection Targets => User.Targets;
        public TaskCollection Tasks => User.Tasks;
        public AbsenceCollection Absences => User.Absences;
        public TripCollection Trips => User.Trips;
        public int UserInternalId => User.UserInternalId;
        public Warehouse Warehouse => User.Warehouse;

        /// <summary>
        /// Set once in the constructor; internal access lets code in this assembly reach the
        /// wrapped User directly, including members IUser does not declare.
        /// </summary>
        internal User User { get; }

        public CustomerContactCollection GetAllContacts()
        {
            // Always passes true to the User's GetAllContacts, so this wrapper offers no way to
            // call it with any other argument.
            return User.GetAllContacts(true);
        }

        public FormDefinition GetServiceRequestDefinition(CustomerActivity activity)
        {
            return User.GetServiceRequestDefinition(activity);
        }

        public PrintFile PrintActivities(System.DateTime dateTime, int daysCount, ActivitiesListPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            return User.PrintActivities(dateTime, daysCount, printTemplate, printEngineExportType);
        }

        public void SetFrontendVersion(string frontendVersion)
        {
            // Only the frontend version is new. Device type, model and operating system are read
            // from the User's current Device and passed back unchanged, so a null Device ends in a
            // NullReferenceException here.
            User.SetDeviceInformationFrontendVersion(frontendVersion, User.Device.Type, User.Device.Model, User.Device.OperationSystem);
        }

        /// <summary>
        /// Sets the new profile photo name.
        /// </summary>
        /// <param name="profilePhotoName">New profile photo name.</param>
        public async Task SetProfilePhotoNameAsync(string profilePhotoName)
        {
            // The returned Task completes only after the task from CustomTaskScheduler.Schedule
            // completes, and an exception from that task surfaces through this await.
            await CustomTaskScheduler.Schedule(() =>
            {
                User.SetProfilePhoto(profilePhotoName);
            });
        }
    }
}
