/*
 * Represents one compensation-item validation outcome, built from either a business-layer
 * validation result or a budget result and exposed through the same properties. Each property
 * reads the business-layer result when one was supplied and otherwise falls back to
 * budget-overspend values. Equality and hashing use those property values plus the business-layer
 * custom validation id, so they agree with each other.
 */
using System;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class CompensationItemValidationResult
    {
        /// <summary>
        /// Set only by the budget constructor; read by Type when no business-layer result exists.
        /// </summary>
        private readonly CompensationValidationBudgetResult _budgetOverspentValidationResultType;

        /// <summary>
        /// Set only by the business-layer constructor; a null value here is what switches every
        /// property to its budget fallback.
        /// </summary>
        private readonly BusinessLayer.Documents.Compensations.CompensationItemValidationResult
            _compensationItemValidationResult;

        internal CompensationItemValidationResult(
            BusinessLayer.Documents.Compensations.CompensationItemValidationResult compensationItemValidationResult)
        {
            _compensationItemValidationResult = compensationItemValidationResult;
        }

        internal CompensationItemValidationResult(CompensationValidationBudgetResult budgetOverspentValidationResultType)
        {
            _budgetOverspentValidationResultType = budgetOverspentValidationResultType;
        }

        public string CustomValidationText
        {
            get
            {
                // Stays null when the instance came from the budget constructor.
                var customValidationText = default(string);
                if (_compensationItemValidationResult != null)
                {
                    customValidationText = _compensationItemValidationResult.CustomValidationText;
                }

                return customValidationText;
            }
        }

        public CompensationItemValidationFailure Identification
        {
            get
            {
                // Default for budget-based results, which carry no business-layer identification.
                var identification = CompensationItemValidationFailure.OverspentBudget;
                if (_compensationItemValidationResult != null)
                {
                    identification =
                        CompensationItemValidationFailureConverter.Convert(_compensationItemValidationResult
                            .Identification);
                }

                return identification;
            }
        }

        public ValidationResultType Type
        {
            get
            {
                ValidationResultType resultType;
                if (_compensationItemValidationResult != null)
                {
                    // The cast maps by underlying numeric value, not by member name.
                    resultType = (ValidationResultType)_compensationItemValidationResult.Type;
                }
                else
                {
                    resultType = _budgetOverspentValidationResultType.Type;
                }

                return resultType;
            }
        }

        public override bool Equals(object obj)
        {
            // Some trivial checks
            if (obj == null)
            {
                return false;
            }

            // It's worth a check (frequently)
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Trivial check; are they of the same type?
            if (obj.GetType() != GetType())
            {
                return false;
            }


            return Equals((CompensationItemValidationResult) obj);
        }

        public override int GetHashCode()
        {
            // Lets the multiplications wrap on overflow instead of throwing in a checked build.
            // For example, Identification 1 and Type 2 give 1*397 ^ 2 = 399 before the text and id
            // are folded in.
            unchecked
            {
                int hashCode = (int) Identification;
                hashCode = (hashCode * 397) ^ (int) Type;
                hashCode = (hashCode * 397) ^ (CustomValidationText != null ? CustomValidationText.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_compensationItemValidationResult?.CustomValidationId != null ? _compensationItemValidationResult.CustomValidationId.GetHashCode() : 0);

                return hashCode;
            }
        }

        /// <summary>
        /// Compares the same four values that GetHashCode mixes, so equal instances always get
        /// equal hash codes. When neither side has a business-layer result, both ids are null and
        /// compare equal.
        /// </summary>
        protected bool Equals(CompensationItemValidationResult other)
        {
            return other != null &&
                   Identification == other.Identification &&
                   Type == other.Type &&
                   string.Equals(CustomValidationText, other.CustomValidationText) &&
                   string.Equals(_compensationItemValidationResult?.CustomValidationId,
                       other._compensationItemValidationResult?.CustomValidationId);
        }
    }
}
