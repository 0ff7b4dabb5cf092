/*
 * Base validation result that pairs a result type with a failure identification; both are fixed by
 * the internal constructor and are read-only afterwards.
 */
namespace Ixritec.BusinessLayer.Payments
{
    using Infrastructure;

    public class PaymentValidationResult
    {
        internal PaymentValidationResult(ValidationResultType type, PaymentValidationFailure identification)
        {
            Type = type;
            Identification = identification;
        }

        public ValidationResultType Type { get; private set; }

        public PaymentValidationFailure Identification { get; private set; }
    }
}
