/*
 * Builds the budget payment product filter for a customer and sales team. It loads the current
 * user's budgets, limited to that customer and, when one exists, that sales team. It then turns
 * them into application-layer budget data with duplicate budget ids dropped.
 */
using System.Collections.Generic;
using System.Linq;

using BLBudgets = Ixritec.BusinessLayer.Budgets;

using ALSalesTeams = Ixritec.ApplicationLayer.SalesTeams;
using BLCustomers = Ixritec.BusinessLayer.Customers;
using ALCustomers = Ixritec.ApplicationLayer.Customers;
using ALBudgets = Ixritec.ApplicationLayer.Budgets;

namespace Ixritec.ApplicationLayer.Payments.Configuration.ProductFilters
{
    internal class BudgetProductFilterType : ConfigurationProductFilterType
    {
        public BudgetProductFilterType()
            : base("Budget") { }

        internal override PaymentProductFilter GetFilter(ALCustomers.Customer customer, ALSalesTeams.SalesTeam salesTeam)
        {
            // Both arguments are dereferenced here to reach their business-layer objects, so
            // neither may be null, but the inner BlSalesTeam may be.
            return new BudgetPaymentProductFilter(GetBudgets(customer.BlCustomer, salesTeam.BlSalesTeam));
        }

        private IEnumerable<ALBudgets.BudgetData> GetBudgets(BLCustomers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
        {
            var budgets = new Dictionary<int, ALBudgets.BudgetData>();

            // Starts from the budget collection of the user in the current session context, which
            // LoadItems below fills using the filter.
            var blBudgets = ApplicationSessionContext.Instance.CurrentUser.BlUser.Budgets;
            var blFilter = new BLBudgets.BudgetCollectionFilterBuilder();
            blFilter.FilterBudgetsForCustomer(customer);
            // The sales-team restriction is added only when a business-layer sales team exists;
            // otherwise only the customer restriction applies.
            if (salesTeam != null) blFilter.FilterBudgetsWithSalesteam(salesTeam);
            blBudgets.LoadItems(blFilter);
            foreach (var blBudget in blBudgets)
            {
                // Keeps the first budget seen for each BudgetInternalId; for example, loaded ids
                // 7, 9, 7 give two entries, with the first 7 kept.
                if (!budgets.ContainsKey(blBudget.BudgetInternalId)) budgets.Add(blBudget.BudgetInternalId, ALBudgets.BudgetData.Create(blBudget));
            }

            // Copies the deduplicated values into a list, so later changes to the dictionary do
            // not reach the caller.
            return budgets.Values.ToList();
        }
    }
}
