/*
 * Validation result that also carries the affected budget and the amount by which that budget is
 * overspent; both are set once by the internal constructor and cannot change afterwards.
 */
namespace Ixritec.BusinessLayer.Payments
{
    using Infrastructure;
    using Ixritec.BusinessLayer.Budgets;

    public class PaymentValidationBudgetResult : PaymentValidationResult
    {
        internal PaymentValidationBudgetResult(ValidationResultType type, PaymentValidationFailure identification, Budget budget, decimal overspentBudgetAmount)
            : base(type, identification)
        {
            Budget = budget;
            OverspentBudgetAmount = overspentBudgetAmount;
        }

        public Budget Budget { get; private set; }

        public decimal OverspentBudgetAmount { get; private set; }
    }
}
