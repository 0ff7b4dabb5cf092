/*
 * Names an expense filter by budget. It holds the budget data as a mutable property next to the
 * filter name.
 */
using Ixritec.BusinessLayer.Budgets;

namespace Ixritec.BusinessLayer.Expenses.Filters
{
    internal class ExpenseBudgetFilter : IExpenseFilter
    {
        public ExpenseBudgetFilter(string name, BudgetData budgetData)
        {
            FilterName = name;
            BudgetData = budgetData;
        }

        public BudgetData BudgetData { get; set; }
        public string FilterName { get; set; }
    }
}
