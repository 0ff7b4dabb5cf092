/*
 * Gathers the failed checks of Expense.Validate. Result is true unless some entry has type Error,
 * so an empty list or warnings alone still count as valid; this is what lets Save proceed past
 * warnings.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Expenses
{
    public class ExpenseValidation
    {
        private List<ExpenseValidationResult> _failedValidations;

        internal ExpenseValidation()
        {
            _failedValidations = new List<ExpenseValidationResult>();
        }

        public bool Result
        {
            get
            {
                return _failedValidations.All(x => x.Type != Infrastructure.ValidationResultType.Error);
            }
        }

        public IEnumerable<ExpenseValidationResult> FailedValidations
        {
            get { return _failedValidations; }
        }

        internal void AddFailedValidation(ExpenseValidationResult failedValidation)
        {
            _failedValidations.Add(failedValidation);
        }
    }
}
