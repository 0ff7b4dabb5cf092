/*
 * Delivery line for a product tracked by serial number; it always reports WithSerialNumber and
 * carries serial number, tag number and image name as plain settable strings.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.PosMaterials
{
	public class EditablePosMaterialDeliveryMovementItemWithSerialNumber : EditablePosMaterialDeliveryMovementItem
	{
		internal EditablePosMaterialDeliveryMovementItemWithSerialNumber(PosMaterialMovementType posMaterialMovementType, int posMaterialMovementItemInternalId, Product product)
			: base(posMaterialMovementType, posMaterialMovementItemInternalId, product, PosMaterialSerialNumberType.WithSerialNumber)
		{
		}

		public override PosMaterialSerialNumberType PosMaterialSerialNumberType =>
			PosMaterialSerialNumberType.WithSerialNumber;

		public string SerialNumber { get; set; }

		public string TagNumber { get; set; }

		public string ImageName { get; set; }
	}
}
