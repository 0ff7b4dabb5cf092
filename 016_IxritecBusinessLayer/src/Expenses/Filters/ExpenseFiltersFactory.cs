/*
 * Builds expense filters behind the IExpenseFilter interface. The overload picked by the argument
 * types decides the class: budget data, a pair of nullable dates, or a sequence of codelist items.
 * Each call returns a new instance.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Expenses.Filters
{
    internal class ExpenseFiltersFactory
    {
        public static IExpenseFilter CreateExpensesFilter(string name, BudgetData budgetData)
        {
            return new ExpenseBudgetFilter(name, budgetData);
        }

        public static IExpenseFilter CreateExpensesFilter(string name, DateTime? start, DateTime? end)
        {
            return new ExpenseDateTimesFilter(name, start, end);
        }

        public static IExpenseFilter CreateExpensesFilter(string name, IEnumerable<CodelistItem> types)
        {
            return new ExpenseCodelistFilter(name, types);
        }
    }
}
