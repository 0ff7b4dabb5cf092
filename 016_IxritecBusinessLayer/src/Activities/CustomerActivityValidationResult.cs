/*
 * Pairs one validation failure with its result type; Result in CustomerActivityValidation treats
 * only the Error type as failing.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Activities
{
    public class CustomerActivityValidationResult
    {
        public CustomerActivityValidationResult(ValidationResultType type, CustomerActivityValidationFailure identification)
        {
            Type = type;
            Identification = identification;
        }

        public ValidationResultType Type { get; internal set; }

        public CustomerActivityValidationFailure Identification { get; internal set; }
    }
}
