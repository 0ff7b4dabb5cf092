/*
 * Describes one failed payment check by its severity and the failure it identifies, optionally
 * with a custom text and id. Identification is fixed at construction, while Type, text and id stay
 * settable within the assembly, so a result's severity can change after it is created. The
 * constructor takes the custom text before the id.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class ReceivablePaymentValidationResult
    {
        internal ReceivablePaymentValidationResult(ValidationResultType type, ReceivablePaymentValidationFailure identification)
        {
            Type = type;
            Identification = identification;
        }

        internal ReceivablePaymentValidationResult(ValidationResultType type, ReceivablePaymentValidationFailure identification, string customValidationText, string customValidationId) :
            this(type, identification)
        {
            CustomValidationId = customValidationId;
            CustomValidationText = customValidationText;
        }

        public ValidationResultType Type { get; internal set; }

        public ReceivablePaymentValidationFailure Identification { get; private set; }

        public string CustomValidationId { get; internal set; }

        public string CustomValidationText { get; internal set; }
    }
}
