/*
 * Sole failure for a found serial-numbered audit item: form question validations.
 */
namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
	public enum FoundPosAuditItemWithSerialNumberFailedValidation
	{
		OneOrMoreFormQuestionValidationsFailed,
	}
}
