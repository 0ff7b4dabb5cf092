/*
 * Handles a missing audit entry for a single serial-numbered piece. The constructor fixes the
 * counted quantity at 0 and always passes true and false for isNew and hideFormAnswer. Validation
 * requires a reason in every case and also checks the form answers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BlPosAudits = Ixritec.BusinessLayer.PosMaterials.PosAudits;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Forms.Data;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class EditableMissingPosAuditItemWithSerialNumber : EditableMissingPosAuditItem
    {
        private readonly BlPosAudits.EditablePosAuditItemWithSerialNumber _editablePosAuditItemWithSerialNumber;

        #region Constructors

        internal EditableMissingPosAuditItemWithSerialNumber(
            BlPosAudits.EditablePosAuditItemWithSerialNumber editablePosAuditItemWithSerialNumber,
            PosMaterialWithSerialNumber posMaterial,
            Func<EditablePosAuditItem, Task> removeAfterRevertChangesAsync,
            Func<EditablePosAuditItem, Task> itemSavedAsync) :
            base(editablePosAuditItemWithSerialNumber, posMaterial, removeAfterRevertChangesAsync, itemSavedAsync, true, false)
        {
            _editablePosAuditItemWithSerialNumber = editablePosAuditItemWithSerialNumber;
            // A missing serial-numbered piece was not counted at all, so any quantity already on
            // the business item is replaced by 0.
            _editablePosAuditItemWithSerialNumber.Quantity = 0;
        }

        #endregion Constructors

        #region Properties

        public string SerialNumber => _editablePosAuditItemWithSerialNumber.SerialNumber;

        public string TagNumber => _editablePosAuditItemWithSerialNumber.TagNumber;

        /// <summary>
        /// Unlike the found quantity item, the reason is mandatory here without any quantity
        /// condition.
        /// </summary>
        public async Task<ValidationResult<MissingPosAuditItemWithSerialNumberFailedValidation>> ValidateAsync()
        {
            List<MissingPosAuditItemWithSerialNumberFailedValidation> failedValidations = new List<MissingPosAuditItemWithSerialNumberFailedValidation>();

            if (Reason == null)
                failedValidations.Add(MissingPosAuditItemWithSerialNumberFailedValidation.EmptyReason);

            // When there is no form answer, only the reason check can fail.
            if (base.FormAnswer != null && await base.FormAnswer.GetValidationStatusAsync() == EditableFormAnswerValidationStatus.OneOrMoreErrorValidationsFailed)
                failedValidations.Add(MissingPosAuditItemWithSerialNumberFailedValidation.OneOrMoreFormQuestionValidationsFailed);

            return new ValidationResult<MissingPosAuditItemWithSerialNumberFailedValidation>(failedValidations);
        }

        #endregion Properties
    }
}
