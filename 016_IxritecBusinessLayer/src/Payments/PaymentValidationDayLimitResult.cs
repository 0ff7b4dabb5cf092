/*
 * Validation result that adds the exceeded limit amount; unlike its base class, its constructor is
 * public, so code outside the assembly can create it.
 */
namespace Ixritec.BusinessLayer.Payments
{
    using Infrastructure;

    public class PaymentValidationDayLimitResult : PaymentValidationResult
    {
        public PaymentValidationDayLimitResult(ValidationResultType type, PaymentValidationFailure identification, decimal exceededLimit)
            : base(type, identification)
        {
            ExceededLimit = exceededLimit;
        }

        public decimal ExceededLimit { get; private set; }
    }
}
