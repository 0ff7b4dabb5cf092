/*
 * Delivery line for a product counted by quantity; it always reports WithoutSerialNumber and holds
 * a decimal Quantity, which starts at zero and is not checked here.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.PosMaterials
{
	public class EditablePosMaterialDeliveryMovementItemWithoutSerialNumber : EditablePosMaterialDeliveryMovementItem
	{
		internal EditablePosMaterialDeliveryMovementItemWithoutSerialNumber(PosMaterialMovementType posMaterialMovementType, int posMaterialMovementItemInternalId, Product product)
			: base(posMaterialMovementType, posMaterialMovementItemInternalId, product, PosMaterialSerialNumberType.WithoutSerialNumber)
		{
		}

		public override PosMaterialSerialNumberType PosMaterialSerialNumberType =>
			 PosMaterialSerialNumberType.WithoutSerialNumber;

		public decimal Quantity { get; set; }
	}
}
