/*
 * Single-choice expense budget filter that writes one budget from the offered list into the
 * statistics settings, treating null as no selection.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Budgets;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class ExpenseBudgetStatisticsFilter : StatisticsFilterOneFromManyFilter<BudgetData>
    {
        internal ExpenseBudgetStatisticsFilter(IEnumerable<BudgetData> availableValues)
            : base(StatisticsFilterType.ExpenseBudget, availableValues, GetIsActive)
        {
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, BudgetData value)
        {
            // Null is passed on unchanged. The active result here and GetIsActive both test for a
            // non-null budget.
            var isActive = value != null;
            settings.SetExpenseBudget(value);
            return isActive;
        }

        private static bool GetIsActive(BudgetData expenseType)
        {
            return expenseType != null;
        }
    }
}
