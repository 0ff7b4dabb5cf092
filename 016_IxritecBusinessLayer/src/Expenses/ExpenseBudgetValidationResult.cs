/*
 * Carries a budget-related expense validation failure, adding the checked budget and how far the
 * expense total exceeds its available amount, as computed in Expense.Validate.
 */
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Expenses
{
    public class ExpenseBudgetValidationResult : ExpenseValidationResult
    {
        public ExpenseBudgetValidationResult(ValidationResultType type, ExpenseValidationFailure identification, Budget budget, decimal overspentBudgetAmount) 
            : base(type, identification)
        {
            Budget = budget;
            OverspentBudgetAmount = overspentBudgetAmount;
        }

        public Budget Budget { get; private set; }

        public decimal OverspentBudgetAmount { get; private set; }
    }
}
