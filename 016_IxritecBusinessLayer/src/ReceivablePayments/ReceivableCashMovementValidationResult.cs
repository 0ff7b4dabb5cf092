/*
 * Describes one failed cash movement check by its severity Type and the failure it identifies.
 * Both are fixed at construction, while the custom text and id can still be changed inside the
 * assembly. The longer constructor also sets the custom text and id, taking the text before the
 * id; with the shorter constructor both stay null.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class ReceivableCashMovementValidationResult
    {
        internal ReceivableCashMovementValidationResult(ValidationResultType type, ReceivableCashMovementValidationFailure identification)
        {
            Type = type;
            Identification = identification;
        }

        internal ReceivableCashMovementValidationResult(ValidationResultType type, ReceivableCashMovementValidationFailure identification, string customValidationText, string customValidationId) :
            this(type, identification)
        {
            CustomValidationId = customValidationId;
            CustomValidationText = customValidationText;
        }

        public ValidationResultType Type { get; private set; }

        public ReceivableCashMovementValidationFailure Identification { get; private set; }

        public string CustomValidationId { get; internal set; }

        public string CustomValidationText { get; internal set; }
    }
}
