/*
 * Handles an audit entry for unexpected material counted by quantity. The public Quantity is the
 * surplus over the expected quantity, while writes store a raw count and are allowed only for
 * items created with isNew. Validation requires a positive surplus and checks the form answers. An
 * internal link to the matching found item can be set by other code.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BlPosAudits = Ixritec.BusinessLayer.PosMaterials.PosAudits;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Forms.Data;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class EditableNewPosAuditItemWithoutSerialNumber : EditableNewPosAuditItem
    {
        private readonly BlPosAudits.EditablePosAuditItemWithoutSerialNumber _editablePosAuditItemWithoutSerialNumber;
        /// <summary>
        /// Kept to gate the Quantity setter; the same value also goes to the base class.
        /// </summary>
        private readonly bool _isNew;

        #region Constructors

        internal EditableNewPosAuditItemWithoutSerialNumber(
            BlPosAudits.EditablePosAuditItemWithoutSerialNumber editablePosAuditItemWithoutSerialNumber,
            bool canEditAdditionFields,
            Product product,
            Func<EditablePosAuditItem, Task> removeAfterRevertChangesAsync,
            Func<EditablePosAuditItem, Task> itemSavedAsync,
            bool isNew, bool hideFormAnswer) :
            base(editablePosAuditItemWithoutSerialNumber, canEditAdditionFields, product, removeAfterRevertChangesAsync, itemSavedAsync, isNew, hideFormAnswer)
        {
            _editablePosAuditItemWithoutSerialNumber = editablePosAuditItemWithoutSerialNumber;
            _isNew = isNew;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Settable link to the found entry for the same product; this class only holds it.
        /// </summary>
        internal EditableFoundPosAuditItemWithoutSerialNumber RefFoundItem { get; set; }

        public decimal Quantity
        {
            // Reads as the counted quantity minus the expected one: counted 7 and expected 4 gives
            // 3.
            get { return _editablePosAuditItemWithoutSerialNumber.Quantity - _editablePosAuditItemWithoutSerialNumber.ExpectedQuantity; }
            set
            {
                if (!_isNew)
                    throw new InvalidOperationException();

                // Stores the value as the counted quantity without adding the expected one. With
                // expected 2, setting 3 reads back as 1.
                _editablePosAuditItemWithoutSerialNumber.Quantity = value;
            }
        }

        public async Task<ValidationResult<NewPosAuditItemWithoutSerialNumberFailedValidation>> ValidateAsync()
        {
            List<NewPosAuditItemWithoutSerialNumberFailedValidation> failedValidations = new List<NewPosAuditItemWithoutSerialNumberFailedValidation>();

            // Zero or a negative surplus fails. Counted 2 against expected 2 gives 0, which fails,
            // and counted 1 against expected 2 gives -1, which also fails.
            if (Quantity <= 0)
                failedValidations.Add(NewPosAuditItemWithoutSerialNumberFailedValidation.EmptyQuantity);

            if (base.FormAnswer != null && await base.FormAnswer.GetValidationStatusAsync() == EditableFormAnswerValidationStatus.OneOrMoreErrorValidationsFailed)
                failedValidations.Add(NewPosAuditItemWithoutSerialNumberFailedValidation.OneOrMoreFormQuestionValidationsFailed);

            return new ValidationResult<NewPosAuditItemWithoutSerialNumberFailedValidation>(failedValidations);
        }

        #endregion Properties
    }
}
