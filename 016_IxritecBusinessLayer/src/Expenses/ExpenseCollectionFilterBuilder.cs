/*
 * Collects optional conditions for an ExpenseCollection load. Each public method appends a SQL
 * fragment with its parameters through AddFilter and, except the activity one, also records a
 * matching IExpenseFilter from ExpenseFiltersFactory in Filters. Callers combine conditions by
 * calling several methods before passing the builder to ExpenseCollection.LoadItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Expenses.Filters;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Expenses
{
    public class ExpenseCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        internal const string FilterCreatedDateBetween = "FilterCreatedDateBetween";
        internal const string FilterWithTypes = "FilterWithTypes";
        internal const string FilterWithBudget = "FilterWithBudget";

        private const string ExpensesTypeMacro = "%ExpenseTypes%";

        private const string OnlyWithBudgetStatement =
        @"
                  and (     UserCosts.BUD_ID is not null
                       and  Usercosts.BUD_Id = @budgetId
                      )";

        private const string OnlyWithExpenseTypesStatement =
        @"
                  and (     UserCosts.UC_Type is not null
                       and  UserCosts.UC_Type in (" + ExpensesTypeMacro + @")
                      )";

        /// <summary>
        /// Both sides go through datetime(...,'localtime'), so stored dates and bounds are compared
        /// in the same form, with both bounds included.
        /// </summary>
        private const string OnlyCreateDateBetweenStatement =
        @"
                  and (     datetime(UserCosts.UC_Date,'localtime') >= datetime(@dateStart,'localtime')
                       and  datetime(UserCosts.UC_Date,'localtime') <= datetime(@dateEnd,'localtime')
                      )";

        private const string OnlyActivityStatement =
        @"
         and UserCosts.APP_ID = @activityId";

        public ExpenseCollectionFilterBuilder()
        {
            Filters = new List<IExpenseFilter>();
        }

        internal List<IExpenseFilter> Filters { get; private set; }

        /// <summary>
        /// A null start becomes DateTime.MinValue; a null end, or one equal to DateTime.MaxValue,
        /// becomes two days before DateTime.MaxValue.
        /// </summary>
        public void FilterExpensesWithCreatedDateBetween(DateTime? start, DateTime? end)
        {
            if (start == null)
                start = DateTime.MinValue;

            if (end == null || end.Value.Equals(DateTime.MaxValue))
                end = DateTime.MaxValue.AddDays(-2);            

            AddFilter(new Filter(OnlyCreateDateBetweenStatement, new DbDateTimeParameter("dateStart", start), new DbDateTimeParameter("dateEnd", end)));
            Filters.Add(ExpenseFiltersFactory.CreateExpensesFilter(FilterCreatedDateBetween, start, end));
        }

        public void FilterExpensesWithTypes(IEnumerable<CodelistItem> types)
        {
            IEnumerable<CodelistItem> tmpCodelistItems = types.ToList();
            // Ids are joined into the SQL text rather than passed as parameters: types with ids 3
            // and 7 give UC_Type in (3,7). ToList lets the sequence be read twice, here and for
            // Filters.
            AddFilter(new Filter(OnlyWithExpenseTypesStatement.Replace(ExpensesTypeMacro, string.Join(",", tmpCodelistItems.Select(x => x.CodelistItemInternalId))), new DbParameter[] {}));
            Filters.Add(ExpenseFiltersFactory.CreateExpensesFilter(FilterWithTypes, tmpCodelistItems));
        }

        public void FilterExpensesWithBudget(BudgetData budget)
        {
            AddFilter(new Filter(OnlyWithBudgetStatement, new DbIntParameter("budgetId", budget.BudgetInternalId)));
            Filters.Add(ExpenseFiltersFactory.CreateExpensesFilter(FilterWithBudget, budget));
        }

        /// <summary>
        /// Adds only the SQL condition; nothing is added to Filters.
        /// </summary>
        public void FilterExpensesCreatedOnActivity(CustomerActivity activity)
        {
            AddFilter(new Filter(OnlyActivityStatement, new DbIntParameter("activityId", activity.GetActivityInternalId())));
        }
    }
}
