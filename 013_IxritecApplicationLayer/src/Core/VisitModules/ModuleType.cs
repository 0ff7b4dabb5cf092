/*
 * Identifiers for the app's modules, which IModuleFormatter turns into names and icon paths. The
 * list holds standalone modules, variants ending in OfActivity, plugins, games and absences.
 */
namespace Ixritec.ApplicationLayer.Core.VisitModules
{
    public enum ModuleType
    {
        /// <summary>
        /// Values are implicit, counting from Products as 0 in declaration order, so Receivables is
        /// 23. Inserting or reordering a member changes the number of every later one.
        /// </summary>
        Products,
        Routes,
        CashBoxes,
        Customers,
        Monitorings,
        Forms,
        Targets,
        Stock,
        Budgets,
        Statistics,
        Tasks,
        Campaigns,
        SalesFolder,
        Messages,
        Expenses,
        Orders,
        BookingSheets,
        Locations,
        Contracts,
        Planograms,
        FactSheet,
        Commitments,
        Compensations,
        /// <summary>
        /// Pohledavky
        /// </summary>
        Receivables,
        /// <summary>
        /// Odchozi platby
        /// </summary>
        OutgoingPayments,
        /// <summary>
        /// approve my orders
        /// </summary>
        Approvals,
        Notices,
        CustomerInfo,
        ServiceRequest,
        TasksOfActivity,
        StockOfActivity,
        FormsOfActivity,
        CampaignsOfActivity,
        ExpensesOfActivity,
        SalesFolderOfActivity,
        MessagesOfActivity,
        TradeAssets,
        ShelfAudits,
        Contacts,
        Journeys,
        Plugin,
        MyGames,
        Game,
        Absences
    }
}
