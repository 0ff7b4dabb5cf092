/*
 * The only expense validation failure defined: budget overspent.
 */
namespace Ixritec.BusinessLayer.Expenses
{
    public enum ExpenseValidationFailure
    {
        OverspentBudget,
    }
}
