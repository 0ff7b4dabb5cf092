/*
 * A pickup row that has a serial number. It passes WithSerialNumber to its base, then exposes the
 * serial number, tag number and photo file name read from the row, all of which may be null.
 */
namespace Ixritec.BusinessLayer.PosMaterials
{
      public class PosMaterialPickupMovementItemWithSerialNumber : PosMaterialPickupMovementItem
      {
            internal PosMaterialPickupMovementItemWithSerialNumber(PosMaterialMovement posMaterialMovement, int posMaterialMovementItemId)
                  : base (posMaterialMovement, posMaterialMovementItemId, PosMaterialSerialNumberType.WithSerialNumber)
            {
                  
            }

            public string SerialNumber
            {
                  get { return PosMaterialMovementItemSerialNumber; }
            }

            public string TagNumber
            {
                  get { return PosMaterialMovementItemTagNumber; }
            }

            public string ImageName
            {
                  get { return PosMaterialMovementItemImageName; }
            }

            /// <summary>
            /// Overrides again with the same constant, so the value does not depend on the stored
            /// field.
            /// </summary>
            public override PosMaterialSerialNumberType PosMaterialSerialNumberType
            {
                  get { return PosMaterialSerialNumberType.WithSerialNumber; }
            }
      }
}
