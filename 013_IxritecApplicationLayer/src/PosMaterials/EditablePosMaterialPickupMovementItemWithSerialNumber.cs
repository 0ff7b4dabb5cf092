/*
 * Edits a pickup movement item that tracks one serial-numbered piece of material. Serial and tag
 * numbers are read-only views of the business item. The item's image is stored as a blob whose
 * name is kept on the business item. Validate checks the reason only when the creator marked it
 * mandatory. The base constructor always receives true for removal after revert, while the variant
 * without a serial number lets its caller decide.
 */
namespace Ixritec.ApplicationLayer.PosMaterials
{
    using System;
    using System.Threading.Tasks;

    using Codelists;

    using Core;

    using Infrastructure.Blobs;

    using NetworkStorageHashing;

    public class EditablePosMaterialPickupMovementItemWithSerialNumber : EditablePosMaterialPickupMovementItem
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItemWithSerialNumber _editablePosMaterialPickupMovementItemWithSerialNumber;
        private readonly bool _isReasonMandatory;
        /// <summary>
        /// Used only by SetImageAsync to upload a new photo.
        /// </summary>
        private readonly BlobUploader _blobUploader;

        internal EditablePosMaterialPickupMovementItemWithSerialNumber(
            BlobUploader blobUploader,
            Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItemWithSerialNumber editablePosMaterialPickupMovementItemWithSerialNumber,
            Func<EditablePosMaterialMovementItem, Task> removeAfterRevertChangesAsync,
            bool isReasonMandatory)
            : base(editablePosMaterialPickupMovementItemWithSerialNumber, true, removeAfterRevertChangesAsync)
        {
            _editablePosMaterialPickupMovementItemWithSerialNumber = editablePosMaterialPickupMovementItemWithSerialNumber;
            _isReasonMandatory = isReasonMandatory;
            _blobUploader = blobUploader;
        }

        public string SerialNumber
        {
            get
            {
                return _editablePosMaterialPickupMovementItemWithSerialNumber.SerialNumber;
            }
        }

        public string TagNumber
        {
            get
            {
                return _editablePosMaterialPickupMovementItemWithSerialNumber.TagNumber;
            }
        }

        /// <summary>
        /// Reads whatever image name the business item holds at the moment, so it reflects any
        /// earlier SetImageAsync change.
        /// </summary>
        public async Task<BlobFile> GetImageAsync()
        {
            return await BlobFile.LoadExistingFileAsync(_editablePosMaterialPickupMovementItemWithSerialNumber.ImageName, true);
        }

        public async Task<BlobFile> SetImageAsync(StandardizedPhoto photo)
        {
            BlobFile result = null;

            // The current image is loaded and wrapped so the incoming photo can be compared with
            // it and an unchanged photo is not uploaded again.
            var currentImage = await GetImageAsync();
            var currentPhoto = currentImage != null ? new StandardizedPhoto(currentImage.Data) : null;

            // There are three outcomes. A photo with data that differs from the current one is
            // uploaded as a high-definition jpeg and its blob name is stored. A null or empty
            // photo clears ImageName and returns null. A photo equal to the current one leaves
            // ImageName untouched and also returns null.
            if ((photo != null) && photo.HasData() && !photo.Equals(currentPhoto))
            {
                result = await BlobFile.CreateNewPhotoAsync(_blobUploader, photo, StandardizedPhotoResizingType.HighDefinition, "jpeg", NetworkStorageHash.ObjectType.Image, true);
                _editablePosMaterialPickupMovementItemWithSerialNumber.ImageName = result.Name;
            }
            else if ((photo == null) || !photo.HasData())
            {
                result = null;
                _editablePosMaterialPickupMovementItemWithSerialNumber.ImageName = null;
            }

            return result;
        }

        /// <summary>
        /// The result lists EmptyReason only when the reason is mandatory and unset; otherwise its
        /// list is empty.
        /// </summary>
        public ValidationResult<PickupMovementItemWithSerialNumberFailedValidation> Validate()
        {
            var failedValidations = new System.Collections.Generic.List<PickupMovementItemWithSerialNumberFailedValidation>();

            if (_isReasonMandatory && (Reason == null))
            {
                failedValidations.Add(PickupMovementItemWithSerialNumberFailedValidation.EmptyReason);
            }

            return new ValidationResult<PickupMovementItemWithSerialNumberFailedValidation>(failedValidations);
        }
    }

    public enum PickupMovementItemWithSerialNumberFailedValidation
    {
        EmptyReason = 0
    }
}
