namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
	/// <summary>
	/// A new item without a serial number must have a quantity.
	/// </summary>
	public enum NewPosAuditItemWithoutSerialNumberFailedValidation
	{
		OneOrMoreFormQuestionValidationsFailed,
		EmptyQuantity, //new quantity value is zero
	}
}
