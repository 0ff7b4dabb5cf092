/*
 * Movement kinds: delivery and pickup, each with a request variant.
 */
using Ixritec.BusinessLayer.PosMaterials;

namespace Ixritec.ApplicationLayer.PosMaterials
{
	public enum PosMaterialMovementType
	{
		Delivery,
		DeliveryRequest,
		Pickup,
		PickupRequest,
	}
}
