/*
 * Collects the validation failures found for a location, and reports a pass exactly when no
 * failure has been added.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Locations
{
    public class LocationValidation
    {
        internal LocationValidation()
        {
            _failedValidations = new List<LocationValidationFailure>();
        }

        /// <summary>
        /// A fresh instance has no failures and so reports true; adding any failure turns the
        /// result false.
        /// </summary>
        public bool Result => !FailedValidations.Any();

        public IEnumerable<LocationValidationFailure> FailedValidations => _failedValidations;

        internal void AddFailedValidation(LocationValidationFailure locationValidationFailure)
        {
            _failedValidations.Add(locationValidationFailure);
        }

        private readonly List<LocationValidationFailure> _failedValidations;
    }
}
