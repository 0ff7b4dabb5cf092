/*
 * Collects the checks that failed for a drivers' log. Result stays true as long as none of them is
 * of type Error, so non-error entries are reported without failing validation.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Cars
{
    public class DriversLogValidation
    {
        private readonly List<DriversLogValidationResult> _failedValidations;

        internal DriversLogValidation()
        {
            _failedValidations = new List<DriversLogValidationResult>();
        }

        public bool Result
        {
            // All returns true on an empty list, so a validation with no recorded failures passes.
            get { return FailedValidations.All(x => x.Type != ValidationResultType.Error); }
        }

        public IEnumerable<DriversLogValidationResult> FailedValidations
        {
            get { return _failedValidations; }
        }

        internal void AddFailedValidation(DriversLogValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
    }
}
