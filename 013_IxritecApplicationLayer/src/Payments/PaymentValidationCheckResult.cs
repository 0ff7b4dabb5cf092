
/*
 * Results of a payment validation check, telling status changes from changes in the failure set.
 */
namespace Ixritec.ApplicationLayer.Payments
{
	internal enum PaymentValidationCheckResult
	{
		IsValid,
		ValidationStatusChanged,
		FailedValidationsChanged,
	}
}
