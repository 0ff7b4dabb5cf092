/*
 * Wraps a delivery item that carries its own serial and tag number, adding validation and an item
 * photo on top of the shared wrapper. The duplicate serial check is delegated to a callback
 * supplied by the creator. Photos are uploaded through the given BlobUploader and linked by
 * storing the resulting blob name on the business item. Such items always start as removable on
 * revert, and since no property snapshot is kept, a revert after a save changes nothing here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.NetworkStorageHashing;


#nullable enable

namespace Ixritec.ApplicationLayer.PosMaterials {
    public class EditablePosMaterialDeliveryMovementItemWithSerialNumber : EditablePosMaterialDeliveryMovementItem {
        private readonly Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovementItemWithSerialNumber _editablePosMaterialDeliveryMovementItemWithSerialNumber;
        private Func<string, int, int, bool>? _checkDuplicateSerialNumber;
        private readonly BlobUploader _blobUploader;

        /// <summary>
        /// Passes true to the base so an unsaved item is removed, not restored, when changes are
        /// reverted.
        /// </summary>
        internal EditablePosMaterialDeliveryMovementItemWithSerialNumber(BlobUploader blobUploader, Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovementItemWithSerialNumber editablePosMaterialDeliveryMovementItemWithSerialNumber, Func<string, int, int, bool>? checkDuplicateSerialNumber, System.Func<EditablePosMaterialMovementItem, Task> removeAfterRevertChangesAsync) : base(editablePosMaterialDeliveryMovementItemWithSerialNumber, true, removeAfterRevertChangesAsync) {
            _editablePosMaterialDeliveryMovementItemWithSerialNumber = editablePosMaterialDeliveryMovementItemWithSerialNumber;
            _checkDuplicateSerialNumber = checkDuplicateSerialNumber;
            _blobUploader = blobUploader;
        }

        public string? SerialNumber {
            get {
                return _editablePosMaterialDeliveryMovementItemWithSerialNumber.SerialNumber;
            }
            set {
                _editablePosMaterialDeliveryMovementItemWithSerialNumber.SerialNumber = value!;
            }
        }

        public string? TagNumber {
            get {
                return _editablePosMaterialDeliveryMovementItemWithSerialNumber.TagNumber;
            }
            set {
                _editablePosMaterialDeliveryMovementItemWithSerialNumber.TagNumber = value!;
            }
        }

        /// <summary>
        /// Collects every failure instead of stopping at the first, so a serial number can be both
        /// reported as a duplicate by the callback and blank. The callback receives the serial
        /// number, the product's internal id and this object's hash code; a product must be set, or
        /// reading its id throws.
        /// </summary>
        public ValidationResult<DeliveryMovementItemWithSerialNumberFailedValidation> Validate() {
            string? serialNumber = SerialNumber;
            var failedValidations = new List<DeliveryMovementItemWithSerialNumberFailedValidation>();

            if (_checkDuplicateSerialNumber!(serialNumber!, Product!.BlProduct.ProductInternalId, GetHashCode())) {
                failedValidations.Add(DeliveryMovementItemWithSerialNumberFailedValidation.AlreadyAddItemWithSerialNumber);
            }
            if (string.IsNullOrWhiteSpace(serialNumber)) {
                failedValidations.Add(DeliveryMovementItemWithSerialNumberFailedValidation.EmptySerialNumber);
            }

            return new ValidationResult<DeliveryMovementItemWithSerialNumberFailedValidation>(failedValidations);
        }

        public async Task<BlobFile> GetImageAsync() {
            return await BlobFile.LoadExistingFileAsync(_editablePosMaterialDeliveryMovementItemWithSerialNumber.ImageName, true);
        }

        /// <summary>
        /// Uploads a new high-definition JPEG only when the photo has data and differs from the
        /// stored image; a null or empty photo clears the image name and returns null. If the photo
        /// equals the stored one, neither branch runs: the name stays as is and null is returned.
        /// </summary>
        public async Task<BlobFile?> SetImageAsync(StandardizedPhoto? photo) {
            BlobFile? result = null;
            var image = await GetImageAsync();
            StandardizedPhoto? imagePhoto = image != null ? new StandardizedPhoto(image.Data) : null;

            if (photo != null && photo.HasData() && !photo.Equals(imagePhoto)) {
                result = await BlobFile.CreateNewPhotoAsync(_blobUploader, photo, StandardizedPhotoResizingType.HighDefinition, "jpeg", NetworkStorageHash.ObjectType.PosMaterialItemImage, true);
                _editablePosMaterialDeliveryMovementItemWithSerialNumber.ImageName = result.Name;
            } else if (photo == null || !photo.HasData()) {
                result = null;
                _editablePosMaterialDeliveryMovementItemWithSerialNumber.ImageName = null;
            }

            return result;
        }

        /// <summary>
        /// Drops the duplicate-check callback after the base cleanup runs.
        /// </summary>
        protected override void DisposeItem() {
            base.DisposeItem();
            _checkDuplicateSerialNumber = null;
        }
    }
}
