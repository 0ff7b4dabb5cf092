/*
 * Holds the editable values of a compensation draft and manages the photo attached to it. The
 * internal constructor copies the draft's own scalar fields and takes the customers, six codelist
 * items and payment term as objects already supplied by the caller. The photo is tracked only by
 * its blob name in PhotoFileName. GetPhotoAsync loads the blob by that name, and SetPhotoAsync
 * compares against it before uploading a replacement through the stored uploader.
 */
using System;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.PaymentTerms;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.NetworkStorageHashing;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class EditableCompensationDraftData
    {
        private readonly BlobUploader _blobUploader;

        /// <summary>
        /// Customers, codelist items and the payment term are taken as given rather than read from
        /// compensationDraft; only the draft's own fields are copied, some under different property
        /// names.
        /// </summary>
        internal EditableCompensationDraftData(BlobUploader blobUploader, BusinessLayer.Documents.Compensations.CompensationDraft compensationDraft, Customer wholesaler, Customer billTo, Customer shipTo, Customer payer, CodelistItem codelist1Value, CodelistItem codelist2Value, CodelistItem codelist3Value, CodelistItem codelist4Value, CodelistItem codelist5Value, CodelistItem codelist6Value, PaymentTerm paymentTerm)
        {
            this.Wholesaler = wholesaler;
            this.BillTo = billTo;
            this.ShipTo = shipTo;
            this.Payer = payer;

            this.DeliveryDate = compensationDraft.DeliveryDate;
            this.DeliveryRemark = compensationDraft.DeliveryNote;
            this.CompensationPONumber = compensationDraft.CompensationPONumber;
            this.TextField = compensationDraft.TReserved;
            this.IntegerField = compensationDraft.LReserved;
            this.DecimalField = compensationDraft.NReserved;
            this.Note = compensationDraft.Note;
            this.Codelist1Value = codelist1Value;
            this.Codelist2Value = codelist2Value;
            this.Codelist3Value = codelist3Value;
            this.Codelist4Value = codelist4Value;
            this.Codelist5Value = codelist5Value;
            this.Codelist6Value = codelist6Value;
            this.PaymentTerm = paymentTerm;

            this.PhotoFileName = compensationDraft.PhotoName;

            // The uploader is used only by SetPhotoAsync to create new photo blobs.
            _blobUploader = blobUploader;
        }

        public Customer Wholesaler { get; set; }

        public Customer BillTo { get; set; }

        public Customer ShipTo { get; set; }

        public Customer Payer { get; set; }

        public DateTime DeliveryDate { get; set; }

        public string DeliveryRemark { get; set; }

        public string CompensationPONumber { get; set; }

        public string TextField { get; set; }

        public int? IntegerField { get; set; }

        public decimal? DecimalField { get; set; }

        public string Note { get; set; }


        public CodelistItem Codelist1Value { get; set; }
        public CodelistItem Codelist2Value { get; set; }
        public CodelistItem Codelist3Value { get; set; }
        public CodelistItem Codelist4Value { get; set; }
        public CodelistItem Codelist5Value { get; set; }
        public CodelistItem Codelist6Value { get; set; }

        public PaymentTerm PaymentTerm { get; set; }

        /// <summary>
        /// Only the blob name is stored here; the photo data is loaded again on each GetPhotoAsync
        /// call.
        /// </summary>
        internal string PhotoFileName { get; set; }

        public async Task<BlobFile> GetPhotoAsync()
        {
            return await BlobFile.LoadExistingFileAsync(this.PhotoFileName, true);
        }

        public async Task<BlobFile> SetPhotoAsync(StandardizedPhoto photo)
        {
            BlobFile result = null;

            // Is this new?
            BlobFile oldFile = await this.GetPhotoAsync();
            // The existing blob's bytes are wrapped so they can be compared with the incoming
            // photo.
            StandardizedPhoto oldPhoto = oldFile == null ? null : new StandardizedPhoto(oldFile.Data);

            // An upload happens only for a non-empty photo that differs from the stored one, so
            // setting the same photo again does not create a new blob.
            if (photo != null && photo.HasData() && !photo.Equals(oldPhoto))
            {
                result = await BlobFile.CreateNewPhotoAsync(
                    _blobUploader,
                    photo,
                    StandardizedPhotoResizingType.HighDefinition,
                    "jpeg",
                    NetworkStorageHash.ObjectType.Documents,
                    true);

                // The new blob's name replaces the old one, and later GetPhotoAsync calls load
                // this new blob.
                this.PhotoFileName = result.Name;
            }
            else if (photo == null || !photo.HasData())
            {
                result = null;
                // A null or empty photo clears the reference.
                this.PhotoFileName = null;
            }

            // The result is null both when the photo was cleared and when it matched the stored
            // photo; in the matching case PhotoFileName keeps its old value.
            return result;
        }
    }
}
