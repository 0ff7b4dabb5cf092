/*
 * Selects whether visit priority is computed from days left or a percentage.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public enum CustomerVisitPriorityCalculationMethod
    {
        DaysLeft,
        Percentage
    }
}
