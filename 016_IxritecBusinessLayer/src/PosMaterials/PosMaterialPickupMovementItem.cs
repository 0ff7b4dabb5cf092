/*
 * A movement row in pickup form. It stores the serial-number kind it was given and makes the
 * protected pickup reason public.
 */
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.PosMaterials
{
      public class PosMaterialPickupMovementItem : PosMaterialMovementItem
      {
            private readonly PosMaterialSerialNumberType _posMaterialSerialNumberType;

            internal PosMaterialPickupMovementItem(PosMaterialMovement posMaterialMovement, int posMaterialMovementItemId, PosMaterialSerialNumberType posMaterialSerialNumberType) 
                  : base(posMaterialMovement, posMaterialMovementItemId)
            {
                  // Returned by the override below unless a further subclass overrides it again.
                  // Both shown subclasses do.
                  _posMaterialSerialNumberType = posMaterialSerialNumberType;
            }

            public override PosMaterialSerialNumberType PosMaterialSerialNumberType
            {
                  get { return _posMaterialSerialNumberType; }
            }

            /// <summary>
            /// The pickup reason codelist item. It is null when the row has no reason key.
            /// </summary>
            public CodelistItem Reason { get { return PickupReason; } }
      }
}
