/*
 * Builds and tracks the line items of a draft delivery movement, choosing for each product whether
 * it becomes a serial-number item or a quantity item, and rejecting repeats of quantity-tracked
 * products.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.PosMaterials
{
	public class EditablePosMaterialDeliveryMovementItemCollection : EditablePosMaterialMovementItemCollection<EditablePosMaterialDeliveryMovementItem>
	{
		private readonly PosMaterialMovementType _type;
		/// <summary>
		/// Next item internal id; it starts at 1 and only increases, so ids of removed items are
		/// not reused and the base dictionary never sees a duplicate key.
		/// </summary>
		private int _currentIndex;

		private readonly HashSet<int> _productIds;

		internal EditablePosMaterialDeliveryMovementItemCollection(PosMaterialMovementType type)
		{
			_type = type;
			_currentIndex = 1;
			_productIds = new HashSet<int>();
		}

		public EditablePosMaterialDeliveryMovementItem AddDeliveryItem(Product product)
		{
			if (_productIds.Contains(product.ProductInternalId))
			{
				throw new InvalidOperationException();
			}

			if (!product.IsPosMaterial)
			{
				throw new InvalidOperationException();
			}

			EditablePosMaterialDeliveryMovementItem deliveryMovementItem;
			// Only a Delivery movement gets serial-number items, and those products are not
			// recorded in _productIds, so they can be added repeatedly. Every other case is
			// recorded, and a second add of it throws.
			if (product.IsProductWithSerialNumber && _type.Equals(PosMaterialMovementType.Delivery))
			{
				deliveryMovementItem = new EditablePosMaterialDeliveryMovementItemWithSerialNumber(_type, _currentIndex, product);
			}
			else
			{
				deliveryMovementItem = new EditablePosMaterialDeliveryMovementItemWithoutSerialNumber(_type, _currentIndex, product);
				_productIds.Add(product.ProductInternalId);
			}

			AddItem(deliveryMovementItem);

			_currentIndex++;

			return deliveryMovementItem;
		}

		public void RemoveDeliveryItem(EditablePosMaterialDeliveryMovementItem item)
		{
			if (_productIds.Contains(item.Product.ProductInternalId))
			{
				_productIds.Remove(item.Product.ProductInternalId);
			}
			RemoveItem(item);
		}
	}
}
