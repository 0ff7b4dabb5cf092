/*
 * Sole cash movement failure, a custom validation.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
	public enum ReceivableCashMovementValidationFailure
	{
		CustomValidation
	}
}
