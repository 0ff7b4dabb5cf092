/*
 * Audit item for materials counted by quantity rather than by serial number. An existing material
 * sets the expected quantity from its stored Quantity and a new product sets it to zero. Validate
 * applies the reason and form-answer rules without any serial-number check.
 */
using System.Diagnostics;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public class EditablePosAuditItemWithoutSerialNumber : EditablePosAuditItem
    {
        internal EditablePosAuditItemWithoutSerialNumber(
            int posAuditItemInternalId,
            EditablePosAudit editablePosAudit,
            PosMaterialWithoutSerialNumber posMaterial)
            : base(posAuditItemInternalId, editablePosAudit, posMaterial, posMaterial.Quantity)
        {
        }

        internal EditablePosAuditItemWithoutSerialNumber(
            int posAuditItemInternalId,
            EditablePosAudit editablePosAudit,
            Product product)
            : base(posAuditItemInternalId, editablePosAudit, product, decimal.Zero)
        {
        }

        public override PosMaterialSerialNumberType PosMaterialSerialNumberType
        {
            [DebuggerStepThrough]
            get { return PosMaterialSerialNumberType.WithoutSerialNumber; }
        }

        /// <summary>
        /// Failures are collected rather than stopping early, so a missing item with no reason and
        /// an answer to the wrong form reports both.
        /// </summary>
        public PosAuditItemWithoutSerialNumberValidation Validate()
        {
            PosAuditItemWithoutSerialNumberValidation result = new PosAuditItemWithoutSerialNumberValidation();
            // A reason is needed only when the item is missing, for example expected 4 and counted
            // 0.
            if (IsItemMissing() && Reason == null)
            {
                result.AddFailedValidation(new PosAuditItemWithoutSerialNumberValidationResult(
                    PosAuditItemWithoutSerialNumberValidationFailure.ReasonHasNoValue));
            }
            if (FormAnswer != null && !FormAnswer.Validate().Result)
            {
                result.AddFailedValidation(new PosAuditItemWithoutSerialNumberValidationResult(
                    PosAuditItemWithoutSerialNumberValidationFailure.OneOrMoreFormQuestionValidationsFailed));
            }
            if (!IsFormAnswerValid())
            {
                result.AddFailedValidation(new PosAuditItemWithoutSerialNumberValidationResult(
                    PosAuditItemWithoutSerialNumberValidationFailure.InvalidFormAnswer));
            }
            return result;
        }
    }
}
