/*
 * Pickup item for a serial-numbered material: it keeps the material to read its serial and tag
 * numbers and lets the caller attach an image name.
 */
namespace Ixritec.BusinessLayer.PosMaterials
{
    public class EditablePosMaterialPickupMovementItemWithSerialNumber : EditablePosMaterialPickupMovementItem
    {
        private readonly PosMaterialWithSerialNumber _posMaterialWithSerialNumber;

        internal EditablePosMaterialPickupMovementItemWithSerialNumber(PosMaterialMovementType posMaterialMovementType,
            int posMaterialMovementItemInternalId, PosMaterialWithSerialNumber posMaterialWithSerialNumber)
            : base(posMaterialMovementType, posMaterialMovementItemInternalId, posMaterialWithSerialNumber,
                PosMaterialSerialNumberType.WithSerialNumber)
        {
            _posMaterialWithSerialNumber = posMaterialWithSerialNumber;
        }

        /// <summary>
        /// Returns the constant instead of the base field; both hold WithSerialNumber, because the
        /// constructor passes that value to the base.
        /// </summary>
        public override PosMaterialSerialNumberType PosMaterialSerialNumberType
        {
            get { return PosMaterialSerialNumberType.WithSerialNumber; }
        }

        /// <summary>
        /// Read from the wrapped material on every access, not copied at construction.
        /// </summary>
        public string SerialNumber
        {
            get { return _posMaterialWithSerialNumber.SerialNumber; }
        }

        public string TagNumber
        {
            get { return _posMaterialWithSerialNumber.TagNumber; }
        }

        public string ImageName { get; set; }
    }
}
