/*
 * Copies an existing order into a new draft order by running three INSERT ... SELECT statements
 * inside one database transaction. The statements copy the header row in Order_tab, its extension
 * row in Order_tabExt and every item row in OrderRow, each under a newly generated internal id.
 * Both internal overloads only choose where the customer, trip, user and activity id come from,
 * then hand off to the private overload that does the work. When a template id is given, the
 * delivery date, delivery, identifier and PO number columns are written as null instead of being
 * copied from the original.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.WorkingDay;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    internal class CopyOrderRepository
    {
        private const string CopyOrderStatement = @"
         insert into Order_tab (
             ORD_TID, 
             ORD_OrderID, 
             CUS_ID, 
             DST_ID,
             ORD_TYPE, 
             ORD_DELIVERYDATE, 
             ORD_DELIVERY, 
             USR_ID, 
             APP_ID,  
             ORD_TemplateInternalID, 
             ORD_TOTAL, 
             ORD_TOTALD, 
             ORD_TOTALR, 
             ORD_ROUNDSUM, 
             ORD_STATUS, 
             ORD_FLAGS, 
             ORD_BILLTO_ID, 
             ORD_SHIPTO_ID, 
             ORD_PAYER_ID, 
             ORD_TOTALWEIGHT,
             ORD_TOTALVOLUME, 
             ORD_COSTCENTER,  
             ORD_CL1, 
             ORD_CL2, 
             ORD_CL3, 
             ORD_CL4, 
             ORD_CL5, 
             ORD_CL6, 
             ORD_LastChange, 
             ORD_INTTYPE, 
             ST_ID, 
             PT_ID,
             TRIP_ID) 
         select @newOrdTid,
               null, 
               @customerId,   
               Order_tab.DST_ID,
               @orderType,
               %ORDER_DELIVERYDATE%, 
               %ORDER_DELIVERY%, 
               @userId,
               @appId,
               @templateOrdTid, 
               Order_tab.ORD_TOTAL, 
               Order_tab.ORD_TOTALD, 
               Order_tab.ORD_TOTALR, 
               Order_tab.ORD_ROUNDSUM, 
               @draftStatus, 
               Order_tab.ORD_FLAGS, 
               Order_tab.ORD_BILLTO_ID, 
               Order_tab.ORD_SHIPTO_ID, 
               Order_tab.ORD_PAYER_ID, 
               Order_tab.ORD_TOTALWEIGHT,
               Order_tab.ORD_TOTALVOLUME, 
               Order_tab.ORD_COSTCENTER, 
               Order_tab.ORD_CL1, 
               Order_tab.ORD_CL2, 
               Order_tab.ORD_CL3, 
               Order_tab.ORD_CL4, 
               Order_tab.ORD_CL5, 
               Order_tab.ORD_CL6, 
               @currentDateTime, 
               Order_tab.ORD_INTTYPE, 
               Order_tab.ST_ID, 
               Order_tab.PT_ID,
               @tripId 
          from Order_tab
         where Order_tab.ORD_TID = @originalOrdTid";

        /// <summary>
        /// Copies the extension row of the original under the new id. %ORDER_IDENTIFIER% and
        /// %ORDER_CUSID% fill ORDE_Identifier and ORDE_PONumber and must be replaced before
        /// execution. If the original has no extension row, none is created.
        /// </summary>
        private const string CopyOrderExtStatement = @"
         insert into Order_tabExt (
               ORD_TID,
               ORDE_Identifier, 
               ORDE_PONumber, 
               ORDE_LRESERVED, 
               ORDE_TRESERVED, 
               ORDE_NRESERVED, 
               ORDE_NOTE) 
         select @newOrdTid,
                %ORDER_IDENTIFIER%,
                %ORDER_CUSID%, 
                Order_tabExt.ORDE_LRESERVED, 
                Order_tabExt.ORDE_TRESERVED, 
                Order_tabExt.ORDE_NRESERVED, 
                Order_tabExt.ORDE_NOTE
         from Order_tabExt 
        where Order_tabExt.ORD_TID = @originalOrdTid";

        /// <summary>
        /// Copies every item row of the original to the new order id and keeps ORDR_ID and
        /// ORDR_SEQNO, so the copy has the same item numbering and sequence. ORDR_FLAGS is reset to
        /// 0 rather than copied.
        /// </summary>
        private const string CopyOrderItemsStatement = @"
         insert into OrderRow (
               ORD_TID, 
               ORDR_ID, 
               ORDR_SEQNO, 
               PRD_ID, 
               ORDR_QTY, 
               ORDR_UNIT, 
               ORDR_UnitPrice, 
               ORDR_TOTAL, 
               ORDR_ProductName, 
               ORDR_ProductLongName,
               ORDR_TAXP, 
               ORDR_TAXS, 
               ORDR_FLAGS, 
               ORDR_UNITQTY, 
               ORDR_NOTE, 
               ORDR_WEIGHT, 
               ORDR_EUCLASS, 
               ORDR_LRESERVED, 
               ORDR_TRESERVED, 
               ORDR_DISDESC, 
               ORDR_TOTALR, 
               ORDR_NRESERVED,
               ORDR_VOLUME, 
               ORDR_TYPE, 
               ORDR_CL1, 
               ORDR_CL2, 
               ORDR_CL3, 
               ORDR_CL4, 
               ORDR_CL5, 
               ORDR_CL6,
               ORDR_INTTYPE, 
               ORDR_SUBTOTAL1, 
               ORDR_SUBTOTAL2, 
               ORDR_SUBTOTAL3, 
               ORDR_SUBTOTAL4, 
               ORDR_SUBTOTAL5)
         select @newOrdTid, 
                OrderRow.ORDR_ID, 
                OrderRow.ORDR_SEQNO, 
                OrderRow.PRD_ID, 
                OrderRow.ORDR_QTY,
                OrderRow.ORDR_UNIT,
                OrderRow.ORDR_UnitPrice,
                OrderRow.ORDR_TOTAL,
                OrderRow.ORDR_ProductName,
                OrderRow.ORDR_ProductLongName, 
                OrderRow.ORDR_TAXP, 
                OrderRow.ORDR_TAXS, 
                0, 
                OrderRow.ORDR_UNITQTY, 
                OrderRow.ORDR_NOTE,
                OrderRow.ORDR_WEIGHT, 
                OrderRow.ORDR_EUCLASS, 
                OrderRow.ORDR_LRESERVED,
                OrderRow.ORDR_TRESERVED,
                OrderRow.ORDR_DISDESC,
                OrderRow.ORDR_TOTALR,
                OrderRow.ORDR_NRESERVED,
                OrderRow.ORDR_VOLUME, 
                OrderRow.ORDR_TYPE, 
                OrderRow.ORDR_CL1, 
                OrderRow.ORDR_CL2, 
                OrderRow.ORDR_CL3, 
                OrderRow.ORDR_CL4, 
                OrderRow.ORDR_CL5, 
                OrderRow.ORDR_CL6, 
                OrderRow.ORDR_INTTYPE,  
                OrderRow.ORDR_SUBTOTAL1, 
                OrderRow.ORDR_SUBTOTAL2, 
                OrderRow.ORDR_SUBTOTAL3, 
                OrderRow.ORDR_SUBTOTAL4, 
                OrderRow.ORDR_SUBTOTAL5 
         from OrderRow 
        where OrderRow.ORD_TID= @originalOrdTid";


        /// <summary>
        /// Takes customer, trip and user from the activity and stores the activity's internal id in
        /// the new order's APP_ID column.
        /// </summary>
        internal OrderDraft OrderCopyToOrderDraft(Order originalOrder, CodelistItem orderType,
            CustomerActivity activity, int? templateInternalId = null)
        {
            return OrderCopyToOrderDraft(originalOrder, orderType, activity.Customer, activity.Trip,
                activity.User, activity.GetActivityInternalId(), templateInternalId);
        }

        /// <summary>
        /// Variant without an activity, so APP_ID of the copy is written as null.
        /// </summary>
        internal OrderDraft OrderCopyToOrderDraft(Order originalOrder, CodelistItem orderType,
            Customer customer, Trip trip, User user, int? templateInternalId = null)
        {
            return OrderCopyToOrderDraft(originalOrder, orderType, customer, trip, user, null,
                templateInternalId);
        }

        /// <summary>
        /// Runs all three inserts in one transaction and returns a draft pointing at the new id.
        /// orderCopy is assigned only as the last step inside the transaction delegate.
        /// </summary>
        private OrderDraft OrderCopyToOrderDraft(Order originalOrder, CodelistItem orderType, Customer customer, Trip trip,
          User user, int? activityInternalId, int? templateInternalId)
        {
            OrderDraft orderCopy = null;

            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // The new id is generated first because all three statements use it as ORD_TID,
                // which links the header, extension and item rows of the copy.
                var generator = new DatabaseIdGenerator(user.Device);
                int newOrdTid = generator.GenerateTabId(DatabaseTable.OrderInternalId);

                // Only fixed column names or the literal null are spliced into the SQL, never
                // caller data. Example: with templateInternalId = 5, both placeholders become null
                // and the draft has no delivery date. With templateInternalId = null, the
                // original's values are copied.
                string orderStatement =
                    CopyOrderStatement.Replace("%ORDER_DELIVERYDATE%",
                        templateInternalId == null ? "Order_tab.ORD_DELIVERYDATE" : "null");
                orderStatement = orderStatement.Replace("%ORDER_DELIVERY%",
                    templateInternalId == null ? "Order_tab.ORD_DELIVERY" : "null");

                // A null orderType gives a null orderType parameter through the ?. operator. The
                // status is always OrderDraft.StatusIdentifier. The last-change time comes from
                // CurrentDateTime.Instance rather than directly from the system clock.
                DatabaseContext.Current.Database.ExecuteNonQuery(orderStatement, true,
                    new DbIntParameter("newOrdTid", newOrdTid),
                    new DbIntParameter("customerId", customer.CustomerInternalId),
                    new DbIntParameter("orderType", orderType?.CodelistItemInternalId),
                    new DbIntParameter("userId", user.UserInternalId),
                    new DbIntParameter("appId", activityInternalId),
                    new DbIntParameter("templateOrdTid", templateInternalId),
                    new DbStringParameter("draftStatus", OrderDraft.StatusIdentifier, true),
                    new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                    new DbIntParameter("originalOrdTid", originalOrder.OrderInternalId),
                    new DbIntParameter("tripId", trip.TripInternalId));

                // Same rule as the header: a template copy clears the identifier and PO number,
                // and a plain copy keeps them.
                string orderExtStatement = CopyOrderExtStatement.Replace("%ORDER_IDENTIFIER%",
                    templateInternalId == null ? "Order_tabExt.ORDE_Identifier" : "null");
                orderExtStatement = orderExtStatement.Replace("%ORDER_CUSID%",
                    templateInternalId == null ? "Order_tabExt.ORDE_PONumber" : "null");

                DatabaseContext.Current.Database.ExecuteNonQuery(orderExtStatement, true,
                    new DbIntParameter("newOrdTid", newOrdTid),
                    new DbIntParameter("originalOrdTid", originalOrder.OrderInternalId));

                // Items are copied after the header so they are inserted under an already existing
                // ORD_TID.
                DatabaseContext.Current.Database.ExecuteNonQuery(CopyOrderItemsStatement, true,
                    new DbIntParameter("newOrdTid", newOrdTid),
                    new DbIntParameter("originalOrdTid", originalOrder.OrderInternalId));

                // The returned draft gets a Customer built only from the internal id, not the
                // caller's customer instance.
                orderCopy = new OrderDraft(new Customer(customer.CustomerInternalId), newOrdTid, false);
            });

            return orderCopy;
        }
    }
}
