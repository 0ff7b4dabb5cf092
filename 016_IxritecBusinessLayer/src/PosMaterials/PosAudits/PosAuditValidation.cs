/*
 * Gathers the failures of a whole-audit validation, and AddFailedValidation is internal, so only
 * this assembly records them. Result is true when none has type Error. Since every
 * PosAuditValidationResult reports Error, any recorded failure makes Result false, while an empty
 * list yields true.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public class PosAuditValidation
    {
        internal PosAuditValidation()
        {
            _failedValidations = new List<PosAuditValidationResult>();
        }

        public bool Result => FailedValidations.All(x => x.Type != ValidationResultType.Error);
        public IEnumerable<PosAuditValidationResult> FailedValidations => _failedValidations;
        private readonly List<PosAuditValidationResult> _failedValidations;

        internal void AddFailedValidation(PosAuditValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
    }

    public class PosAuditValidationResult
    {
        internal PosAuditValidationResult(PosAuditValidationFailure identification)
        {
            _identification = identification;
        }

        public ValidationResultType Type => ValidationResultType.Error;
        public PosAuditValidationFailure Identification => _identification;
        private readonly PosAuditValidationFailure _identification;
    }
}
