/*
 * Loads one read-only final quantity for a product of a product group within a booking sheet
 * order. It reads from one of two sources: a specific delivery-date row, or the order row itself
 * when no delivery date is involved. Each constructor runs one query that returns at most one row.
 * A constructor throws RecordNotFoundException when no row matches and otherwise copies the row's
 * three columns into the properties. Both statements alias their columns to the same names, so
 * FillFieldsFromDataReader serves both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Territories;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class FinalBookingSheetDeliveryDate
    {
        /// <summary>
        /// All four keys must match, so a delivery date id belonging to another order, group or
        /// product finds nothing.
        /// </summary>
        private const string BookingSheetDeliveryDateStatement = @"
         select BookingSheetOrderRowDelDate.BSORDD_ID as FinalDeliveryDateInternalId, 
                BookingSheetOrderRowDelDate.BSORDD_DeliveryDate as DeliveryDate,
                BookingSheetOrderRowDelDate.BSORDD_Qty as Quantity 
           from BookingSheetOrderRowDelDate
          where BookingSheetOrderRowDelDate.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderRowDelDate.BSPG_ID = @productGroupId
            and BookingSheetOrderRowDelDate.PRD_ID = @productId
            and BookingSheetOrderRowDelDate.BSORDD_ID = @deliveryDateId";

        /// <summary>
        /// Selects null for the id and the date, so an order row without delivery dates reads as a
        /// single entry carrying the row's final quantity.
        /// </summary>
        private const string OfficialBookingSheetOrderProductStatement = @"
         select null as FinalDeliveryDateInternalId, 
                null as DeliveryDate,
                BookingSheetOrderRow.BSOR_FinalQty as Quantity
           from BookingSheetOrderRow
          where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderRow.BSPG_ID = @productGroupId
            and BookingSheetOrderRow.PRD_ID = @productId";
        
        internal FinalBookingSheetDeliveryDate(FinalOfficialBookingSheetOrder finalOfficialBookingSheetOrder, FinalOfficialBookingSheetOrderProductGroup finalBookingSheetOrderProductGroup, int productInternalId, int finalDeliveryDateId)
        {
            // The using block disposes the row once the fields are copied, so nothing can be read
            // from it afterwards.
            using(DbDataReaderRow finalBookingSheetOrderDeliveryDateRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(BookingSheetDeliveryDateStatement, true,
                                                                                                                        new DbIntParameter("bookingSheetOrderId", finalOfficialBookingSheetOrder.BookingSheetOrderInternalId),
                                                                                                                        new DbIntParameter("productGroupId", finalBookingSheetOrderProductGroup.ProductGroupInternalId),
                                                                                                                        new DbIntParameter("productId", productInternalId),
                                                                                                                        new DbIntParameter("deliveryDateId", finalDeliveryDateId)))
            {
                // A null row means nothing matched. Throwing here means the object is never left
                // half-filled.
                if (finalBookingSheetOrderDeliveryDateRow == null)
                {
                    throw new RecordNotFoundException();
                }
                
                this.FillFieldsFromDataReader(finalBookingSheetOrderDeliveryDateRow);
            }
        }
        
        /// <summary>
        /// Order-row case: afterwards FinalDeliveryDateInternalId and Date are both null.
        /// </summary>
        internal FinalBookingSheetDeliveryDate(FinalOfficialBookingSheetOrder finalOfficialBookingSheetOrder, FinalOfficialBookingSheetOrderProductGroup finalBookingSheetOrderProductGroup, int productInternalId) 
        {
            using(DbDataReaderRow finalBookingSheetOrderDeliveryDateRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(OfficialBookingSheetOrderProductStatement, true,
                                                                                                                        new DbIntParameter("bookingSheetOrderId", finalOfficialBookingSheetOrder.BookingSheetOrderInternalId),
                                                                                                                        new DbIntParameter("productGroupId", finalBookingSheetOrderProductGroup.ProductGroupInternalId),
                                                                                                                        new DbIntParameter("productId", productInternalId)))
            {
                if (finalBookingSheetOrderDeliveryDateRow == null)
                {
                    throw new RecordNotFoundException();
                }
                
                this.FillFieldsFromDataReader(finalBookingSheetOrderDeliveryDateRow);
            }
        }
        
        /// <summary>
        /// Null exactly when the object was loaded from the order row, because the delivery-date
        /// query matches on a given id.
        /// </summary>
        public int? FinalDeliveryDateInternalId { get; private set; }
        
        public DateTime? Date { get; private set; }

        public decimal Quantity { get; private set; }
        
        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            this.FinalDeliveryDateInternalId = readerRow.GetIntValue("FinalDeliveryDateInternalId");
            this.Date = readerRow.GetDateTimeValue("DeliveryDate");
            // A null quantity becomes 0, so callers cannot tell a missing quantity from a real
            // zero.
            this.Quantity = readerRow.GetDecimalValue("Quantity").GetValueOrDefault();
        }
    }
}
