/*
 * Adapts either a business-layer compensated-item validation result or a budget validation result
 * into one application-layer value with a text, a failure identification and a result type. Each
 * internal constructor sets only its own source, and each property reads the item result when it
 * is present and otherwise falls back to budget defaults. Equality and hashing use those same
 * derived values plus the item result's custom validation id.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    using BusinessLayer.Documents.Compensations;
    using Infrastructure;

    public class CompensatedItemValidationResult
    {
        /// <summary>
        /// Set only by the budget constructor; Type reads it when the item result is null.
        /// </summary>
        private readonly CompensationValidationBudgetResult _budgetOverspentValidationResultType;
        /// <summary>
        /// Set only by the item constructor; when non-null, every property takes its value from it.
        /// </summary>
        private readonly BusinessLayer.Documents.Compensations.CompensatedItemValidationResult _compensatedItemValidationResult;

        internal CompensatedItemValidationResult(BusinessLayer.Documents.Compensations.CompensatedItemValidationResult compensatedItemValidationResult)
        {
            _compensatedItemValidationResult = compensatedItemValidationResult;
        }

        internal CompensatedItemValidationResult(CompensationValidationBudgetResult budgetOverspentValidationResultType)
        {
            _budgetOverspentValidationResultType = budgetOverspentValidationResultType;
        }

        public string CustomValidationText
        {
            get
            {
                // Budget-based results carry no custom text, so this stays null for them.
                string customValidationText = null;

                if (_compensatedItemValidationResult != null)
                {
                    customValidationText = _compensatedItemValidationResult.CustomValidationText;
                }

                return customValidationText;
            }
        }

        public CompensatedItemValidationFailure Identification
        {
            get
            {
                // Budget-based results have no item identification, so they report
                // OverspentBudget; item results are mapped through the converter instead.
                var validationFailure = CompensatedItemValidationFailure.OverspentBudget;

                if (_compensatedItemValidationResult != null)
                {
                    validationFailure = CompensatedItemValidationFailureConverter.Convert(_compensatedItemValidationResult.Identification);
                }

                return validationFailure;
            }
        }

        public ValidationResultType Type
        {
            get
            {
                ValidationResultType result;

                if (_compensatedItemValidationResult != null)
                {
                    // Converts by numeric value from the business-layer enum into
                    // ValidationResultType.
                    result = (ValidationResultType)_compensatedItemValidationResult.Type;
                }
                else
                {
                    result = _budgetOverspentValidationResultType.Type;
                }

                return result;
            }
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

            // Requires an exact type match, so a derived instance never equals a base instance
            // even when their values match.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((CompensatedItemValidationResult)obj);
        }

        public override int GetHashCode()
        {
            // Combines the same four values that Equals compares, multiplying by 397 between steps
            // so equal instances hash alike; a missing item result or id contributes 0.
            return ((((((int)Identification * 397) ^ (int)Type) * 397) ^ (CustomValidationText != null ? CustomValidationText.GetHashCode() : 0)) * 397) ^ (_compensatedItemValidationResult != null && _compensatedItemValidationResult.CustomValidationId != null ? _compensatedItemValidationResult.CustomValidationId.GetHashCode() : 0);
        }

        protected bool Equals(CompensatedItemValidationResult other)
        {
            // For budget results the null-conditional reads give null on both sides, so two budget
            // results with equal Identification and Type compare equal.
            return
                   other != null
                && Identification == other.Identification
                && Type == other.Type
                && string.Equals(CustomValidationText, other.CustomValidationText)
                && string.Equals(_compensatedItemValidationResult?.CustomValidationId, other._compensatedItemValidationResult?.CustomValidationId);
        }
    }
}
