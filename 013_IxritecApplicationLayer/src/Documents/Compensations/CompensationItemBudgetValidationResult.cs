/*
 * Application-layer validation result for a budget check. It passes the business-layer budget
 * result to the base class and exposes that result's overspent amount and its budget, which is
 * awaited from the wrapped result.
 */
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class CompensationItemBudgetValidationResult : CompensationItemValidationResult
    {
        private readonly CompensationValidationBudgetResult _compensationValidationBudgetResult;

        public CompensationItemBudgetValidationResult(CompensationValidationBudgetResult compensationValidationBudgetResult) : base(compensationValidationBudgetResult)
        {
            _compensationValidationBudgetResult = compensationValidationBudgetResult;
        }

        public decimal OverspentBudgetAmount => _compensationValidationBudgetResult.OverspentBudgetAmount;

        public async Task<Budgets.Budget> GetBudgetAsync()
        {
            return await _compensationValidationBudgetResult.GetBudgetAsync();
        }
    }
}
