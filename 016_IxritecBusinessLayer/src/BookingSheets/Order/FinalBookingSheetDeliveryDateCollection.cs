/*
 * Lists the final delivery quantities of one product in one product group of a booking sheet
 * order, keyed by delivery date id. The base collection receives the key column, the joined
 * source, and extra conditions with their parameters. It asks Load to build each item from its
 * key. Because the source is an outer join, an order row with no delivery dates yields a single
 * null key. Load turns that null key into an entry holding the row's final quantity.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class FinalBookingSheetDeliveryDateCollection: BusinessObjectCollection<int?, FinalBookingSheetDeliveryDate>
    {
        /// <summary>
        /// The left outer join keeps the order row even when it has no delivery dates; for that row
        /// BSORDD_ID is null.
        /// </summary>
        private const string DeliveryDateDataSourceStatement = @"
         BookingSheetOrderRow
            left outer join BookingSheetOrderRowDelDate
                  on BookingSheetOrderRowDelDate.BSPG_ID = BookingSheetOrderRow.BSPG_ID 
                 and BookingSheetOrderRowDelDate.PRD_ID = BookingSheetOrderRow.PRD_ID       
                 and BookingSheetOrderRowDelDate.BSOH_ID = BookingSheetOrderRow.BSOH_ID";

        /// <summary>
        /// Begins with "and", so it extends a condition rather than standing alone. The three
        /// parameters passed to the base constructor bind these names.
        /// </summary>
        private const string BookingSheetDeliveryDateStatement = @"
         and BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
         and BookingSheetOrderRow.BSPG_ID = @productGroupId
         and BookingSheetOrderRow.PRD_ID = @productId";

        /// <summary>
        /// Kept because Load needs all three to build each item.
        /// </summary>
        private readonly FinalOfficialBookingSheetOrder _finalOffcialBookingSheetOrder;
        private readonly FinalOfficialBookingSheetOrderProductGroup _finalBookingSheetOrderProductGroup;
        private readonly int _productInternalId;

        internal FinalBookingSheetDeliveryDateCollection(FinalOfficialBookingSheetOrderProductGroup finalBookingSheetOrderProductGroup, FinalOfficialBookingSheetOrder finalOffcialBookingSheetOrder, int productInternalId)
            : base("BSORDD_ID", DeliveryDateDataSourceStatement, BookingSheetDeliveryDateStatement,
                   new DbIntParameter("bookingSheetOrderId", finalOffcialBookingSheetOrder.BookingSheetOrderInternalId),
                   new DbIntParameter("productGroupId", finalBookingSheetOrderProductGroup.ProductGroupInternalId),
                   new DbIntParameter("productId", productInternalId))
        {
            _finalOffcialBookingSheetOrder = finalOffcialBookingSheetOrder;
            _finalBookingSheetOrderProductGroup = finalBookingSheetOrderProductGroup;
            _productInternalId = productInternalId;
        }
        
        public FinalBookingSheetDeliveryDate GetDeliveryDate(int finalDeliveryDateInternalId)
        {
            // The int widens to int?, so this lookup cannot reach the null-key entry.
            // GetDeliveryDateAtIndex can reach it.
            return GetObjectByInternalId(finalDeliveryDateInternalId);
        }

        public FinalBookingSheetDeliveryDate GetDeliveryDateAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }
        
        protected override FinalBookingSheetDeliveryDate Load(int? primaryKey)
        {
            // A null key means the order row has no delivery dates, so the quantity comes from the
            // row's final quantity.
            if(!primaryKey.HasValue)
            {
                return new FinalBookingSheetDeliveryDate(_finalOffcialBookingSheetOrder, _finalBookingSheetOrderProductGroup, _productInternalId);
            }
            return new FinalBookingSheetDeliveryDate(_finalOffcialBookingSheetOrder, _finalBookingSheetOrderProductGroup, _productInternalId, primaryKey.Value);
        }
    }
}
