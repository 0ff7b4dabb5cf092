/*
 * Internal module identifiers, valued 0 to 10 in declaration order.
 */
namespace Ixritec.ApplicationLayer.Core
{
    internal enum OneCodebaseModules
    {
        Products,
        Expenses,
        Budgets,
        Contacts,
        Customers,
        MonitoringsOCBOnly,
        Targets,
        Commitments,
        CashboxesOCBOnly,
        SalesfolderOptOut,
        OrdersDev
    }
}
