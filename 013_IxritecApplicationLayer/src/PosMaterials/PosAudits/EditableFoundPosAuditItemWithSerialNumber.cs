/*
 * Handles a found audit entry for a single serial-numbered piece of material. The constructor pins
 * the quantity to 1. The extra fields are gated only by the constructor flag, because
 * CanEditAdditionalFields always returns true. An optional photo is kept through the business
 * item's ImageName. Validation checks only the attached form answers.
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
    public class EditableFoundPosAuditItemWithSerialNumber : EditableFoundPosAuditItem
    {
        private readonly BlPosAudits.EditablePosAuditItemWithSerialNumber _editablePosAuditItemWithSerialNumber;
        private readonly BlobUploader _blobUploader;

        #region Constructors

        internal EditableFoundPosAuditItemWithSerialNumber(BlobUploader blobUploader,
            BlPosAudits.EditablePosAuditItemWithSerialNumber editablePosAuditItemWithSerialNumber,
            bool canEditAdditionFields,
            PosMaterialWithSerialNumber posMaterial,
            Func<EditablePosAuditItem, Task> removeAfterRevertChangesAsync,
            Func<EditablePosAuditItem, Task> itemSavedAsync): base(editablePosAuditItemWithSerialNumber, canEditAdditionFields, posMaterial, removeAfterRevertChangesAsync, itemSavedAsync)
        {
            _editablePosAuditItemWithSerialNumber = editablePosAuditItemWithSerialNumber;
            // A serial-numbered piece counts as exactly one unit, so any quantity already on the
            // business item is replaced at construction.
            _editablePosAuditItemWithSerialNumber.Quantity = 1;
            _blobUploader = blobUploader;
        }

        #endregion Constructors

        #region Properties

        public string SerialNumber => _editablePosAuditItemWithSerialNumber.SerialNumber;

        public string TagNumber => _editablePosAuditItemWithSerialNumber.TagNumber;

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Looks up the blob named by the business item's current ImageName; what comes back for an
        /// empty name depends on BlobFile.
        /// </summary>
        public async Task<BlobFile> GetImageAsync()
        {
            return await BlobFile.LoadExistingFileAsync(_editablePosAuditItemWithSerialNumber.ImageName);
        }

        /// <summary>
        /// Has three outcomes. A non-empty photo that differs from the stored one is uploaded in
        /// high definition, its blob name is recorded, and the new blob is returned. A null or
        /// empty photo clears ImageName and returns null. A photo equal to the stored one changes
        /// nothing and also returns null, so a null result does not always mean the image was
        /// removed.
        /// </summary>
        public async Task<BlobFile> SetImageAsync(StandardizedPhoto photo)
        {
            BlobFile blobFile = null;

            BlobFile existingbloBlobFile = await GetImageAsync();
            // Wraps the stored bytes so the new photo can be compared with
            // StandardizedPhoto.Equals instead of by reference.
            StandardizedPhoto existingPhoto = existingbloBlobFile == null ? null : new StandardizedPhoto(existingbloBlobFile.Data);

            if (photo != null && photo.HasData() && !photo.Equals(existingPhoto))
            {
                blobFile = await BlobFile.CreateNewPhotoAsync(_blobUploader, photo, StandardizedPhotoResizingType.HighDefinition);
                _editablePosAuditItemWithSerialNumber.ImageName = blobFile.Name;
            }
            else
            {
                if (photo == null || !photo.HasData())
                {
                    blobFile = null;
                    _editablePosAuditItemWithSerialNumber.ImageName = null;
                }
            }

            return blobFile;
        }

        public async Task<ValidationResult<FoundPosAuditItemWithSerialNumberFailedValidation>> ValidateAsync()
        {
            List<FoundPosAuditItemWithSerialNumberFailedValidation> failedValidations = new List<FoundPosAuditItemWithSerialNumberFailedValidation>();

            // Without a form answer this adds nothing, so the result can be empty.
            if (base.FormAnswer != null && await base.FormAnswer.GetValidationStatusAsync() == EditableFormAnswerValidationStatus.OneOrMoreErrorValidationsFailed)
                failedValidations.Add(FoundPosAuditItemWithSerialNumberFailedValidation.OneOrMoreFormQuestionValidationsFailed);

            return new ValidationResult<FoundPosAuditItemWithSerialNumberFailedValidation>(failedValidations);
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Serial-numbered found items put no quantity condition on the extra fields.
        /// </summary>
        protected override bool CanEditAdditionalFields()
        {
            return true;
        }

        #endregion Protected Methods
    }
}
