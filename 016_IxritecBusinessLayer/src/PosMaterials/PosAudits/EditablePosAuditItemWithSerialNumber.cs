/*
 * Audit item for materials tracked piece by piece by serial number. An item for an existing
 * material expects exactly one piece and takes its serial and tag numbers from that material, and
 * the setters then refuse changes. An item for a new product expects none, and its numbers can be
 * entered once Quantity is above zero. Validate gathers every failing rule instead of stopping at
 * the first.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public class EditablePosAuditItemWithSerialNumber : EditablePosAuditItem
    {
        private string _serialNumber;
        private string _tagNumber;

        internal EditablePosAuditItemWithSerialNumber(
            int posAuditItemInternalId,
            EditablePosAudit editablePosAudit,
            PosMaterialWithSerialNumber posMaterial)
            : base(posAuditItemInternalId, editablePosAudit, posMaterial, decimal.One)
        {
            _serialNumber = posMaterial.SerialNumber;
            _tagNumber = posMaterial.TagNumber;
        }

        /// <summary>
        /// New find: expected quantity 0, with no serial or tag number until they are set.
        /// </summary>
        internal EditablePosAuditItemWithSerialNumber(
            int posAuditItemInternalId, 
            EditablePosAudit editablePosAudit, 
            Product product)
            : base(posAuditItemInternalId, editablePosAudit, product, decimal.Zero)
        {
        }

        public override PosMaterialSerialNumberType PosMaterialSerialNumberType
        {
            [DebuggerStepThrough]
            get { return PosMaterialSerialNumberType.WithSerialNumber; }
        }

        public string SerialNumber
        {
            [DebuggerStepThrough]
            get { return _serialNumber; }
            set
            {
                // Setting is allowed only while the item counts as new, so for a new product
                // Quantity must be above zero first. For an existing material, whose expected
                // quantity is 1, the setter always throws.
                if (!IsItemNew())
                {
                    throw new InvalidOperationException();
                }
                _serialNumber = value;
            }
        }

        public string TagNumber
        {
            [DebuggerStepThrough]
            get { return _tagNumber; }
            set
            {
                if (!IsItemNew())
                {
                    throw new InvalidOperationException();
                }
                _tagNumber = value;
            }
        }

        public string ImageName { get; set; }

        public PosAuditItemWithSerialNumberValidation Validate()
        {
            PosAuditItemWithSerialNumberValidation result = new PosAuditItemWithSerialNumberValidation();
            // Whitespace-only counts as empty, so a new find whose serial number was never entered
            // fails here.
            if (string.IsNullOrWhiteSpace(SerialNumber))
            {
                result.AddFailedValidation(new PosAuditItemWithSerialNumberValidationResult(
                    PosAuditItemWithSerialNumberValidationFailure.SerialNumberHasNoValue));
            }
            // A reason is required only for a missing piece, that is, expected 1 and counted 0.
            if (IsItemMissing() && Reason == null)
            {
                result.AddFailedValidation(new PosAuditItemWithSerialNumberValidationResult(
                    PosAuditItemWithSerialNumberValidationFailure.ReasonHasNoValue));
            }
            if (FormAnswer != null && !FormAnswer.Validate().Result)
            {
                result.AddFailedValidation(new PosAuditItemWithSerialNumberValidationResult(
                    PosAuditItemWithSerialNumberValidationFailure.OneOrMoreFormQuestionValidationsFailed));
            }
            if (!IsFormAnswerValid())
            {
                result.AddFailedValidation(new PosAuditItemWithSerialNumberValidationResult(
                    PosAuditItemWithSerialNumberValidationFailure.InvalidFormAnswer));
            }
            return result;
        }
    }
}
