/*
 * Sole delivery item failure without serial number: missing quantity.
 */
namespace Ixritec.ApplicationLayer.PosMaterials
{
	public enum DeliveryMovementItemWithoutSerialNumberFailedValidation
	{
		EmptyQuantity
	}
}
