/*
 * Gathers the failures found when validating a non-customer activity, appended internally and
 * exposed read-only, alongside a Result flag that is set separately rather than derived from the
 * list.
 */
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Activities {
	public class NonCustomerActivityValidation {
		private readonly List<NonCustomerActivityValidationFailure> _failedValidations;

		internal NonCustomerActivityValidation() {
			_failedValidations = new List<NonCustomerActivityValidationFailure>();
		}

		public bool Result { get; internal set; }

		public IEnumerable<NonCustomerActivityValidationFailure> FailedValidations => _failedValidations;

		internal void AddFailedValidation( NonCustomerActivityValidationFailure validationResult ) {
			_failedValidations.Add( validationResult );
		}
	}
}
