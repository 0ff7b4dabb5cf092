/*
 * Validation result for settling a commitment: Result is true when no item has the Error type, so
 * a list of warnings alone or an empty list passes.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Budgets
{
    public class CommitmentSettlementValidation : ValidationResult<ValidationItem<CommitmentSettlementValidationFailure>>
    {
        internal CommitmentSettlementValidation(IEnumerable<ValidationItem<CommitmentSettlementValidationFailure>> failedValidations) : base(failedValidations)
        {
        }

        public override bool Result
        {
            get { return _failedValidations.All(x => x.Type != ValidationResultType.Error); }
        }
    }
}
