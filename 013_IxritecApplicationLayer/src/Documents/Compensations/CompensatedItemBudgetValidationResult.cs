using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// Budget validation result presenter
    /// </summary>
    public class CompensatedItemBudgetValidationResult : CompensatedItemValidationResult
    {
        /// <summary>
        /// The same object is passed to the base class; it is kept here to reach the
        /// budget-specific members.
        /// </summary>
        private readonly CompensationValidationBudgetResult _compensationValidationBudgetResult;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompensatedItemBudgetValidationResult"/> class.
        /// </summary>
        /// <param name="compensationValidationBudgetResult">Validation budget result.</param>
        public CompensatedItemBudgetValidationResult(CompensationValidationBudgetResult compensationValidationBudgetResult) :
            base(compensationValidationBudgetResult)
        {
            _compensationValidationBudgetResult = compensationValidationBudgetResult;
        }

        /// <summary>
        /// Amount in the currency of budget
        /// </summary>
        public decimal OverspentBudgetAmount => _compensationValidationBudgetResult.OverspentBudgetAmount;

        /// <summary>
        /// Get Budget object
        /// </summary>
        /// <returns></returns>
        public async Task<Budget> GetBudgetAsync()
        {
            // Delegates straight through to the result object with no scheduling of its own.
            return await _compensationValidationBudgetResult.GetBudgetAsync();
        }
    }
}
