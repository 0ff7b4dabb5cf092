namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
	/// <summary>
	/// A missing item without a serial number fails on its form questions or its reason.
	/// </summary>
	public enum MissingPosAuditItemWithoutSerialNumberFailedValidation
	{
		OneOrMoreFormQuestionValidationsFailed,
		EmptyReason, //missing quantity value is zero
	}
}
