/*
 * Loads one order's number and its Created date by internal id when constructed, and gives lazy
 * access to the quantities of a product ordered on that order. The constructor throws when the
 * order row is missing.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class HistoricalProductOrderData
    {
        /// <summary>
        /// The date subquery orders Created log entries newest first and returns the first row, the
        /// latest one.
        /// </summary>
        private const string HistoricalProductStatement = @"
         select Order_tab.ORD_OrderID as OrderNumber,
                (select Order_tabLog_C.ORDL_Date
                   from Order_tabLog as Order_tabLog_C
                  where Order_tabLog_C.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog_C.ORDL_Status = @statusCreated
                  order by Order_tabLog_C.ORDL_Date desc
                ) as Date
           from Order_tab
          where Order_tab.ORD_TID = @ordTid";

        private readonly Lazy<HistoricalProductOrderedQuantityCollection> _historicallyOrderedQuantities;

        public DateTime Date { get; internal set; }
        public string OrderNumber { get; internal set; }

        public HistoricalProductOrderedQuantityCollection HistoricallyOrderedQuantities
        {
            get { return _historicallyOrderedQuantities.Value; }
        }

        /// <summary>
        /// Runs the query at once through the current database context, so a missing order fails
        /// here and not on first property access.
        /// </summary>
        internal HistoricalProductOrderData(int orderInternalId, Product product)
        {
            var database = DatabaseContext.Current.Database;
            
            var converter = new OrderStatusToDbValueConverter();
            using (var dataReaderRow = database.ExecuteQueryTopOne(HistoricalProductStatement, true, new DbStringParameter("statusCreated", converter.Convert(OrderStatus.Created)), new DbIntParameter("ordTid", orderInternalId)))
            {
                // No row means the order id does not exist.
                if (dataReaderRow == null)
                    throw new Infrastructure.RecordNotFoundException();
                FillFieldsFromDataReader(dataReaderRow);
            }

            // The quantity collection is built only when HistoricallyOrderedQuantities is first
            // read, then reused.
            _historicallyOrderedQuantities = new Lazy<HistoricalProductOrderedQuantityCollection>(() => new HistoricalProductOrderedQuantityCollection(orderInternalId, product));
        }


        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // An order with no Created log entry gets default(DateTime), not null.
            Date = dataReaderRow.GetDateTimeValue("Date").GetValueOrDefault();
            OrderNumber = dataReaderRow.GetStringValue("OrderNumber", true);
        }
    }
}
