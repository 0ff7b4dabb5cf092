/*
 * Collects the failures found while validating an audit item without a serial number. Result is
 * true when no collected failure has type Error. Since every
 * PosAuditItemWithoutSerialNumberValidationResult reports Error, any recorded failure makes Result
 * false, and only an empty list yields true.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public class PosAuditItemWithoutSerialNumberValidation
    {
        internal PosAuditItemWithoutSerialNumberValidation()
        {
            _failedValidations = new List<PosAuditItemWithoutSerialNumberValidationResult>();
        }

        public bool Result => FailedValidations.All(x => x.Type != ValidationResultType.Error);
        public IEnumerable<PosAuditItemWithoutSerialNumberValidationResult> FailedValidations => _failedValidations;
        private readonly List<PosAuditItemWithoutSerialNumberValidationResult> _failedValidations;

        /// <summary>
        /// Internal, so failures can only be recorded from within this assembly.
        /// </summary>
        internal void AddFailedValidation(PosAuditItemWithoutSerialNumberValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
    }

    public class PosAuditItemWithoutSerialNumberValidationResult
    {
        internal PosAuditItemWithoutSerialNumberValidationResult(PosAuditItemWithoutSerialNumberValidationFailure identification)
        {
            _identification = identification;
        }

        /// <summary>
        /// Constant Error, so a single added result turns Result false.
        /// </summary>
        public ValidationResultType Type => ValidationResultType.Error;
        public PosAuditItemWithoutSerialNumberValidationFailure Identification => _identification;
        private readonly PosAuditItemWithoutSerialNumberValidationFailure _identification;
    }
}
