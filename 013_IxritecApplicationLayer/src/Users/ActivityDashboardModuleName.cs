/*
 * Modules on the activity dashboard, with explicit values equal to the same module's value in the
 * hidden-module list. For example, Forms is 4 and ShelfAudit is 26. The skipped values 0, 2, 3 and
 * 9 to 11 belong to main dashboard modules.
 */
namespace Ixritec.ApplicationLayer.Users
{
    public enum ActivityDashboardModuleName
    {
        Campaigns = 1,
        Forms = 4,
        Expenses = 5,
        Tasks = 6,
        Stock = 7,
        SalesFolder = 8,
        Notices = 12,
        FactSheet = 13,
        Planograms = 14,
        Monitorings = 15,
        Locations = 16,
        Contracts = 17,
        Orders = 18,
        Commitments = 19,
        Receivables = 20,
        Compensations = 21,
        BookingSheets = 22,
        OutgoingPayments = 23,
        ServiceRequests = 24,
        TradeAssets = 25,
        ShelfAudit = 26
    }
}
