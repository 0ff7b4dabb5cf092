/*
 * Wraps a business-layer receivable payment validation result as an application-layer value,
 * converting both enum fields by numeric cast and copying the custom id and text. Equality and
 * hashing use all four fields, so results with matching values behave as one key in sets or
 * dictionaries.
 */
using System;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class ReceivablePaymentValidationResult
    {
        internal ReceivablePaymentValidationResult(BusinessLayer.ReceivablePayments.ReceivablePaymentValidationResult receivablePaymentValidationResult)
        {
            // The cast goes by underlying number, so both enums must keep matching values; a
            // mismatch gives a different or undefined member, not an error.
            Type = (Ixritec.ApplicationLayer.Infrastructure.ValidationResultType)receivablePaymentValidationResult.Type;
            Identification = (Ixritec.ApplicationLayer.ReceivablePayments.ReceivablePaymentValidationFailure)receivablePaymentValidationResult.Identification;
            CustomValidationId = receivablePaymentValidationResult.CustomValidationId;
            CustomValidationText = receivablePaymentValidationResult.CustomValidationText;
        }

        /// <summary>
        /// Leaves both custom strings null.
        /// </summary>
        internal ReceivablePaymentValidationResult(ValidationResultType type, ReceivablePaymentValidationFailure identification)
        {
            Type = type;
            Identification = identification;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type match, so a subclass instance never equals a base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ReceivablePaymentValidationResult)obj);
        }

        public ValidationResultType Type { get; }

        public ReceivablePaymentValidationFailure Identification { get; }


        public String CustomValidationId { get; }

        public String CustomValidationText { get; }

        public override int GetHashCode()
        {
            // Each field is multiplied by 397 and XORed in; a null string contributes 0.
            return (((((Identification.GetHashCode()) * 397) ^ Type.GetHashCode()) * 397) ^ (CustomValidationText != null ? CustomValidationText.GetHashCode() : 0)) * 397 ^ (CustomValidationId != null ? CustomValidationId.GetHashCode() : 0);
        }

        protected bool Equals(ReceivablePaymentValidationResult other)
        {
            // string.Equals treats two nulls as equal.
            return Identification == other.Identification && Type == other.Type && 
                string.Equals(CustomValidationText, other.CustomValidationText) && string.Equals(CustomValidationId, other.CustomValidationId);
        }

    }
}
