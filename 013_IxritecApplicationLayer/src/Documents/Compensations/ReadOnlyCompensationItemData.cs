/*
 * Immutable data view of a read-only compensation item. The custom text, integer and decimal
 * fields and the note are copied from the business-layer item, while the budget and the six
 * codelist values arrive already wrapped, or as null, from the caller. It fulfils
 * ICompensationItemData, the contract also returned for editable items, and it never has a photo.
 */
#region

using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Bl = Ixritec.BusinessLayer;

#endregion

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
	public class ReadOnlyCompensationItemData : ICompensationItemData
	{
		internal ReadOnlyCompensationItemData(
			Bl.Documents.Compensations.ReadOnlyCompensationItem readOnlyCompensationItem,
			BudgetData budget,
			CodelistItem codelist1Value,
			CodelistItem codelist2Value,
			CodelistItem codelist3Value,
			CodelistItem codelist4Value,
			CodelistItem codelist5Value,
			CodelistItem codelist6Value)
		{
			// The budget and codelist arguments may be null, and that null is stored as it is.
			Budget = budget;
			TextField = readOnlyCompensationItem.TextField;
			IntegerField = readOnlyCompensationItem.IntegerField;
			DecimalField = readOnlyCompensationItem.DecimalField;
			Note = readOnlyCompensationItem.Note;

			Codelist1Value = codelist1Value;
			Codelist2Value = codelist2Value;
			Codelist3Value = codelist3Value;
			Codelist4Value = codelist4Value;
			Codelist5Value = codelist5Value;
			Codelist6Value = codelist6Value;
		}

		public BudgetData Budget { get; private set; }

		/// <summary>
		/// Declares a 128-character limit on the text field for data-annotation validation.
		/// </summary>
		[StringLength(128)]
		public string TextField { get; private set; }

		public int? IntegerField { get; private set; }

		/// <summary>
		/// Digit limits declared through custom attributes: 14 digits and 4 decimal places.
		/// </summary>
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

		public Task<BlobFile> GetPhotoAsync()
		{
			// There is no photo for read-only item data, so the task completes at once with null.
			return Task.FromResult((BlobFile) null);
		}
	}
}
