/*
 * Wraps a business-layer receivable cash movement validation result and re-exposes its type,
 * failure identification and custom id and text to the application layer, casting the two enums to
 * their application-layer counterparts. Every property reads through to the wrapped object on each
 * access. Equality and hashing compare these four exposed values rather than references.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class ReceivableCashMovementValidationResult
    {
        internal ReceivableCashMovementValidationResult(BusinessLayer.ReceivablePayments.ReceivableCashMovementValidationResult receivableCashMovementValidationResult)
	    {
	        _receivableCashMovementValidationResult = receivableCashMovementValidationResult;
	    }

        private readonly BusinessLayer.ReceivablePayments.ReceivableCashMovementValidationResult _receivableCashMovementValidationResult;

        public ValidationResultType Type
        {
            // An enum cast keeps the underlying number, so the two ValidationResultType enums must
            // share member values.
            get { return (Ixritec.ApplicationLayer.Infrastructure.ValidationResultType)_receivableCashMovementValidationResult.Type; }
        }

        public ReceivableCashMovementValidationFailure Identification
        {
            get { return (Ixritec.ApplicationLayer.ReceivablePayments.ReceivableCashMovementValidationFailure)_receivableCashMovementValidationResult.Identification; }
        }

        public string CustomValidationId
        {
            get { return _receivableCashMovementValidationResult.CustomValidationId; }
        }


        public string CustomValidationText
        {
            get { return _receivableCashMovementValidationResult.CustomValidationText; }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;

            // The exact-type check above ensures this cast succeeds; subclasses never equal a base
            // instance.
            return Equals((ReceivableCashMovementValidationResult)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same four values Equals compares, with null strings contributing 0, so
            // equal results hash equally.
            return (((((int)Identification * 397) ^ (int)Type) * 397) ^ (CustomValidationText != null ? CustomValidationText.GetHashCode() : 0)) * 397 ^ (CustomValidationId != null ? CustomValidationId.GetHashCode() : 0);
        }

        protected bool Equals(ReceivableCashMovementValidationResult other)
        {
            // Static string.Equals treats two nulls as equal and never throws on null.
            return Identification == other.Identification && Type == other.Type && string.Equals(CustomValidationText, other.CustomValidationText) && string.Equals(CustomValidationId, other.CustomValidationId);
        }
    }
}
