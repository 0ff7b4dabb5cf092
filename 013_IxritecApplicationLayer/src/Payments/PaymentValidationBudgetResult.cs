/*
 * Budget-overspend failure that exposes the overspent amount and the affected budget. The budget
 * is built on demand on the custom scheduler.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Payments
{
    public class PaymentValidationBudgetResult : PaymentValidationResult
    {
        private readonly BusinessLayer.Payments.PaymentValidationBudgetResult _paymentValidationBudgetResult;

        internal PaymentValidationBudgetResult(BusinessLayer.Payments.PaymentValidationBudgetResult paymentValidationResult)
            : base(paymentValidationResult)
        {
            _paymentValidationBudgetResult = paymentValidationResult;
        }

        public decimal OverspentBudgetAmount => _paymentValidationBudgetResult.OverspentBudgetAmount;

        public int BudgetInternalId => _paymentValidationBudgetResult.Budget.BudgetInternalId;

        /// <summary>
        /// Builds the application Budget inside the scheduled action and returns it after the
        /// await. The result is null when the business result has no budget, and each call creates
        /// a new Budget.
        /// </summary>
        public async Task<Budget> GetBudgetAsync()
        {
            Budget result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_paymentValidationBudgetResult.Budget != null)
                {
                    result = Budget.Create(_paymentValidationBudgetResult.Budget);
                }
            });
            return result;
        }
    }
}
