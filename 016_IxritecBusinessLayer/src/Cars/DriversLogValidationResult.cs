/*
 * An immutable pair of a severity and a failure identifier; it can only be created inside this
 * assembly.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Cars
{
    public class DriversLogValidationResult
    {
        internal DriversLogValidationResult(ValidationResultType type, DriversLogValidationFailure identification)
        {
            Type = type;
            Identification = identification;
        }

        public ValidationResultType Type { get; private set; }
        public DriversLogValidationFailure Identification { get; private set; }
    }
}
