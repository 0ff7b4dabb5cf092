/*
 * Collects the failures found while validating an audit item that has a serial number. Result is
 * true when no collected failure has type Error. Because every
 * PosAuditItemWithSerialNumberValidationResult reports Error, Result is true exactly when no
 * failure was added, so an empty list counts as valid.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public class PosAuditItemWithSerialNumberValidation
    {
        internal PosAuditItemWithSerialNumberValidation()
        {
            _failedValidations = new List<PosAuditItemWithSerialNumberValidationResult>();
        }

        public bool Result => FailedValidations.All(x => x.Type != ValidationResultType.Error);
        public IEnumerable<PosAuditItemWithSerialNumberValidationResult> FailedValidations => _failedValidations;
        private readonly List<PosAuditItemWithSerialNumberValidationResult> _failedValidations;

        /// <summary>
        /// Internal, so only code in this assembly can record a failure.
        /// </summary>
        internal void AddFailedValidation(PosAuditItemWithSerialNumberValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
    }

    public class PosAuditItemWithSerialNumberValidationResult
    {
        internal PosAuditItemWithSerialNumberValidationResult(PosAuditItemWithSerialNumberValidationFailure identification)
        {
            _identification = identification;
        }

        /// <summary>
        /// Fixed to Error, so each added result makes Result false.
        /// </summary>
        public ValidationResultType Type => ValidationResultType.Error;
        public PosAuditItemWithSerialNumberValidationFailure Identification => _identification;
        private readonly PosAuditItemWithSerialNumberValidationFailure _identification;
    }
}
