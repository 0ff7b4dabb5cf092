/*
 * Middle layer for delivery movement items: it stores the serial-number kind chosen by a subclass
 * and reports it through the abstract PosMaterialSerialNumberType, while the base class keeps
 * type, internal id and product.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.PosMaterials
{
	public abstract class EditablePosMaterialDeliveryMovementItem : EditablePosMaterialMovementItem
	{
		private readonly PosMaterialSerialNumberType _posMaterialSerialNumberType;

		protected EditablePosMaterialDeliveryMovementItem(PosMaterialMovementType posMaterialMovementType,
			int posMaterialMovementItemInternalId, Product product, PosMaterialSerialNumberType posMaterialSerialNumberType) :
			base(posMaterialMovementType, posMaterialMovementItemInternalId, product)
		{
			_posMaterialSerialNumberType = posMaterialSerialNumberType;
		}

		public override PosMaterialSerialNumberType PosMaterialSerialNumberType => _posMaterialSerialNumberType;
	}
}
