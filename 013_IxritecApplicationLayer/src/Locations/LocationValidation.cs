/*
 * Collects the failures found when a location is validated; the location passes exactly when the
 * list is empty.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Locations
{
	public class LocationValidation
	{
		private readonly List<LocationValidationFailure> _failedValidations;

		internal LocationValidation(List<LocationValidationFailure> failedValidations)
		{
			_failedValidations = failedValidations;
		}

		public bool Result
		{
			get
			{
				return _failedValidations.Count == 0;
			}
		}

		public IEnumerable<LocationValidationFailure> FailedValidations
		{
			get
			{
				// Returns the same list the constructor received, not a copy.
				return _failedValidations;
			}
		}
	}
}
