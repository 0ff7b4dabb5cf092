/*
 * Payment field requirement: hidden 0, optional 1, mandatory 2.
 */
namespace Ixritec.ApplicationLayer.Payments
{
	public enum PaymentFieldRequirementType
	{
		Hidden = 0,
		Optional = 1,
		Mandatory = 2,
	}
}
