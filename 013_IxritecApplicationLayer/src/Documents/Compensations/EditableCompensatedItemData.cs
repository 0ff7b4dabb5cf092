/*
 * Wraps one editable compensated item for the application layer: the constructor copies the text,
 * number, note and photo name from the business-layer item, and takes the budget and the six
 * codelist values already resolved by the caller. The photo itself is held only as a blob name.
 * GetPhotoAsync loads that blob, and SetPhotoAsync compares a new photo against it to decide
 * whether to upload a new blob, clear the name or leave it as is.
 */
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Ixritec.NetworkStorageHashing;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class EditableCompensatedItemData : ICompensationItemData
    {
        private readonly BlobUploader _blobUploader;

        /// <summary>
        /// Only the business item's plain fields are read here; each codelist slot comes from its
        /// own argument, so a null argument leaves that slot null.
        /// </summary>
        internal EditableCompensatedItemData(BlobUploader blobUploader, BusinessLayer.Documents.Compensations.EditableCompensatedItem editableCompensatedItem,
            Budget budget,
            CodelistItem codelist1Value,
            CodelistItem codelist2Value,
            CodelistItem codelist3Value,
            CodelistItem codelist4Value,
            CodelistItem codelist5Value,
            CodelistItem codelist6Value)
        {
            Budget = budget;
            TextField = editableCompensatedItem.TextField;
            IntegerField = editableCompensatedItem.IntegerField;
            DecimalField = editableCompensatedItem.DecimalField;
            Note = editableCompensatedItem.Note;
            Codelist1Value = codelist1Value;
            Codelist2Value = codelist2Value;
            Codelist3Value = codelist3Value;
            Codelist4Value = codelist4Value;
            Codelist5Value = codelist5Value;
            Codelist6Value = codelist6Value;
            PhotoName = editableCompensatedItem.PhotoName;
            _blobUploader = blobUploader;
        }

        public BudgetData Budget { get; set; }

        [StringLength(128)]
        public string TextField { get; set; }

        public int? IntegerField { get; set; }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField { get; set; }

        public string Note { get; set; }

        public CodelistItem Codelist1Value { get; set; }

        public CodelistItem Codelist2Value { get; set; }

        public CodelistItem Codelist3Value { get; set; }

        public CodelistItem Codelist4Value { get; set; }

        public CodelistItem Codelist5Value { get; set; }

        public CodelistItem Codelist6Value { get; set; }

        /// <summary>
        /// Name of the stored photo blob; SetPhotoAsync is the only method here that changes it
        /// after construction.
        /// </summary>
        internal string PhotoName { get; set; }

        public async Task<BlobFile> GetPhotoAsync()
        {
            return await BlobFile.LoadExistingFileAsync(PhotoName, true);
        }

        public async Task<BlobFile> SetPhotoAsync(StandardizedPhoto photo)
        {
            BlobFile result = null;
            // A missing previous file becomes a null previous photo, so any photo with data counts
            // as different from it.
            var previousBlobFile = await GetPhotoAsync();
            var previousPhoto = previousBlobFile != null ? new StandardizedPhoto(previousBlobFile.Data) : null;

            // Uploads a new high-definition JPEG blob only when the photo has data and differs
            // from the stored one; an identical photo skips this branch and the else branch.
            if (photo != null && photo.HasData() && !photo.Equals(previousPhoto))
            {
                result = await BlobFile.CreateNewPhotoAsync(_blobUploader, photo, StandardizedPhotoResizingType.HighDefinition, "jpeg", NetworkStorageHash.ObjectType.B_Com, true);
                PhotoName = result.Name;
            }
            else if (photo == null || !photo.HasData())
            {
                result = null;
                PhotoName = null;
            }

            return result;
        }
    }
}
