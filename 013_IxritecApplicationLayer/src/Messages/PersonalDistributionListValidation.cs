/*
 * Wraps the failures returned by PersonalDistributionList.ValidateAsync and summarises them.
 * Result is true when no failure has Error severity, and WarningCount counts the warnings. The
 * sequence is re-enumerated on each property read.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Messages
{
    public class PersonalDistributionListValidation
    {
        private readonly IEnumerable<PersonalDistributionListValidationResult> _failedValidations;

        internal PersonalDistributionListValidation(IEnumerable<PersonalDistributionListValidationResult> failedValidations)
        {
            _failedValidations = failedValidations;
        }

        public bool Result
        {
            get
            {
                // An empty set of failures gives true, so a list with no reported problems passes.
                return _failedValidations.All(x => x.Type != ValidationResultType.Error);
            }
        }

        public int WarningCount
        {
            get
            {
                // ValidateAsync creates only Error results, so validations from it always report
                // zero warnings.
                return _failedValidations.Count(x => x.Type == ValidationResultType.Warning);
            }
        }

        public IEnumerable<PersonalDistributionListValidationResult> FailedValidations
        {
            get { return this._failedValidations; }
        }
    }
}
