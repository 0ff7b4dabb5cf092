/*
 * Budget spending states: available, overspent or committed over.
 */
namespace Ixritec.ApplicationLayer.Budgets
{
    public enum BudgetStatus
    {
        Available,
        Overspent,
        CommittedOver,
    }
}
