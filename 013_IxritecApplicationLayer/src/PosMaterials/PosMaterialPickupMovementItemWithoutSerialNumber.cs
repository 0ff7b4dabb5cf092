/*
 * Pickup movement item for a POS material tracked without serial numbers, adding only the
 * picked-up Quantity read from the business item.
 */
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.PosMaterials;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public class PosMaterialPickupMovementItemWithoutSerialNumber : PosMaterialPickupMovementItem
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosMaterialPickupMovementItemWithoutSerialNumber _posMaterialMovementItemWithoutSerialNumber;

        public PosMaterialPickupMovementItemWithoutSerialNumber(Ixritec.BusinessLayer.PosMaterials.PosMaterialPickupMovementItemWithoutSerialNumber posMaterialMovementItemWithoutSerialNumber)
            : base(posMaterialMovementItemWithoutSerialNumber)
        {
            _posMaterialMovementItemWithoutSerialNumber = posMaterialMovementItemWithoutSerialNumber;
        }

        /// <summary>
        /// Non-nullable, unlike the optional IntegerField and DecimalField of the base item.
        /// </summary>
        public decimal Quantity
        {
            get { return _posMaterialMovementItemWithoutSerialNumber.Quantity; }
        }
    }
}
