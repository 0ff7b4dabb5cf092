/*
 * New serial-numbered audit item failures: form questions, duplicate or empty serial.
 */
namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
	public enum NewPosAuditItemWithSerialNumberFailedValidation
	{
		OneOrMoreFormQuestionValidationsFailed,
		AlreadyAddItemWithSerialNumber,
		EmptySerialNumber,
	}
}
