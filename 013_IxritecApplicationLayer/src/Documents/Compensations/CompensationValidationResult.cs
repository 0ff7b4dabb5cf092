/*
 * Describes one failed compensation check: its result type, an identification from enum T, and an
 * optional custom text and id. The constructors take the type from either the application-layer or
 * the business-layer ValidationResultType, and one of them maps a business-layer enum value onto
 * T. Equals and GetHashCode compare all four values, so equal results collapse into one in sets
 * and as dictionary keys.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Infrastructure;
using BlValidationResultType = Ixritec.BusinessLayer.Infrastructure.ValidationResultType;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// One failed compensation check, identified by a value of the failure enumeration T. Results
    /// with the same type, identification, custom text and custom id are equal.
    /// </summary>
    public class CompensationValidationResult<T>
    {
        internal CompensationValidationResult(ValidationResultType type, T identification, string customValidationText = null, string customValidationId = null)
        {
            Type = type;
            Identification = identification;
            CustomValidationText = customValidationText;
            CustomValidationId = customValidationId;
        }

        /// <summary>
        /// The business-layer type is cast by its number, so both ValidationResultType enums must
        /// agree value for value.
        /// </summary>
        internal CompensationValidationResult(BlValidationResultType type, T identification, string customValidationText = null, string customValidationId = null)
            : this((ValidationResultType)type, identification, customValidationText, customValidationId)
        {
        }

        /// <summary>
        /// Takes a business-layer identification and converts it to T by name; a name T does not
        /// have keeps its number.
        /// </summary>
        internal CompensationValidationResult(BlValidationResultType type, Enum identification, string customValidationText = null, string customValidationId = null)
            : this((ValidationResultType)type, ConvertIdentification(identification), customValidationText, customValidationId)
        {
        }

        public ValidationResultType Type { get; internal set; }

        public T Identification { get; }

        public string CustomValidationText { get; }

        public string CustomValidationId { get; }

        private static T ConvertIdentification(Enum identification)
        {
            // T must be an enum, or Enum.IsDefined throws ArgumentException. A value named X
            // becomes T.X if T has that name, whatever its number. Otherwise its number, say 7, is
            // cast to T even if T has no member 7. Convert.ToInt32 throws OverflowException for
            // numbers outside the int range.
            return Enum.IsDefined(typeof(T), identification.ToString())
                ? (T)Enum.Parse(typeof(T), identification.ToString())
                : (T)Enum.ToObject(typeof(T), Convert.ToInt32(identification));
        }

        public override bool Equals(object obj)
        {
            var other = obj as CompensationValidationResult<T>;
            return other != null
                && Type == other.Type
                && EqualityComparer<T>.Default.Equals(Identification, other.Identification)
                && string.Equals(CustomValidationText, other.CustomValidationText)
                && string.Equals(CustomValidationId, other.CustomValidationId);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the four values with the prime 397 in unchecked arithmetic, so overflow
                // wraps, and null strings add 0. Type has an internal setter, so changing it while
                // the result is in a hash set or used as a dictionary key changes its hash.
                var hashCode = (int)Type;
                hashCode = (hashCode * 397) ^ EqualityComparer<T>.Default.GetHashCode(Identification);
                hashCode = (hashCode * 397) ^ (CustomValidationText != null ? CustomValidationText.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CustomValidationId != null ? CustomValidationId.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
