/*
 * Eleven read-only flags, one per module, each telling whether that module is enabled: products,
 * expenses, budgets, contacts, customers, monitorings, cash boxes, commitments, targets, sales
 * folder and orders.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
    /// <summary>
    /// Returns information about enabled/disabled modules in One Codebase variant
    /// </summary>
    public interface IOneCodebaseModulesConfiguration
    {
        bool IsProductsModuleEnabled { get; }
        bool IsExpensesModuleEnabled { get; }
        bool IsBudgetsModuleEnabled { get; }
        bool IsContactsModuleEnabled { get; }
        bool IsCustomersModuleEnabled { get; }
        bool IsMonitoringsModuleEnabled { get; }
        bool IsCashBoxesModuleEnabled { get; }
        bool IsCommitmentsModuleEnabled { get; }
        bool IsTargetsModuleEnabled { get; }
        bool IsSalesFolderModuleEnabled { get; }
        bool IsOrdersModuleEnabled { get; }
    }
}
