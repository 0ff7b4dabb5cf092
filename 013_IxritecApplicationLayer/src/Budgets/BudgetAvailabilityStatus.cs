/*
 * Budget availability levels, from available to an overspent error.
 */
namespace Ixritec.ApplicationLayer.Budgets
{
    public enum BudgetAvailabilityStatus
    {
        Available,
        ZeroAvailability,
        OverspentWarning,
        OverspentError
    }
}
