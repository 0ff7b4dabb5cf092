/*
 * Collects the failures found when a personal distribution list is validated and reports whether
 * the list passes.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.DistributionLists
{
    public class DistributionListValidation
    {
        private readonly List<DistributionListValidationResult> _failedValidations;

        internal DistributionListValidation()
        {
            this._failedValidations = new List<DistributionListValidationResult>();
        }

        public bool Result
        {
            // everything what isn't validation error is passed
            get { return this._failedValidations.All(x => x.Type != Infrastructure.ValidationResultType.Error); }
        }

        public IEnumerable<DistributionListValidationResult> FailedValidations
        {
            get { return this._failedValidations; }
        }

        internal void AddFailedValidation(DistributionListValidationResult validationResult)
        {
            this._failedValidations.Add(validationResult);
        }
    }
}
