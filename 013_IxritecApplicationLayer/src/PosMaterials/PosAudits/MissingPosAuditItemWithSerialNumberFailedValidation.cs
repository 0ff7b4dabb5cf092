/*
 * Missing serial-numbered audit item failures: form questions or an empty reason.
 */
namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
	public enum MissingPosAuditItemWithSerialNumberFailedValidation
	{
		OneOrMoreFormQuestionValidationsFailed,
		EmptyReason,
	}
}
