/*
 * Main dashboard modules numbered implicitly from 0 to 11, then Contacts pinned to 27 to match the
 * hidden-module list.
 */
namespace Ixritec.ApplicationLayer.Users
{
    public enum MainDashboardModuleName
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
        Contacts = 27
    }
}
