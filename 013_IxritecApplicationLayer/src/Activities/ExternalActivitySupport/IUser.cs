/*
 * Read-only contract for a user and the business-layer collections tied to them, such as budgets,
 * cars, documents, forms, messages, tasks, absences and trips, plus contact, identity and device
 * details. Its methods gather all contacts, find a service request form definition for an
 * activity, print activities, and set the frontend version and the profile photo name.
 */
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Cars;
using Ixritec.BusinessLayer.ReceivablePayments;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Devices;
using Ixritec.BusinessLayer.DistributionLists;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Messages;
using Ixritec.BusinessLayer.RouteTemplates;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Targets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Tasks;
using Ixritec.BusinessLayer.Absences;
using Ixritec.BusinessLayer.WorkingDay;
using Ixritec.BusinessLayer.Warehouses;
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    using Task = System.Threading.Tasks.Task;
    using CustomerActivity = Ixritec.BusinessLayer.Activities.CustomerActivity;
    /// <summary>
    /// The aliases declared just above make Task mean System.Threading.Tasks.Task and
    /// CustomerActivity mean the business-layer class inside this namespace, whatever same-named
    /// types the imported namespaces bring in.
    /// </summary>
    internal interface IUser
    {
        #region Public members

        /// <summary>
        /// Fully qualified, as are Expenses and GetAllContacts, which pins the exact type among the
        /// many imported namespaces.
        /// </summary>
        BusinessLayer.Budgets.BudgetCollection Budgets { get; }

        CarCollection Cars { get; }

        CashDeskCollection CashDesks { get; }
        Configuration Configuration { get; }
        SalesTeam DefaultSalesTeam { get; }
        Device Device { get; }
        DistributionListCollection DistributionLists { get; }
        DriversLogCollection DriversLogs { get; }
        string Email { get; }
        bool ExistsDirLicense { get; }
        BusinessLayer.Expenses.ExpenseCollection Expenses { get; }
        string Fax { get; }
        FinalCompensationCollection FinalCompensations { get; }
        FinalOrderCollection FinalOrders { get; }
        string FirstName { get; }
        FormDefinitionCollection FormDefinitions { get; }
        BookingSheetOrderCollection BookingSheetOrders { get; }
        FormAnswerCollection FormAnswers { get; }
        HistoricalMonitoringAnswerCollection MonitoringAnswers { get; }
        HistoricalPaymentCollection Payments { get; }
        HistoricalReceivablePaymentCollection ReceivablePayments { get; }
        /// <summary>
        /// Id is a string, while SynchronizationId and the integer UserInternalId are separate
        /// identifying members.
        /// </summary>
        string Id { get; }
        bool IsFromLocalDatabase { get; }
        string LastName { get; }
        string LoginName { get; }
        string Mobile { get; }
        CodelistItem Occupation { get; }
        string Phone { get; }
        string ProfilePictureFileName { get; }
        MessageCollection ReceivedMessages { get; }
        RouteTemplateCollection RouteTemplates { get; }
        SecurityRole SecurityRole { get; }
        MessageCollection SentMessages { get; }
        string SynchronizationId { get; }
        TargetCollection Targets { get; }
        TaskCollection Tasks { get; }
        AbsenceCollection Absences { get; }
        TripCollection Trips { get; }
        int UserInternalId { get; }
        Warehouse Warehouse { get; }

        #endregion

        #region Public methods

        BusinessLayer.Customers.CustomerContactCollection GetAllContacts();
        BusinessLayer.Forms.FormDefinition GetServiceRequestDefinition(CustomerActivity activity);
        /// <summary>
        /// Takes a date, a day count, a print template and an export type, and returns the
        /// resulting PrintFile.
        /// </summary>
        PrintFile PrintActivities(DateTime dateTime, int daysCount, ActivitiesListPrintTemplate printTemplate, PrintEngineExportType printEngineExportType);
        void SetFrontendVersion(string frontendVersion);
        /// <summary>
        /// The only asynchronous member; it returns the aliased System.Threading.Tasks.Task.
        /// </summary>
        Task SetProfilePhotoNameAsync(string profilePhotoName);
        #endregion
    }
}
