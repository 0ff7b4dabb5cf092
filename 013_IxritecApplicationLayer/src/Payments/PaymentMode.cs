/*
 * Payment mode: global, or dependent on the sales team.
 */
namespace Ixritec.ApplicationLayer.Payments
{
	public enum PaymentMode
	{
		Global,
		SalesTeamDependent,
	}
}
