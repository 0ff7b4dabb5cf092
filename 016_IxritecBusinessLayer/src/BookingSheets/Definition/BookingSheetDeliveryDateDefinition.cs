/*
 * Holds one delivery date of a product within a booking sheet product group. The full constructor
 * reads it by id from BookingSheetProductDelDate, while the empty constructor leaves both
 * properties null.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public class BookingSheetDeliveryDateDefinition
    {
        public DateTime? Date { get; private set; }
        public int? DeliveryDateInternalId { get; private set; }

        private const string BookingSheetDeliveryDateStatement = @"
         select BookingSheetProductDelDate.BSPDD_ID as DeliveryDateInternalId,
                BookingSheetProductDelDate.BSPDD_DeliveryDate as Date
           from BookingSheetProductDelDate
          where BookingSheetProductDelDate.BSPG_ID = @productGroupId
            and BookingSheetProductDelDate.PRD_ID = @productId
            and BookingSheetProductDelDate.BSPDD_ID = @deliveryDateId";

        /// <summary>
        /// All three ids must match a single row; otherwise RecordNotFoundException is thrown.
        /// </summary>
        internal BookingSheetDeliveryDateDefinition(int productGroupInternalId, int productInternalId, int deliveryDateId)
        {

            using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(BookingSheetDeliveryDateStatement, true,
                           new DbIntParameter("productGroupId", productGroupInternalId),
                           new DbIntParameter("productId", productInternalId),
                           new DbIntParameter("deliveryDateId", deliveryDateId)))
            {
                if (readerRow == null)
                    throw new RecordNotFoundException();
                FillFieldsFromDataReader(readerRow);
            }

        }

        /// <summary>
        /// Leaves Date and DeliveryDateInternalId null; the delivery date collection uses this for
        /// rows that have no delivery date.
        /// </summary>
        internal BookingSheetDeliveryDateDefinition()
        {
        }

        /// <summary>
        /// GetValueOrDefault turns a null column into 0 or DateTime.MinValue, so properties filled
        /// here are never null.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            DeliveryDateInternalId = readerRow.GetIntValue("DeliveryDateInternalId").GetValueOrDefault();
            Date = readerRow.GetDateTimeValue("Date").GetValueOrDefault();
        }

    }
}
