/*
 * Pairs a severity from ValidationResultType with the failure it reports; because the constructor
 * and setters are internal, it is created only inside the business layer.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.DistributionLists
{
    public class DistributionListValidationResult
    {
        internal DistributionListValidationResult(ValidationResultType type,
                                                  DistributionListValidationFailure identification)
        {
            this.Type = type;
            this.Identification = identification;
        }

        public ValidationResultType Type { get; internal set; }
        public DistributionListValidationFailure Identification { get; internal set; }
    }
}
