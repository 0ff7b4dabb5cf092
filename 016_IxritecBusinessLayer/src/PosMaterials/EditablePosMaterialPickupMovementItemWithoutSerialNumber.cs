/*
 * Pickup item for a material without serial numbers, counted by a quantity the caller sets.
 */
namespace Ixritec.BusinessLayer.PosMaterials
{
    public class EditablePosMaterialPickupMovementItemWithoutSerialNumber : EditablePosMaterialPickupMovementItem
    {
        internal EditablePosMaterialPickupMovementItemWithoutSerialNumber(
            PosMaterialMovementType posMaterialMovementType, int posMaterialMovementItemInternalId,
            PosMaterialWithoutSerialNumber posMaterialWithoutSerialNumber)
            : base(posMaterialMovementType, posMaterialMovementItemInternalId, posMaterialWithoutSerialNumber,
                PosMaterialSerialNumberType.WithoutSerialNumber)
        {
        }

        public override PosMaterialSerialNumberType PosMaterialSerialNumberType
        {
            get { return PosMaterialSerialNumberType.WithoutSerialNumber; }
        }

        /// <summary>
        /// Starts at 0 and is not range-checked in this class, so zero or negative values are
        /// accepted here.
        /// </summary>
        public decimal Quantity { get; set; }
    }
}
