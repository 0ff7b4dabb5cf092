/*
 * Pos material movements: delivery and pickup, each with a request variant.
 */
namespace Ixritec.BusinessLayer.PosMaterials
{
    public enum PosMaterialMovementType
    {
        Delivery,
        DeliveryRequest,
        Pickup,
        PickupRequest
    }
}
