/*
 * Internal list of every module the configuration can hide, numbered implicitly from Targets as 0
 * to Contacts as 27. These values match the explicit ones in both dashboard module enums, so
 * inserting or reordering members breaks that match.
 */
namespace Ixritec.ApplicationLayer.Users
{
    enum ConfigurationHiddenModuleName
    {
        Targets,
        Campaigns,
        CashBoxes,
        Messages,
        Forms,
        Expenses,
        Tasks,
        Stock,
        SalesFolder,
        Budgets,
        Approvals,
        Statistics,
        Notices,
        FactSheet,
        Planograms,
        Monitorings,
        Locations,
        Contracts,
        Orders,
        Commitments,
        Receivables,
        Compensations,
        BookingSheets,
        OutgoingPayments,
        ServiceRequests,
        TradeAssets,
        ShelfAudit,
        Contacts
    }
}
