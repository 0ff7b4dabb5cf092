/*
 * Loads the delivery-date quantities of one product in one product group for one order, and
 * exposes them as a list. The database is queried lazily, only once, the first time LoadItems
 * runs. LoadItems must come before Count, the lookup methods and FilledDeliveryDates; the lookup
 * methods throw InvalidOperationException when it has not run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
	public class BookingSheetDeliveryDateCollection : IEnumerable<BookingSheetDeliveryDate>
	{
		/// <summary>
		/// Returns one row for each delivery date set up for the product in the group, earliest
		/// first. The quantity comes from this order's row for that date. If the product has no
		/// delivery dates, a single row with a null id carries the order row's final quantity. A
		/// missing order row leaves the quantity null.
		/// </summary>
		private const string DeliveryDateStatement =
				@"
         select BookingSheetProductDelDate.BSPDD_ID as DelDateInternalId,
                case when BookingSheetProductDelDate.BSPDD_ID is not null
                  then BookingSheetOrderRowDelDate.BSORDD_Qty
                  else BookingSheetOrderRow.BSOR_FinalQty
                end as Quantity
         from BookingSheetProductAssignment
            left outer join BookingSheetOrderRow
                  on BookingSheetOrderRow.BSOH_ID = @orderId
                 and BookingSheetOrderRow.BSPG_ID = BookingSheetProductAssignment.BSPG_ID
                 and BookingSheetOrderRow.PRD_ID = BookingSheetProductAssignment.PRD_ID
            left outer join BookingSheetProductDelDate
                  on BookingSheetProductDelDate.BSPG_ID = BookingSheetProductAssignment.BSPG_ID
                 and BookingSheetProductDelDate.PRD_ID = BookingSheetProductAssignment.PRD_ID
            left outer join BookingSheetOrderRowDelDate
                  on BookingSheetOrderRowDelDate.BSPG_ID = BookingSheetOrderRow.BSPG_ID 
                 and BookingSheetOrderRowDelDate.PRD_ID = BookingSheetOrderRow.PRD_ID        
                 and BookingSheetOrderRowDelDate.BSOH_ID = BookingSheetOrderRow.BSOH_ID
                 and BookingSheetOrderRowDelDate.BSORDD_DeliveryDate = BookingSheetProductDelDate.BSPDD_DeliveryDate
         where BookingSheetProductAssignment.BSPG_ID = @productGrouptId
           and BookingSheetProductAssignment.PRD_ID = @productId              
         order by BookingSheetProductDelDate.BSPDD_DeliveryDate asc";

		private readonly OfficialBookingSheetOrderProduct _officialBookingSheetOrderProduct;
		private readonly BookingSheetProductGroup _bookingSheetProductGroup;
		private readonly BookingSheetOrder _bookingSheetOrder;

		/// <summary>
		/// Filled once from the database and reused by later LoadItems calls.
		/// </summary>
		private List<BookingSheetDeliveryDate> _allDeliveryDates;
		/// <summary>
		/// The copy that Count, the lookups and the enumerator read; LoadItems rebuilds it on each
		/// call.
		/// </summary>
		private List<BookingSheetDeliveryDate> _deliveryDates;

		internal BookingSheetDeliveryDateCollection(OfficialBookingSheetOrderProduct officialBookingSheetOrderProduct, BookingSheetProductGroup bookingSheetProductGroup, BookingSheetOrder bookingSheetOrder)
		{
			_officialBookingSheetOrderProduct = officialBookingSheetOrderProduct;
			_bookingSheetProductGroup = bookingSheetProductGroup;
			_bookingSheetOrder = bookingSheetOrder;
		}

		internal bool IsLoaded { get; private set; }

		/// <summary>
		/// Keeps only entries with a quantity, as a new list on each read. It relies on
		/// _allDeliveryDates, which is null until LoadItems has run.
		/// </summary>
		internal List<BookingSheetDeliveryDate> FilledDeliveryDates
		{
			get
			{
				return _allDeliveryDates.Where(x => x.Quantity.HasValue)
					.ToList();
			}
		}

		/// <summary>
		/// Returns the delivery-date ids in date order. The id is null for the single entry of a
		/// product without delivery dates.
		/// </summary>
		public IEnumerable<int?> LoadItems()
		{
			InitProductGroup();
			_deliveryDates = _allDeliveryDates.ToList();
			IsLoaded = true;
			return _deliveryDates.Select(x => x.DeliveryDateInternalId);
		}

		public int Count()
		{
			if (!IsLoaded)
			{
				throw new InvalidOperationException();
			}

			return _deliveryDates.Count;
		}

		/// <summary>
		/// Returns null when no entry has the given id.
		/// </summary>
		public BookingSheetDeliveryDate GetBookingSheetDeliveryDate(int deliveryDateInternalId)
		{
			if (!IsLoaded)
			{
				throw new InvalidOperationException();
			}

			return _deliveryDates.FirstOrDefault(x => x.DeliveryDateInternalId == deliveryDateInternalId);
		}

		/// <summary>
		/// An index outside 0 to Count()-1 makes the list throw ArgumentOutOfRangeException.
		/// </summary>
		public BookingSheetDeliveryDate GetBookingSheetDeliveryDateAtIndex(int index)
		{
			if (!IsLoaded)
			{
				throw new InvalidOperationException();
			}

			return _deliveryDates[index];
		}

		/// <summary>
		/// Reads _deliveryDates, which LoadItems sets, but does not check IsLoaded.
		/// </summary>
		public IEnumerator<BookingSheetDeliveryDate> GetEnumerator()
		{
			return _deliveryDates.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private void InitProductGroup()
		{
			// The null check makes the query run only on the first call. Later calls keep the same
			// objects, so quantities edited on them survive a reload.
			if (_allDeliveryDates == null)
			{
				_allDeliveryDates = new List<BookingSheetDeliveryDate>();
				using (var reader = DatabaseContext.Current.Database.ExecuteQuery(
					DeliveryDateStatement,
					true,
					new DbIntParameter("productGrouptId", _bookingSheetProductGroup.ProductGroupInternalId),
					new DbIntParameter("productId", _officialBookingSheetOrderProduct.Product.ProductInternalId),
					new DbIntParameter("orderId", _bookingSheetOrder.BookingSheetOrderInternalId)))
				{
					foreach (DbDataReaderData readerData in reader)
					{
						var deliveryDateId = readerData.GetIntValue("DelDateInternalId");
						// A row without a delivery-date id becomes the quantity-only entry. Any
						// other row also carries the group id and the date id.
						var add = deliveryDateId == null
							? new BookingSheetDeliveryDate(_officialBookingSheetOrderProduct, readerData.GetDecimalValue("Quantity"))
							: new BookingSheetDeliveryDate(_officialBookingSheetOrderProduct, _bookingSheetProductGroup.ProductGroupInternalId, deliveryDateId.Value, readerData.GetDecimalValue("Quantity"));

						_allDeliveryDates.Add(add);
					}
				}
			}
		}
	}
}
