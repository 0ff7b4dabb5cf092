/*
 * Models one item of a POS material delivery movement, split by whether the material carries a
 * serial number. The base type stores the serial-number type passed in, and each subtype passes a
 * fixed value and returns that same constant from its own override. The serial variant exposes
 * serial, tag and image name, while the other exposes a quantity.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.PosMaterials
{
   public class PosMaterialDeliveryMovementItem : PosMaterialMovementItem
   {
      private readonly PosMaterialSerialNumberType _posMaterialSerialNumberType;

      internal PosMaterialDeliveryMovementItem(PosMaterialMovement posMaterialMovement,
                                               int posMaterialMovementItemId,
                                               PosMaterialSerialNumberType posMaterialSerialNumberType)
         : base(posMaterialMovement, posMaterialMovementItemId)
      {
         _posMaterialSerialNumberType = posMaterialSerialNumberType;
      }

      /// <summary>
      /// Returns the value the subtype passed to the constructor; overridden again below with the
      /// same constant.
      /// </summary>
      public override PosMaterialSerialNumberType PosMaterialSerialNumberType
      {
         get { return _posMaterialSerialNumberType; }
      }
   }

   public class PosMaterialDeliveryMovementItemWithoutSerialNumber : PosMaterialDeliveryMovementItem
   {
      internal PosMaterialDeliveryMovementItemWithoutSerialNumber(PosMaterialMovement posMaterialMovement, int posMaterialMovementItemId) :
         base(posMaterialMovement, posMaterialMovementItemId, PosMaterialSerialNumberType.WithoutSerialNumber)
      {
      }

      public override PosMaterialSerialNumberType PosMaterialSerialNumberType
      {
         get { return PosMaterialSerialNumberType.WithoutSerialNumber; }
      }

      /// <summary>
      /// A null stored quantity is reported as 0.
      /// </summary>
      public decimal Quantity
      {
         get { return PosMaterialMovementItemQuantity.GetValueOrDefault(); }
      }
   }

   public class PosMaterialDeliveryMovementItemWithSerialNumber : PosMaterialDeliveryMovementItem
   {
      internal PosMaterialDeliveryMovementItemWithSerialNumber(PosMaterialMovement posMaterialMovement, int posMaterialMovementItemId) :
         base(posMaterialMovement, posMaterialMovementItemId, PosMaterialSerialNumberType.WithSerialNumber)
      {
      }

      /// <summary>
      /// Serial, tag and image name pass straight through from the base item's stored values.
      /// </summary>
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

      public override PosMaterialSerialNumberType PosMaterialSerialNumberType
      {
         get { return PosMaterialSerialNumberType.WithSerialNumber; }
      }
   }
}
