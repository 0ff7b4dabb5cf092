/*
 * Pickup item failures without serial numbers: missing quantity or reason.
 */
namespace Ixritec.ApplicationLayer.PosMaterials
{
	public enum PickupMovementItemWithoutSerialNumberFailedValidation
	{
		EmptyQuantity,
		EmptyReason
	}
}
