/*
 * Describes one failed cancellation check by its severity and the check that failed, both set at
 * construction and changeable only inside the assembly. Unlike the other result types, it carries
 * no custom text or id.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class ReceivablePaymentCancelValidationResult
    {
        internal ReceivablePaymentCancelValidationResult(ValidationResultType type, ReceivablePaymentCancelValidationFailure identification)
        {
            Type = type;
            Identification = identification;
        }

        public ValidationResultType Type { get; internal set; }

        public ReceivablePaymentCancelValidationFailure Identification { get; internal set; }
    }
}
