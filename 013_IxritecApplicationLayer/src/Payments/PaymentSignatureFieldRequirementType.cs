/*
 * Signature field requirement; unlike PaymentFieldRequirementType it has no Hidden, so Optional is
 * 0.
 */
namespace Ixritec.ApplicationLayer.Payments
{
	public enum PaymentSignatureFieldRequirementType
	{
		Optional,
		Mandatory,
	}
}
