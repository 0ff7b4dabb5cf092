/*
 * Adds to a base expense validation result the budget involved and the amount by which spending
 * goes over it, so that callers can report which budget was exceeded and by how much.
 */
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Expenses
{
    public class ExpenseBudgetValidationResult : ExpenseValidationResult
    {
        public ExpenseBudgetValidationResult(ValidationResultType type, 
            ExpenseValidationFailure expenseValidationFailure,
            Budget budget, decimal overSpendBudgetAmount) : base(type, expenseValidationFailure)
        {
            Budget = budget;
            OverSpendBudgetAmount = overSpendBudgetAmount;
        }

        public Budget Budget { get; private set; }
        public decimal OverSpendBudgetAmount { get; private set; }
    }
}
