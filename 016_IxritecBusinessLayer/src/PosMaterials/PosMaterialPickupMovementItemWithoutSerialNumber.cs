/*
 * A pickup row without a serial number, the case Load chooses when the serial column is blank. It
 * exposes only a quantity.
 */
namespace Ixritec.BusinessLayer.PosMaterials
{
      public class PosMaterialPickupMovementItemWithoutSerialNumber : PosMaterialPickupMovementItem
      {
            internal PosMaterialPickupMovementItemWithoutSerialNumber(PosMaterialMovement posMaterialMovement, int posMaterialMovementItemId)
                  : base (posMaterialMovement, posMaterialMovementItemId, PosMaterialSerialNumberType.WithoutSerialNumber)
            {
                  
            }

            public override PosMaterialSerialNumberType PosMaterialSerialNumberType
            {
                  get { return PosMaterialSerialNumberType.WithoutSerialNumber; }
            }

            /// <summary>
            /// A null Quantity column reads as 0.
            /// </summary>
            public decimal Quantity { get { return PosMaterialMovementItemQuantity.GetValueOrDefault(); } }
      }
}
