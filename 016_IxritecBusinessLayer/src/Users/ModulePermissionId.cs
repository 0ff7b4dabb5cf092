/*
 * Module identifiers with explicit contiguous values 0 to 20, one for each module from orders to
 * absences; Orders is 0, so an unset value of this type reads as Orders.
 */
namespace Ixritec.BusinessLayer.Users
{
    public enum ModulePermissionId // Ensure matches ModulePermissionCore.ModuleCoreId
    {
        Orders = 0,
        Compensations = 1,
        BookingSheets = 2,
        Planograms = 3,
        Locations = 4,
        Monitorings = 5,
        ReceivablesPayments = 6,
        Payments = 7,
        PosMaterials = 8,
        Inventory = 9,
        Budgets = 10,
        Journeys = 11,
        Targets = 12,
        Expenses = 13,
        SalesFolder = 14,
        Statistics = 15,
        Campaigns = 16,
        Contracts = 17,
        ServiceRequest = 18,
        Gamification = 19,
        Absences = 20
    }
}
