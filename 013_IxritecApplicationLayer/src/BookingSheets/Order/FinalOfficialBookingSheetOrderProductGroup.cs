/*
 * Wraps a business-layer group of final official order products for the application layer. Create
 * loads the group's products and marks the group virtual when it holds exactly one. It also sums
 * their confirmed quantities, converted to the group unit, into ConfirmedQty. GetProductsAsync
 * loads the products again with a filled-only filter, keeps that collection in a field and returns
 * wrapped products. IsEmpty reads that field, so it depends on GetProductsAsync having run first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.BookingSheets.Order;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
	public class FinalOfficialBookingSheetOrderProductGroup : BookingSheetProductGroup
	{
		private readonly Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProductGroup
			_finalOfficialBookingSheetOrderProductGroup;

		private readonly BookingSheetDefinition _bookingSheetDefinition;

		/// <summary>
		/// Assigned only inside GetProductsAsync and null until then.
		/// </summary>
		private FinalOfficialBookingSheetOrderProductCollection _finalOfficialBookingSheetOrderProducts;

		private FinalOfficialBookingSheetOrderProductGroup(
			Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProductGroup
				finalOfficialBookingSheetOrderProductGroup, BookingSheetDefinition bookingSheetDefinition,
			string commonGroupIdentificator, bool isVirtual) : base(finalOfficialBookingSheetOrderProductGroup,
			commonGroupIdentificator, isVirtual)
		{
			_finalOfficialBookingSheetOrderProductGroup = finalOfficialBookingSheetOrderProductGroup;
			_bookingSheetDefinition = bookingSheetDefinition;
		}

		[MaxCountOfDigits(10)]
		[MaxCountOfDecimalPlaces(3)]
		public decimal ConfirmedQty { get; private set; }

		[MaxCountOfDigits(14)]
		[MaxCountOfDecimalPlaces(4)]
		public decimal ConfirmedRebate =>
			_finalOfficialBookingSheetOrderProductGroup.ConfirmedRebate.GetValueOrDefault();


		public decimal? ConfirmedValue => _finalOfficialBookingSheetOrderProductGroup.ConfirmedValue;

		public async Task<CollectionPresenter<FinalOfficialBookingSheetOrderProduct>> GetProductsAsync()
		{
			var finalOfficialBookingSheetOrderProducts =
				new List<FinalOfficialBookingSheetOrderProduct>();

			await CustomTaskScheduler.Schedule(() =>
            {
                // The collection is kept in the field so IsEmpty can inspect it later, then
                // LoadItems applies the filter. Each product is wrapped with the group's Unit
                // string as its group unit.
                _finalOfficialBookingSheetOrderProducts =
                        _finalOfficialBookingSheetOrderProductGroup.FinalOfficialBookingSheetOrderProducts;
                LoadItems();

                finalOfficialBookingSheetOrderProducts = _finalOfficialBookingSheetOrderProducts.Select(
                        finalBookingSheetOrderProduct => FinalOfficialBookingSheetOrderProduct.Create(finalBookingSheetOrderProduct,
                            this._bookingSheetDefinition,
                            this._finalOfficialBookingSheetOrderProductGroup.Unit))
                    .ToList();
            });

            return new CollectionPresenter<FinalOfficialBookingSheetOrderProduct>
                (finalOfficialBookingSheetOrderProducts);
		}

		internal override bool IsEmpty()
		{
			// Returns true when every product's confirmed quantity is zero, negative or null; an
			// empty collection also yields true.
			return _finalOfficialBookingSheetOrderProducts.All(product => product.ConfirmedQty.GetValueOrDefault() <= 0);
		}

		[SchedulerInvocationRequired]
		internal static FinalOfficialBookingSheetOrderProductGroup Create(
			Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProductGroup
				finalBookingSheetOrderProductGroup, BookingSheetDefinition bookingSheetDefinition,
			string commonGroupIdentificator)
		{
			var finalBookingSheetOrderProductsCollection =
				finalBookingSheetOrderProductGroup.FinalOfficialBookingSheetOrderProducts;
			finalBookingSheetOrderProductsCollection.LoadItems();
			// Only a group holding exactly one product is virtual; zero products or two or more
			// give false.
			var isVirtual = finalBookingSheetOrderProductsCollection.Count() == 1;

			var finalBookingSheetOrderProductGroup1 = new FinalOfficialBookingSheetOrderProductGroup
				(finalBookingSheetOrderProductGroup, bookingSheetDefinition, commonGroupIdentificator, isVirtual);

			var finalOfficialBookingSheetOrderProducts =
				finalBookingSheetOrderProductGroup.FinalOfficialBookingSheetOrderProducts;
			finalOfficialBookingSheetOrderProducts.LoadItems();
			// Example: one product confirming 4 of a Qty 6 unit in a Qty 12 group package and
			// another confirming 3 in the group package itself contribute 2 and 3, so ConfirmedQty
			// is 5. This sum runs over the collection loaded without the filled-only filter.
			finalBookingSheetOrderProductGroup1.ConfirmedQty = finalOfficialBookingSheetOrderProducts.Select(
                product => FinalOfficialBookingSheetOrderProduct.Create(product, bookingSheetDefinition,
	                finalBookingSheetOrderProductGroup.Unit))
                    .Select(x => x.GetConfirmedQuantyToGroupUnit()).Sum();
			return finalBookingSheetOrderProductGroup1;
		}

		private void LoadItems()
		{
			// With no collection assigned there is nothing to load. Otherwise the filter built
			// here, set up through FilterFilledBookingSheetOrderProductsOnly, is passed to
			// LoadItems.
			if (_finalOfficialBookingSheetOrderProducts != null)
			{
				var orderProductCollectionFilterBuilder =
					new FinalBookingSheetOrderProductCollectionFilterBuilder();
				orderProductCollectionFilterBuilder.FilterFilledBookingSheetOrderProductsOnly(null);
				_finalOfficialBookingSheetOrderProducts.LoadItems(orderProductCollectionFilterBuilder);
			}
		}
	}
}
