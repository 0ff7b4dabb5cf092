/*
 * Holds a snapshot of one read-only compensated item's extra fields for the application layer. The
 * constructor copies the text, integer, decimal and note values from the business item and stores
 * the budget and six codelist wrappers the caller already built. Setters are private and assigned
 * only in the constructor, so copied values do not follow later changes to the business item. Only
 * the photo name is kept; the photo itself is loaded when GetPhotoAsync is called.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class ReadOnlyCompensatedItemData : ICompensationItemData
    {
        /// <summary>
        /// Photo name copied from the business item, used only by GetPhotoAsync.
        /// </summary>
        private readonly string _photoName;

        /// <summary>
        /// The business item must be non-null because its members are read directly. The wrapper
        /// arguments may be null when the item has no such value.
        /// </summary>
        internal ReadOnlyCompensatedItemData(Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem readOnlyCompensatedItem, 
            BudgetData budget, CodelistItem codelist1Value, CodelistItem codelist2Value, CodelistItem codelist3Value,
            CodelistItem codelist4Value, CodelistItem codelist5Value, CodelistItem codelist6Value)
        {
            this.Budget = budget;
            this.TextField = readOnlyCompensatedItem.TextField;
            this.IntegerField = readOnlyCompensatedItem.IntegerField;
            this.DecimalField = readOnlyCompensatedItem.DecimalField;
            this.Note = readOnlyCompensatedItem.Note;
            this.Codelist1Value = codelist1Value;
            this.Codelist2Value = codelist2Value;
            this.Codelist3Value = codelist3Value;
            this.Codelist4Value = codelist4Value;
            this.Codelist5Value = codelist5Value;
            this.Codelist6Value = codelist6Value;
            _photoName = readOnlyCompensatedItem.PhotoName;
        }

        public BudgetData Budget { get; private set; }

        [StringLength(128)]
        public string TextField { get; private set; }

        public int? IntegerField { get; private set; }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField { get; private set; }

        public string Note { get; private set; }

        public CodelistItem Codelist1Value { get; private set; }

        public CodelistItem Codelist2Value { get; private set; }

        public CodelistItem Codelist3Value { get; private set; }

        public CodelistItem Codelist4Value { get; private set; }

        public CodelistItem Codelist5Value { get; private set; }

        public CodelistItem Codelist6Value { get; private set; }

        /// <summary>
        /// Each call loads the file again through BlobFile.LoadExistingFileAsync using the stored
        /// name; nothing is cached here.
        /// </summary>
        public async System.Threading.Tasks.Task<BlobFile> GetPhotoAsync()
        {
            return await BlobFile.LoadExistingFileAsync(_photoName, true);
        }
    }
}
