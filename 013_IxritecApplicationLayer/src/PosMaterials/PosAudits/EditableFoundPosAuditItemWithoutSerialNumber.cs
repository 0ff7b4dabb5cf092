/*
 * Handles a found audit entry counted by quantity against an expected quantity. Two derived states
 * depend on the found count: under expected, a reason is required; over expected, the codelists,
 * reserved fields and note become editable. At exactly the expected count, neither applies. The
 * FoundQuantity setter raises a change event for each state when it flips. Validation combines the
 * reason, a positive-quantity check and the form answers. Internal links to a matching missing
 * item and new item can be set by other code.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BlPosAudits = Ixritec.BusinessLayer.PosMaterials.PosAudits;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Forms.Data;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class EditableFoundPosAuditItemWithoutSerialNumber : EditableFoundPosAuditItem
    {
        private readonly BlPosAudits.EditablePosAuditItemWithoutSerialNumber _editablePosAuditItemWithoutSerialNumber;

        #region Constructors

        internal EditableFoundPosAuditItemWithoutSerialNumber(
            BlPosAudits.EditablePosAuditItemWithoutSerialNumber editablePosAuditItemWithoutSerialNumber,
            bool canEditAdditionFields,
            PosMaterialWithoutSerialNumber posMaterial,
            Func<EditablePosAuditItem, Task> removeAfterRevertChangesAsync,
            Func<EditablePosAuditItem, Task> itemSavedAsync): base(editablePosAuditItemWithoutSerialNumber, canEditAdditionFields, posMaterial, removeAfterRevertChangesAsync, itemSavedAsync)
        {
            _editablePosAuditItemWithoutSerialNumber = editablePosAuditItemWithoutSerialNumber;
        }

        #endregion Constructors

        #region Event Delegates

        /// <summary>
        /// Raised from the FoundQuantity setter after the new value is stored, so handlers already
        /// see the new IsReasonMandatory.
        /// </summary>
        public event EventHandler IsReasonMandatoryChanged;

        /// <summary>
        /// Raised when the over-expected state flips, which is when CanEditAdditionalFields
        /// changes.
        /// </summary>
        public event EventHandler CanEditCodelistsReservedFieldsAndNoteChanged;

        /// <summary>
        /// Settable links to the matching missing and new entries for the same material; this class
        /// only holds them.
        /// </summary>
        internal EditableMissingPosAuditItemWithoutSerialNumber RefMissingItem { get; set; }

        internal EditableNewPosAuditItemWithoutSerialNumber RefNewItem { get; set; }

        #endregion Event Delegates

        #region Properties

        /// <summary>
        /// Expected 4 and found 3 requires a reason; found 4 or more does not.
        /// </summary>
        public bool IsReasonMandatory => FoundQuantity < TotalQuantity;

        public decimal TotalQuantity => _editablePosAuditItemWithoutSerialNumber.ExpectedQuantity;

        public decimal FoundQuantity
        {
            get { return _editablePosAuditItemWithoutSerialNumber.Quantity; }
            set
            {
                // Compares the found-under-expected and found-over-expected states before and after
                // the write. Each event fires only when its own state flips: with expected 4, going
                // from 3 to 5 fires both, but going from 5 to 6 fires neither.
                bool wasReasonMandatory = IsReasonMandatory;
                // Holds the over-expected state, the same test as CanEditAdditionalFields, taken
                // before the write.
                bool isReasonMandatory = FoundQuantity > TotalQuantity;
                _editablePosAuditItemWithoutSerialNumber.Quantity = value;
                bool isReasonMandatory2 = FoundQuantity > TotalQuantity;

                if (wasReasonMandatory != IsReasonMandatory)
                    OnIsReasonMandatoryChanged();

                if (isReasonMandatory != isReasonMandatory2)
                {
                    OnCanEditCodelistsReservedFieldsAndNoteChanged();
                }
            }
        }

        /// <summary>
        /// Unlike the guarded extra fields, the reason can always be set, whatever the quantities
        /// are.
        /// </summary>
        public Codelists.CodelistItem Reason
        {
            get
            {
                if (_editablePosAuditItemWithoutSerialNumber.Reason == null)
                    return null;

                return new Codelists.CodelistItem(_editablePosAuditItemWithoutSerialNumber.Reason);
            }
            set
            {
                _editablePosAuditItemWithoutSerialNumber.Reason = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Checks are independent and can all fail together. With expected 4, found 0 and no
        /// reason, the result holds both EmptyReason and EmptyFoundQuantity.
        /// </summary>
        public async Task<ValidationResult<FoundPosAuditItemWithoutSerialNumberFailedValidation>> ValidateAsync()
        {
            List<FoundPosAuditItemWithoutSerialNumberFailedValidation> failedValidations = new List<FoundPosAuditItemWithoutSerialNumberFailedValidation>();

            if (FoundQuantity < TotalQuantity && Reason == null)
                failedValidations.Add(FoundPosAuditItemWithoutSerialNumberFailedValidation.EmptyReason);

            // Zero and negative counts both fail, since a found entry needs at least one unit.
            if (FoundQuantity <= 0)
                failedValidations.Add(FoundPosAuditItemWithoutSerialNumberFailedValidation.EmptyFoundQuantity);

            if (base.FormAnswer != null && await base.FormAnswer.GetValidationStatusAsync() == EditableFormAnswerValidationStatus.OneOrMoreErrorValidationsFailed)
                failedValidations.Add(FoundPosAuditItemWithoutSerialNumberFailedValidation.OneOrMoreFormQuestionValidationsFailed);

            return new ValidationResult<FoundPosAuditItemWithoutSerialNumberFailedValidation>(failedValidations);
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Strictly greater than expected: with expected 4, found 5 unlocks the extra fields and
        /// found 4 does not.
        /// </summary>
        protected override bool CanEditAdditionalFields()
        {
            return FoundQuantity > TotalQuantity;
        }

        /// <summary>
        /// The null-conditional call means raising with no subscribers does nothing.
        /// </summary>
        protected virtual void OnIsReasonMandatoryChanged()
        {
            IsReasonMandatoryChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnCanEditCodelistsReservedFieldsAndNoteChanged()
        {
            CanEditCodelistsReservedFieldsAndNoteChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion Protected Methods
    }
}
