/*
 * Immutable pairing of a severity with the kind of personal distribution list validation failure
 * it reports.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Messages
{
    public class PersonalDistributionListValidationResult
    {
        private readonly ValidationResultType _type;
        private readonly PersonalDistributionListValidationFailure _distributionListValidationFailure;

        internal PersonalDistributionListValidationResult(ValidationResultType type, PersonalDistributionListValidationFailure failure)
        {
            _type = type;
            _distributionListValidationFailure = failure;
        }

        public ValidationResultType Type
        {
            get { return this._type; }
        }

        public PersonalDistributionListValidationFailure Identification 
        {
            get { return this._distributionListValidationFailure; }
        }
    }
}
