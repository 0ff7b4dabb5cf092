/*
 * Delivery item failures when using serial numbers: duplicate or empty.
 */
namespace Ixritec.ApplicationLayer.PosMaterials
{
	public enum DeliveryMovementItemWithSerialNumberFailedValidation
	{
		AlreadyAddItemWithSerialNumber,
		EmptySerialNumber
	}
}
