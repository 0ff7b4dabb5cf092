/*
 * Read-only view of a compensation item's data: its budget, free text, integer and decimal fields,
 * note and six codelist values, with the photo loaded asynchronously.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public interface ICompensationItemData
    {
        BudgetData Budget { get; }

        /// <summary>
        /// StringLength caps the text at 128 characters for validators that read data annotations.
        /// </summary>
        [StringLength(128)]
        string TextField { get; }

        int? IntegerField { get; }

        /// <summary>
        /// These attributes bound the decimal to 14 digits, 4 of them decimal places.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        decimal? DecimalField { get; }

        string Note { get; }

        CodelistItem Codelist1Value { get; }

        CodelistItem Codelist2Value { get; }

        CodelistItem Codelist3Value { get; }

        CodelistItem Codelist4Value { get; }

        CodelistItem Codelist5Value { get; }

        CodelistItem Codelist6Value { get; }

        Task<BlobFile> GetPhotoAsync();
    }
}
