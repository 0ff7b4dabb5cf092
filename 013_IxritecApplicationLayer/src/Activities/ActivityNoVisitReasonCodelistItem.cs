/*
 * Wraps a business-layer codelist item and reads bit 0x0001 of its flags into MandatoryPhoto once,
 * at construction; the property is not updated afterwards.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.ApplicationLayer.Activities
{
	public class ActivityNoVisitReasonCodelistItem : Codelists.CodelistItem
	{
		internal const int MandatoryPhotoOnCancellationFlag = 0x0001;

		internal ActivityNoVisitReasonCodelistItem(BusinessLayer.Codelists.CodelistItem codelistItem)
			: base(codelistItem)
		{
			MandatoryPhoto = codelistItem.Flags.IsSet(MandatoryPhotoOnCancellationFlag);
		}

		public bool MandatoryPhoto { get; }
	}
}
