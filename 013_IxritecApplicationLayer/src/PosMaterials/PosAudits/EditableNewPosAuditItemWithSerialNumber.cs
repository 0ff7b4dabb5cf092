/*
 * Wraps a serial-numbered audit item that is being added, and keeps its quantity at one. Serial
 * number, tag number and image name are read from and written straight to the wrapped item. The
 * photo is uploaded through a blob uploader, and only its name is stored on the item. Validation
 * gathers three checks into one result: a duplicate check supplied by the owner, a check for an
 * empty serial number, and the status of the form answer. Disposal releases the duplicate-check
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Forms.Data;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;
using Ixritec.NetworkStorageHashing;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class EditableNewPosAuditItemWithSerialNumber : EditableNewPosAuditItem
    {
        #region Fields

        private readonly EditablePosAuditItemWithSerialNumber _editablePosAuditItemWithSerialNumber;
        /// <summary>
        /// Not readonly because DisposeItem clears it. ValidateAsync calls it with this item, and a
        /// true result marks a duplicate serial number.
        /// </summary>
        private Func<EditableNewPosAuditItemWithSerialNumber, bool> _checkDuplicateSerialNumber;
        private readonly BlobUploader _blobUploader;

        #endregion

        #region Constructors

        internal EditableNewPosAuditItemWithSerialNumber(
            BlobUploader blobUploader,
            EditablePosAuditItemWithSerialNumber editablePosAuditItemWithSerialNumber,
            bool canEditAdditionFields,
            Product product,
            Func<EditablePosAuditItem, Task> removeAfterRevertChangesAsync,
            Func<EditableNewPosAuditItemWithSerialNumber, bool> checkDuplicateSerialNumber,
            Func<EditablePosAuditItem, Task> itemSavedAsync)
            : base(
                editablePosAuditItemWithSerialNumber,
                canEditAdditionFields,
                product,
                removeAfterRevertChangesAsync,
                itemSavedAsync,
                true,
                false)
        {
            _editablePosAuditItemWithSerialNumber = editablePosAuditItemWithSerialNumber;
            _checkDuplicateSerialNumber = checkDuplicateSerialNumber;

            // The quantity is set to 1 here, and nothing in this class changes it afterwards.
            editablePosAuditItemWithSerialNumber.Quantity = 1;

            _blobUploader = blobUploader;
        }

        #endregion

        #region Properties

        public string SerialNumber
        {
            get => _editablePosAuditItemWithSerialNumber.SerialNumber;
            set => _editablePosAuditItemWithSerialNumber.SerialNumber = value;
        }

        public string TagNumber
        {
            get => _editablePosAuditItemWithSerialNumber.TagNumber;
            set => _editablePosAuditItemWithSerialNumber.TagNumber = value;
        }

        #endregion

        #region Methods

        public async Task<BlobFile> GetImageAsync()
        {
            // The result may be null, and SetImageAsync checks for that before comparing photos.
            return await BlobFile.LoadExistingFileAsync(_editablePosAuditItemWithSerialNumber.ImageName, true);
        }

        /// <summary>
        /// There are three cases. A photo with data that differs from the stored one is uploaded,
        /// its name is recorded, and the new file is returned. A null or empty photo clears
        /// ImageName and returns null. A photo equal to the stored one leaves ImageName unchanged
        /// and also returns null, so a null result does not always mean the image was cleared.
        /// </summary>
        public async Task<BlobFile> SetImageAsync(StandardizedPhoto photo)
        {
            BlobFile newPhoto = null;

            BlobFile oldPhoto = await GetImageAsync();
            // The stored file is wrapped as a StandardizedPhoto so that Equals can compare it with
            // the incoming photo.
            StandardizedPhoto oldStandardizedPhoto = oldPhoto != null ? new StandardizedPhoto(oldPhoto.Data) : null;

            if (photo != null && photo.HasData() && !photo.Equals(oldStandardizedPhoto))
            {
                newPhoto = await BlobFile.CreateNewPhotoAsync(
                    _blobUploader,
                    photo,
                    StandardizedPhotoResizingType.HighDefinition,
                    "jpeg",
                    NetworkStorageHash.ObjectType.PosAuditItemPhoto,
                    true);
                // Only the blob name is kept on the item.
                _editablePosAuditItemWithSerialNumber.ImageName = newPhoto.Name;
            }
            else if (photo == null || !photo.HasData())
            {
                newPhoto = null;
                _editablePosAuditItemWithSerialNumber.ImageName = null;
            }

            return newPhoto;
        }

        /// <summary>
        /// Every check runs, so one call can report several failures at once, such as a duplicate
        /// that also has an empty serial number.
        /// </summary>
        public async Task<ValidationResult<NewPosAuditItemWithSerialNumberFailedValidation>> ValidateAsync()
        {
            List<NewPosAuditItemWithSerialNumberFailedValidation> failedValidations =
                new List<NewPosAuditItemWithSerialNumberFailedValidation>();

            if (_checkDuplicateSerialNumber(this))
            {
                failedValidations.Add(NewPosAuditItemWithSerialNumberFailedValidation.AlreadyAddItemWithSerialNumber);
            }

            if (string.IsNullOrEmpty(SerialNumber))
            {
                failedValidations.Add(NewPosAuditItemWithSerialNumberFailedValidation.EmptySerialNumber);
            }

            // A null FormAnswer adds no failure. Only the OneOrMoreErrorValidationsFailed status
            // counts, and any other status passes.
            bool oneOrMoreFormQuestionValidationsFailed = FormAnswer != null &&
                                                          await FormAnswer.GetValidationStatusAsync(false) ==
                                                          EditableFormAnswerValidationStatus
                                                              .OneOrMoreErrorValidationsFailed;
            if (oneOrMoreFormQuestionValidationsFailed)
            {
                failedValidations.Add(NewPosAuditItemWithSerialNumberFailedValidation
                    .OneOrMoreFormQuestionValidationsFailed);
            }

            return new ValidationResult<NewPosAuditItemWithSerialNumberFailedValidation>(failedValidations);
        }

        protected override void DisposeItem()
        {
            base.DisposeItem();
            // After this, ValidateAsync can no longer invoke the duplicate check, so it must not
            // be called on a disposed item.
            _checkDuplicateSerialNumber = null;
        }

        #endregion
    }
}
