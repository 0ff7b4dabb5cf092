/*
 * Sole pickup failure for serial-numbered items: a missing reason.
 */
namespace Ixritec.ApplicationLayer.PosMaterials
{
	public enum PickupMovementItemWithSerialNumberFailedValidation
	{
		EmptyReason
	}
}
