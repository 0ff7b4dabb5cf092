/*
 * Wraps the failed validations of one expense and summarises them on each read. Result is true
 * when no entry is an error, so an empty list or warnings alone count as valid. WarningCount
 * counts the warnings.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Expenses
{
	public class ExpenseValidation
	{
		private readonly IEnumerable<ExpenseValidationResult> _failedValidations;

		internal ExpenseValidation(IEnumerable<ExpenseValidationResult> failedValidations)
		{
			_failedValidations = failedValidations;
		}

		public bool Result {
			get {
				return _failedValidations.All(x => x.Type != Infrastructure.ValidationResultType.Error);
			}
		}

		public int WarningCount
		{
			get
			{
				return _failedValidations.Count(x => x.Type == Infrastructure.ValidationResultType.Warning);
			}
		}

		public IEnumerable<ExpenseValidationResult> FailedValidations {
			get { return _failedValidations; }
		}
	}
}
