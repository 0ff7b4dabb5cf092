/*
 * Presents a business-layer check payment for editing by forwarding number, bank name and date to
 * it. The check photo is kept as a blob whose name is stored on the business object. Instances are
 * built only through Create, which also wraps the business payment's method type, if any, in a
 * CheckPaymentMethodType that shares the same blob uploader.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.BusinessLayer.Payments;
using Ixritec.NetworkStorageHashing;

namespace Ixritec.ApplicationLayer.Payments
{
    public class CheckPaymentMethod : EditablePaymentMethod
    {
        #region Private Data

        private readonly BusinessLayer.Payments.CheckPaymentMethod _checkPaymentMethod;
        /// <summary>
        /// This field is not readonly because Create assigns it after the constructor has run.
        /// </summary>
        private CheckPaymentMethodType _paymentMethodType;
        private readonly BlobUploader _blobUploader;

        #endregion

        private CheckPaymentMethod(BlobUploader blobUploader, BusinessLayer.Payments.CheckPaymentMethod checkPaymentMethod)
            : base(checkPaymentMethod)
        {
            _checkPaymentMethod = checkPaymentMethod;
            _blobUploader = blobUploader;
        }

        [StringLength(128)]
        public string Number
        {
            get
            {
                return _checkPaymentMethod.Number;
            }
            set
            {
                _checkPaymentMethod.Number = value;
                // Only a change to Number raises a validation request. Setting BankName or Date
                // does not.
                OnRequestValidation();
            }
        }
        [StringLength(255)]
        public string BankName
        {
            get
            {
                return _checkPaymentMethod.BankName;
            }
            set
            {
                _checkPaymentMethod.BankName = value;
            }
        }
        public CheckPaymentMethodType PaymentMethodType => _paymentMethodType;

        public override PaymentMethodTypes Type => PaymentMethodTypes.Check;

        public System.DateTime Date
        {
            get
            {
                return _checkPaymentMethod.Date;

            }
            set
            {
                _checkPaymentMethod.Date = value;
            }
        }

        public async Task<BlobFile> GetPhotoAsync()
        {
            return await BlobFile.LoadExistingFileAsync(_checkPaymentMethod.PhotoName, true);
        }

        /// <summary>
        /// The outcome depends on the incoming photo. A photo that has data and differs from the
        /// stored one is uploaded as a high-definition jpeg; its blob name is stored and the new
        /// file is returned. A null or empty photo clears the stored name and returns null. A photo
        /// equal to the stored one changes nothing but still returns null, so a null result does
        /// not by itself mean the photo was removed.
        /// </summary>
        public async Task<BlobFile> SetPhotoAsync(StandardizedPhoto photo)
        {
            BlobFile result = null;
            var existingFile = await GetPhotoAsync();
            // When no file is stored, the incoming photo is compared against null.
            var existingPhoto = existingFile == null ? null : new StandardizedPhoto(existingFile.Data);
            if (photo != null && photo.HasData() && !photo.Equals(existingPhoto))
            {
                result = await BlobFile.CreateNewPhotoAsync(_blobUploader, photo, StandardizedPhotoResizingType.HighDefinition, "jpeg", NetworkStorageHash.ObjectType.Payment, true);
                _checkPaymentMethod.PhotoName = result.Name;
            }
            else if ((photo == null) || !photo.HasData())
            {
                result = null;
                _checkPaymentMethod.PhotoName = null;
            }
            return result;
        }
        static internal CheckPaymentMethod Create(BlobUploader blobUploader, BusinessLayer.Payments.CheckPaymentMethod checkPaymentMethod)
        {
            var newPaymentMethod = new CheckPaymentMethod(blobUploader, checkPaymentMethod);
            // The type wrapper is created with a null total value. A business payment without a
            // method type leaves PaymentMethodType null.
            newPaymentMethod._paymentMethodType = checkPaymentMethod.PaymentMethodType == null ? null : new CheckPaymentMethodType(blobUploader, checkPaymentMethod.PaymentMethodType, null);
            return newPaymentMethod;
        }
    }
}
