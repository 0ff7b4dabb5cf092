/*
 * Holds one delivery-date quantity of an official order product and keeps the owning product in
 * step with it. Every change made through Quantity makes the product recalculate its confirmed
 * quantity.
 */
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
	public class BookingSheetDeliveryDate: BookingSheetDeliveryDateDefinition
	{
		private readonly OfficialBookingSheetOrderProduct _officialBookingSheetOrderProduct;

		private decimal? _quantity;

		internal BookingSheetDeliveryDate(OfficialBookingSheetOrderProduct officialBookingSheetOrderProduct, int productGroupInternalId, int deliveryDateId, decimal? quantity)
			: base(productGroupInternalId, officialBookingSheetOrderProduct.Product.ProductInternalId, deliveryDateId)
		{
			_officialBookingSheetOrderProduct = officialBookingSheetOrderProduct;
			_quantity = quantity;
		}

		/// <summary>
		/// Used for an order row of a product that has no delivery dates, so no group, product or
		/// date ids are passed to the base.
		/// </summary>
		internal BookingSheetDeliveryDate(OfficialBookingSheetOrderProduct officialBookingSheetOrderProduct, decimal? quantity)
		{
			_officialBookingSheetOrderProduct = officialBookingSheetOrderProduct;
			_quantity = quantity;
		}

		public decimal? Quantity
		{
			get
			{
				return _quantity;
			}
			// Stores the value first, because RecalculateConfirmedQty runs right after and may
			// read the new quantity.
			set
			{
				_quantity = value;
				_officialBookingSheetOrderProduct.RecalculateConfirmedQty();
			}
		}
	}
}
