/*
 * Wraps a business-layer budget validation result, handing its type, identification, custom text
 * and custom id to the base validation result. It exposes the overspent amount directly and
 * creates a Budget wrapper for the business-layer budget on first request, caching it for later
 * calls.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using BlCompensationValidationBudgetResult = Ixritec.BusinessLayer.Documents.Compensations.CompensationValidationBudgetResult;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class CompensationValidationBudgetResult : CompensationValidationResult<CompensationValidationFailure>
    {
        #region Fields
        private readonly BlCompensationValidationBudgetResult _compensationValidationBudgetResult;
        /// <summary>
        /// Null until GetBudgetAsync has created the wrapper; stays null when the business-layer
        /// result has no budget.
        /// </summary>
        private Budget _budget;
        #endregion

        #region Constructor
        internal CompensationValidationBudgetResult(BlCompensationValidationBudgetResult compensationValidationBudgetResult)
            : base(compensationValidationBudgetResult.Type,
                compensationValidationBudgetResult.Identification,
                compensationValidationBudgetResult.CustomValidationText,
                compensationValidationBudgetResult.CustomValidationId)
        {
            _compensationValidationBudgetResult = compensationValidationBudgetResult;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns overspent balance amount
        /// </summary>
        public decimal OverspentBudgetAmount => _compensationValidationBudgetResult.OverspentBudgetAmount;

        #endregion

        public async Task<Budget> GetBudgetAsync()
        {
            // The wrapper is created only once; if the business-layer budget is null, the field
            // stays null and every later call schedules the check again and returns null.
            if (_budget == null)
            {
                // Budget.Create runs on the scheduler because it reads the business-layer object.
                await CustomTaskScheduler.Schedule(() =>
                {
                    if (_compensationValidationBudgetResult.Budget != null)
                    {
                        _budget = Budget.Create(_compensationValidationBudgetResult.Budget);
                    }
                });
            }

            return _budget;
        }
    }
}
