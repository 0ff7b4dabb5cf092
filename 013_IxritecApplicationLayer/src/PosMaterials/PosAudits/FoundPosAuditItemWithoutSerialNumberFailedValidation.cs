namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
	/// <summary>
	/// Items without a serial number add quantity checks on top of the form questions.
	/// </summary>
	public enum FoundPosAuditItemWithoutSerialNumberFailedValidation
	{
		OneOrMoreFormQuestionValidationsFailed,
		EmptyReason, //it is found quantity lower than stock
		EmptyFoundQuantity, //it is found quantity lower than stock and found value is null or zero
	}
}
