using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// Editable compensation item data, which allows to edit attributes.
    /// </summary>
    public class EditableCompensationItemData : ICompensationItemData
    {
        /// <summary>
        /// Takes the budget and the six codelist values as resolved objects, while the text,
        /// integer, decimal and note fields are copied from the business layer item.
        /// </summary>
        internal EditableCompensationItemData(
            BusinessLayer.Documents.Compensations.EditableCompensationItem editableCompensationItem,
            Budget budget,
            CodelistItem codelist1Value,
            CodelistItem codelist2Value,
            CodelistItem codelist3Value,
            CodelistItem codelist4Value,
            CodelistItem codelist5Value,
            CodelistItem codelist6Value)
        {
            // Assigns a Budget to a property typed as BudgetData, so Budget must convert to
            // BudgetData.
            Budget = budget;
            TextField = editableCompensationItem.TextField;
            IntegerField = editableCompensationItem.IntegerField;
            DecimalField = editableCompensationItem.DecimalField;
            Note = editableCompensationItem.Note;
            Codelist1Value = codelist1Value;
            Codelist2Value = codelist2Value;
            Codelist3Value = codelist3Value;
            Codelist4Value = codelist4Value;
            Codelist5Value = codelist5Value;
            Codelist6Value = codelist6Value;
        }

        /// <summary>
        /// Gets or sets the budget.
        /// </summary>
        public BudgetData Budget { get; set; }

        /// <summary>
        /// Gets or sets the text field.
        /// </summary>
        [StringLength(128)]
        public string TextField { get; set; }

        /// <summary>
        /// Gets or sets the integer field.
        /// </summary>
        public int? IntegerField { get; set; }

        /// <summary>
        /// Gets or sets the decimal field.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField { get; set; }

        /// <summary>
        /// Gets or sets the notes.
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Gets or sets the codelist1 value.
        /// </summary>
        public CodelistItem Codelist1Value { get; set; }

        /// <summary>
        /// Gets or sets the codelist2 value.
        /// </summary>
        public CodelistItem Codelist2Value { get; set; }

        /// <summary>
        /// Gets or sets the codelist3 value.
        /// </summary>
        public CodelistItem Codelist3Value { get; set; }

        /// <summary>
        /// Gets or sets the codelist4 value.
        /// </summary>
        public CodelistItem Codelist4Value { get; set; }

        /// <summary>
        /// Gets or sets the codelist5 value.
        /// </summary>
        public CodelistItem Codelist5Value { get; set; }

        /// <summary>
        /// Gets or sets the codelist6 value.
        /// </summary>
        public CodelistItem Codelist6Value { get; set; }

        /// <summary>
        /// Returns the compensation item photo in <see cref="BlobFile"/> object asynchronous.
        /// </summary>
        /// <returns><see cref="Task{TResult}"/> of the <see cref="BlobFile"/> object with <see langword="null"/>.</returns>
        public Task<BlobFile> GetPhotoAsync()
        {
            // This editable data never supplies a photo; callers always get a completed task whose
            // result is null.
            return Task.FromResult<BlobFile>(null);
        }
    }
}
