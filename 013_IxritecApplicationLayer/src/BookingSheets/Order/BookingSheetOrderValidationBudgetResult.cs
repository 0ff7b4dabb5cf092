/*
 * Adds the overspent amount and a lazily created budget to an order validation failure for an
 * overspent budget.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class BookingSheetOrderValidationBudgetResult : BookingSheetOrderValidationResult
    {
        private readonly global::Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderValidationBudgetResult _validationResult;
        private Budget _budget = null;

        internal BookingSheetOrderValidationBudgetResult(
            global::Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderValidationBudgetResult validationResult) : base(validationResult)
        {
            _validationResult = validationResult;
        }

        public decimal OverspentAmount => _validationResult.OverspentBudgetAmount;

        /// <summary>
        /// Caches the created budget after the first call that finds one. When the wrapped result
        /// has no budget, _budget stays null and the scheduled check runs again on every call.
        /// </summary>
        public async Task<Budget> GetBudgetAsync()
        {
            if (_budget == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    if (_validationResult.Budget != null)
                    {
                        _budget = Budget.Create(_validationResult.Budget);
                    }
                });
            }

            return _budget;
        }
    }
}
