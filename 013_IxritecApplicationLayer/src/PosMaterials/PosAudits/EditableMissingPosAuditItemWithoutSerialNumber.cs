/*
 * Handles a missing audit entry counted by quantity. It reports the expected total and the
 * shortfall, both read live from the business item. Validation requires a reason and checks the
 * form answers. An internal link to the matching found item can be set by other code.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BlPosAudits = Ixritec.BusinessLayer.PosMaterials.PosAudits;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Forms.Data;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class EditableMissingPosAuditItemWithoutSerialNumber : EditableMissingPosAuditItem
    {
        private readonly BlPosAudits.EditablePosAuditItemWithoutSerialNumber _editablePosAuditItemWithoutSerialNumber;

        #region Constructors

        internal EditableMissingPosAuditItemWithoutSerialNumber(
            BlPosAudits.EditablePosAuditItemWithoutSerialNumber editablePosAuditItemWithoutSerialNumber,
            PosMaterialWithoutSerialNumber posMaterial,
            Func<EditablePosAuditItem, Task> removeAfterRevertChangesAsync,
            Func<EditablePosAuditItem, Task> itemSavedAsync,
            bool isNew, bool hideFormAnswer) :
            base(editablePosAuditItemWithoutSerialNumber, posMaterial, removeAfterRevertChangesAsync, itemSavedAsync, isNew, hideFormAnswer)
        {
            _editablePosAuditItemWithoutSerialNumber = editablePosAuditItemWithoutSerialNumber;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Settable link to the found entry for the same material; this class only holds it.
        /// </summary>
        internal EditableFoundPosAuditItemWithoutSerialNumber RefFoundItem { get; set; }

        public decimal TotalQuantity => _editablePosAuditItemWithoutSerialNumber.ExpectedQuantity;

        /// <summary>
        /// Recomputed on each read: expected 5 and counted 3 gives 2. If the count goes above
        /// expected, for example 5 and 7, the result is -2.
        /// </summary>
        public decimal MissingQuantity => _editablePosAuditItemWithoutSerialNumber.ExpectedQuantity - _editablePosAuditItemWithoutSerialNumber.Quantity;

        public async Task<ValidationResult<MissingPosAuditItemWithoutSerialNumberFailedValidation>> ValidateAsync()
        {
            List<MissingPosAuditItemWithoutSerialNumberFailedValidation> failedValidations = new List<MissingPosAuditItemWithoutSerialNumberFailedValidation>();

            // The reason is required whatever MissingQuantity is, zero included.
            if (Reason == null)
                failedValidations.Add(MissingPosAuditItemWithoutSerialNumberFailedValidation.EmptyReason);

            if (base.FormAnswer != null && await base.FormAnswer.GetValidationStatusAsync() == EditableFormAnswerValidationStatus.OneOrMoreErrorValidationsFailed)
                failedValidations.Add(MissingPosAuditItemWithoutSerialNumberFailedValidation.OneOrMoreFormQuestionValidationsFailed);

            return new ValidationResult<MissingPosAuditItemWithoutSerialNumberFailedValidation>(failedValidations);
        }

        #endregion Properties
    }
}
