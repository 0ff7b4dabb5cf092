/*
 * Pickup movement failures: item validations or a past delivery date.
 */
namespace Ixritec.ApplicationLayer.PosMaterials
{
	public enum PosMaterialPickupMovementFailedValidation
	{
		OneOrMorePickupMovementItemValidationsFailed,
		DeliveryDateInThePastIsNotAllowed,
	}
}
