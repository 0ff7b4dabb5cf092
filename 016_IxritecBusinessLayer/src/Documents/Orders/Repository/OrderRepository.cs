/*
 * Stores an order held in an OrderDraft, together with the rows kept in temporary tables, into the
 * permanent order tables. An earlier save is replaced by deleting everything stored under the
 * order's internal id and inserting it again. SaveFinalOrder and SaveOrderDraft each run inside
 * one ExecuteWithinTransaction callback: they pick or generate the internal id, call DeleteOrder
 * for an existing one, then write header, payment term, recipients, party addresses, extension,
 * VAT totals, rows and customer inventory in a fixed sequence. A final save also writes a status
 * log entry, ordered and rejected quantity history, combo members, remembered manual discounts,
 * the customer's last-order date, budget and quota bookings, the EditableDocuments marker and
 * campaign usage. A draft save adds only a draft commitment. Row numbers restart at 1 on every
 * save, so earlier quantities are matched by row number through the dictionary
 * GetOriginalQuantities builds before DeleteOrder runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Budgets.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Products.Quota;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
   /// <summary>
   /// Holds no order data of its own: every method reads and writes through
   /// DatabaseContext.Current.Database, and the four helper fields are created once per instance in
   /// the constructor.
   /// </summary>
   internal class OrderRepository
   {
      #region Sql statements

      /// <summary>
      /// Adds one mail recipient to an order. UpdateOrderMailNotificationRecipients pairs it with
      /// InsertEditableOrderRecipient, so the same address is also listed as editable.
      /// </summary>
      private const string InsertOrderRecipient =
         @"
         insert into OrderRecipient(
         ORD_TID,
         OR_Mail,
         OR_RecipientName)
         values (
         @orderInternalId,
         @mail,
         @name)";

      /// <summary>
      /// Records which OrderRecipient addresses came from the editable list, so the next update can
      /// delete exactly those and leave the order's other recipients in place.
      /// </summary>
      private const string InsertEditableOrderRecipient =
        @"
         insert into EditableOrderMailNotificationRecipients(
         ORD_TID,
         EOMNR_Email)
         values (
         @orderInternalId,
         @mail)";

      /// <summary>
      /// Removes only those recipients of the order whose mail also appears in that order's
      /// editable list; recipients with no editable entry survive. The subquery reads
      /// EditableOrderMailNotificationRecipients, so this has to run before that list is cleared.
      /// </summary>
      private const string DeleteRequiredOrderRecipients =
         @"
         delete from OrderRecipient
         where ORD_TID = @orderInternalId
               AND OR_Mail in (SELECT EOMNR_Email FROM EditableOrderMailNotificationRecipients where ORD_TID = @orderInternalId)";

      /// <summary>
      /// Header row of an order. Values match columns by position, so a new column needs a
      /// parameter at the same place here and a matching parameter in InsertOrder.
      /// </summary>
      private const string InsertOrderStatement =
         @"
         insert into Order_tab(
         ORD_TID, 
         ORD_RealId,
         ORD_OrderID, 
         ORD_DeliveryDate, 
         ORD_Delivery, 
         ORD_Status, 
         ORD_IntType, 
         ORD_Type, 
         ORD_TemplateInternalID,
         ORD_BillTo_ID, 
         ORD_ShipTo_ID, 
         ORD_Payer_ID, 
         ORD_Total, 
         ORD_TotalD, 
         ORD_TotalR, 
         ORD_RoundSum, 
         ORD_TotalWeight, 
         ORD_TotalVolume, 
         ORD_Flags, 
         ORD_CL1, 
         ORD_CL2, 
         ORD_CL3, 
         ORD_CL4, 
         ORD_CL5, 
         ORD_CL6, 
         ORD_MarkedForSettlement,
         ORD_LastChange, 
         ORD_Printed,
         ORD_ExternalyPriced, 
         USR_ID, 
         CUS_ID, 
         DST_ID, 
         APP_ID, 
         ST_ID, 
         PT_ID,
         ORD_CostCenter,
         TRIP_ID)
         values (
         @ordTid, 
         @ordRealId,  
         @ordId, 
         @deliveryDate, 
         @deliveryNote, 
         @status, 
         @intType, 
         @type, 
         @tmpl,
         @billToId, 
         @shipToId, 
         @payerId, 
         @total, 
         @totalD, 
         @totalR, 
         @roundSum, 
         @totalWeight, 
         @totalVolume, 
         @flags, 
         @codelist1, 
         @codelist2, 
         @codelist3, 
         @codelist4, 
         @codelist5, 
         @codelist6, 
         @markedForSettlement,
         @lastChange, 
         @printed,
         @externalyPriced, 
         @userId, 
         @customerId, 
         @dstId, 
         @activityId, 
         @salesTeamId, 
         @ptId,
         @costCenter,
         @tripId)";

      /// <summary>
      /// One address snapshot per party role. ORDCI_ID holds the numeric value of
      /// OrderCustomerInfoType, so the order gets one row for each role InsertOrderCustomers is
      /// called with.
      /// </summary>
      private const string InsertCustomerInfoStatement =
         @"
         insert into Order_tabCusInfo(
         ORD_TID, 
         ORDCI_ID, 
         ORDCI_Name1, 
         ORDCI_Name2, 
         ORDCI_Name3, 
         ORDCI_Name4, 
         ORDCI_Addr1, 
         ORDCI_Addr2, 
         ORDCI_City, 
         ORDCI_ZIP, 
         ORDCI_District, 
         ORDCI_State, 
         ORDCI_Country)
         values (
         @ordTid,
         @ordciId, 
         @name1, 
         @name2, 
         @name3, 
         @name4, 
         @addr1, 
         @addr2, 
         @city, 
         @zip, 
         @district, 
         @state, 
         @country)";

      private const string InsertOrderExStatement =
         @"
         insert into Order_tabExt(
         ORD_TID, 
         ORDE_Identifier, 
         ORDE_PONumber, 
         ORDE_TReserved, 
         ORDE_LReserved, 
         ORDE_NReserved, 
         ORDE_Note)
         values (
         @ordTid,
         @identifier, 
         @cusID, 
         @tReserved, 
         @lReserved, 
         @nReserved, 
         @note)";

      /// <summary>
      /// Returns one more than the largest ORDL_Date logged for the order. For an order with no log
      /// rows, coalesce yields 0, so the result is 1.
      /// </summary>
      private const string GetNextOrderLogStatement =
         @"
         select coalesce(max(Order_tabLog.ORDL_Date), 0) + 1 as NextId
           from Order_tabLog
          where Order_tabLog.ORD_TID = @ordTid";

      private const string InsertOrderLogStatement =
         @"
         insert into Order_tabLog(
         ORD_TID,
         ORDL_GUID, 
         ORDL_Status, 
         ORDL_Date, 
         ORDL_Reason,
         ORDL_Flags, 
         ORDL_TReserved, 
         ORDL_LReserved, 
         ORDL_NReserved,
         ORDL_Signature)
         values (
         @ordTid,
         @guId,
         @ordlId, 
         @date, 
         @reason,
         @flags, 
         @tReserved, 
         @lReserved, 
         @nReserved,
         @signature)";

      private const string InsertOrderPaymentTermStatement =
         @"
         insert into Order_tabPaymentTerm(
         ORD_TID, 
         ORDPT_RealID, 
         ORDPT_Desc, 
         ORDPT_IntType, 
         ORDPT_Due, 
         ORDPT_EOM, 
         ORDPT_GenerateReceivable, 
         ORDPT_TReserved, 
         ORDPT_LReserved, 
         ORDPT_NReserved)
         select @ordTid,
                PT_RealID, 
                PT_Desc, 
                PT_IntType, 
                PT_Due, 
                PT_EOM, 
                PT_GenerateReceivable, 
                PT_TReserved, 
                PT_LReserved, 
                PT_NReserved
         from PaymentTerm 
         where PaymentTerm.PT_ID = @ptId";

      /// <summary>
      /// One row per VAT total of the order, as held by the pricing repository.
      /// </summary>
      private const string InsertOrderVatStatement =
         @"
         insert into OrderVat(
         ORD_TID,
         OV_VATType, 
         OV_VATP, 
         OV_Total, 
         OV_VATS)
         values (
         @ordTid,
         @ordVATType,
         @vatP, 
         @total, 
         @vatS)";

      /// <summary>
      /// Quantity history entry addressed by order, row number and status; ORDRQ_ID holds an
      /// OrderItemQtyStatus value. It also holds an optional change-reason codelist reference.
      /// </summary>
      private const string InsertOrderRowsQtyStatement =
         @"
         insert into OrderRowQty(
         ORD_TID,
         ORDR_ID, 
         ORDRQ_ID, 
         ORDRQ_Qty, 
         ORDRQ_Unit,
         ORDRQ_UnitQty,
         CL_ID_Reason,
         CL_Key_Reason)
         values (
         @ordTid,
         @orderItemInternalId,
         @orderItemQtyStatus, 
         @orderedQuantity, 
         @orderedUnit,
         @orderedUnitQty,
         @changeReasonType,
         @changeReasonValue)";

      /// <summary>
      /// Overwrites quantity, unit and reason of the entry for one order, row number and status. It
      /// is used instead of the insert when that entry already exists, which happens when
      /// DeleteOrder kept OrderRowQty.
      /// </summary>
      private const string UpdateOrderRowsQtyStatement =
         @"
         update OrderRowQty
         set ORDRQ_Qty = @orderedQuantity,
             ORDRQ_Unit = @orderedUnit, 
             ORDRQ_UnitQty = @orderedUnitQty,
             CL_Key_Reason = @changeReasonValue, 
             CL_ID_Reason = @changeReasonType
         where ORD_TID = @ordTid
           and ORDR_ID = @orderItemInternalId
           and ORDRQ_ID = @orderItemQtyStatus";

      /// <summary>
      /// ORDR_IntType is written as the constant 1 for every row. ORDR_ID and ORDR_SeqNo both
      /// receive the same running row number from InsertOrderRows.
      /// </summary>
      private const string InsertOrderRowStatement =
         @"
         insert into OrderRow(
         ORD_TID,                       
         ORDR_ID, 
         ORDR_SeqNo, 
         PRD_ID, 
         ORDR_ProductName, 
         ORDR_ProductLongName, 
         MA_ID,
         ORDR_MarkActName,
         ORDR_CampaignProduct,
         ORDR_Qty, 
         ORDR_Unit, 
         ORDR_UnitQTY,
         ORDR_UnitPrice, 
         ORDR_TaxP, 
         ORDR_TaxS, 
         ORDR_TaxP2, 
         ORDR_TaxS2, 
         ORDR_TaxP3, 
         ORDR_TaxS3, 
         ORDR_Total, 
         ORDR_TotalR, 
         ORDR_EUClass, 
         ORDR_Weight, 
         ORDR_Volume, 
         ORDR_IntType, 
         ORDR_Type, 
         ORDR_DisDesc, 
         ORDR_Subtotal1, 
         ORDR_Subtotal2, 
         ORDR_Subtotal3, 
         ORDR_Subtotal4, 
         ORDR_Subtotal5, 
         ORDR_Flags, 
         ORDR_CL1, 
         ORDR_CL2, 
         ORDR_CL3, 
         ORDR_CL4, 
         ORDR_CL5, 
         ORDR_CL6, 
         ORDR_TReserved, 
         ORDR_LReserved, 
         ORDR_NReserved, 
         ORDR_Note)
         values (
         @ordTid,
         @orderItemInternalId, 
         @sequenceNumber, 
         @productInternalId, 
         @productName, 
         @productLongName, 
         @campaignId,
         @campaignName,
         @campaignProductType,
         @quantity, 
         @uoM, 
         @eachesPerUoM,
         @priceOfEach, 
         @vatRate, 
         @vatValue, 
         @vatRate2, 
         @vatValue2,
         @vatRate3, 
         @vatValue3,
         @totalValueWithoutVAT, 
         @totalValueWithoutDiscountsAndVAT, 
         @productEUClass, 
         @uoMWeight, 
         @uoMVolume, 
         1, 
         @orderItemType, 
         @disDesc, 
         @subtotal1, 
         @subtotal2, 
         @subtotal3, 
         @subtotal4, 
         @subtotal5, 
         @flags, 
         @codelist1, 
         @codelist2, 
         @codelist3, 
         @codelist4, 
         @codelist5, 
         @codelist6, 
         @rservedText, 
         @reservedInteger, 
         @reservedDecimal, 
         @note)";

      /// <summary>
      /// Component lines of a combo row, numbered from 1 within their parent row. ORCM_RealId is
      /// written as null for every component.
      /// </summary>
      private const string InsertOrderRowComboMemberStatement =
         @"
         insert into OrderRowComboMember(
         ORD_TID,
         ORDR_ID,
         ORCM_ID,
         ORCM_RealId,
         PRD_ID, 
         ORCM_ProductName, 
         ORCM_ProductLongName,
         ORCM_Qty,
         ORCM_Unit,
         ORCM_UnitQTY,
         ORCM_UnitPrice,
         ORCM_TaxP,
         ORCM_TaxS,
         ORCM_TaxP2,
         ORCM_TaxS2,
         ORCM_TaxP3,
         ORCM_TaxS3,
         ORCM_Total,
         ORCM_TotalR,
         ORCM_DisDesc,
         ORCM_Subtotal1,
         ORCM_Subtotal2,
         ORCM_Subtotal3,
         ORCM_Subtotal4,
         ORCM_Subtotal5)
         values (
         @ordTid,
         @orderItemInternalId,
         @orderItemMemberInternalId, 
         null, 
         @productInternalId,
         @productName,
         @productLongName,
         @quantity,
         @uoM,
         @eachesPerUoM,
         @priceOfEach, 
         @vatRate, 
         @vatValue, 
         @vatRate2, 
         @vatValue2,
         @vatRate3, 
         @vatValue3,
         @totalValueWithoutVAT, 
         @totalValueWithoutDiscountsAndVAT, 
         @disDesc, 
         @subtotal1, 
         @subtotal2, 
         @subtotal3, 
         @subtotal4, 
         @subtotal5)";

      /// <summary>
      /// Scheduled delivery split of a row: one entry per date, each with its quantity.
      /// </summary>
      private const string InsertOrderRowDeliveryDateStatement =
         @"
         insert into OrderRowDeliveryDate(
         ORD_TID,
         ORDR_ID,
         ORDRDD_DeliveryDate,
         ORDRDD_Qty)
         values (
         @ordTid,
         @orderItemInternalId,
         @deliveryDate, 
         @quantity)";

      /// <summary>
      /// Remembers the last manually entered value per discount, product, customer, sales team,
      /// order type and row type. The codelist ids OrderType and OrderRowType are stored next to
      /// their keys.
      /// </summary>
      private const string InsertProdDiscountLastRowValueStatement =
         @"
         insert into ProdDiscountLastRowValue (
            PRDD_ID,
            CUS_ID,
            ST_ID,
            PRD_ID,
            ORD_Type_CL_ID,
            ORD_Type_CL_Key,
            ORDR_Type_CL_ID,
            ORDR_Type_CL_Key,
            PDLRV_Value)
         values (
            @discountId,
            @customerId,
            @salesTeamId,
            @productId,
            @ordTypeId,
            @ordTypeKey,
            @ordRowTypeId,
            @ordRowTypeKey,
            @value)";

      /// <summary>
      /// Inventory count the customer holds of a product, tied to the order that recorded it. CI_ID
      /// comes from DatabaseIdGenerator.
      /// </summary>
      private const string InsertOrderCustomerProductInventoryStatement =
         @"
         insert into CustomerInventory(
         CI_ID,
         ORD_TID,                       
         CUS_ID, 
         PRD_ID, 
         CI_Quantity, 
         CI_Unit, 
         CI_UnitQty)
         values (
         @customerInventoryInternalId,
         @ordTid,
         @customerInternalId, 
         @productInternalId, 
         @quantity, 
         @unitName, 
         @unitQty)";

      /// <summary>
      /// Changes an existing inventory entry found by its own id, without filtering on the order.
      /// </summary>
      private const string UpdateOrderCustomerProductInventoryStatement =
         @"
         UPDATE CustomerInventory
            SET CI_Quantity = @quantity, 
                CI_Unit = @unitName, 
                CI_UnitQty = @unitQty
          WHERE CI_ID = @customerInventoryInternalId";

      /// <summary>
      /// Used only by Delete. DeleteOrder leaves CustomerInventory alone, so inventory entries
      /// survive a re-save and are updated in place.
      /// </summary>
      private const string DeleteOrderCustomerProductInventoryStatement =
         @"
         DELETE from CustomerInventory
          WHERE ORD_TID = @ordTid";

      /// <summary>
      /// Drops inventory entries whose temporary counterpart has its quantity, unit or unit
      /// quantity cleared to null, matching them to the temporary table by CI_ID.
      /// </summary>
      private const string DeleteCustomerDeletedOrderProductInventoryStatement =
         @"
         DELETE from CustomerInventory
          WHERE EXISTS(SELECT 1 
                         FROM TemporaryOrderCustomerInventory
                        WHERE CustomerInventory.CI_ID = TemporaryOrderCustomerInventory.CustomerInventoryInternalId
                          AND (TemporaryOrderCustomerInventory.Quantity is null 
                           OR TemporaryOrderCustomerInventory.UnitName is null
                           OR TemporaryOrderCustomerInventory.UnitQuantity is null)
                       )";

      /// <summary>
      /// Clears the remembered discount values for one product and context before InsertOrderRows
      /// writes the current manual ones, so each save replaces the old values rather than adding to
      /// them.
      /// </summary>
      private const string DeleteProdDiscountLastRowValueStatement =
         @"
         delete from ProdDiscountLastRowValue
          where PRD_ID = @productId
            and CUS_ID = @customerId
            and ST_ID = @salesTeamId
            and ORD_Type_CL_ID = @ordTypeId
            and ORD_Type_CL_Key = @ordTypeKey
            and ORDR_Type_CL_ID = @ordRowTypeId
            and ORDR_Type_CL_Key = @ordRowTypeKey";

      /// <summary>
      /// Each delete statement from here on removes every row of one table for an order;
      /// DeleteOrder runs most of them in sequence.
      /// </summary>
      private const string DeleteOrderStatement =
         @"
         delete from Order_tab
         where Order_tab.ORD_TID = @ordTid";

      private const string DeleteCustomerInfoStatement =
         @"
         delete from Order_tabCusInfo
         where Order_tabCusInfo.ORD_TID = @ordTid";

      private const string DeleteOrderExStatement =
         @"
         delete from Order_tabExt
         where Order_tabExt.ORD_TID = @ordTid";

      private const string DeleteOrderLogStatement =
         @"
         delete from Order_tabLog
         where Order_tabLog.ORD_TID = @ordTid";

      private const string DeleteOrderPaymentTermStatement =
         @"
         delete from Order_tabPaymentTerm
         where Order_tabPaymentTerm.ORD_TID = @ordTid";

      private const string DeleteOrderVatStatement =
         @"
         delete from OrderVat
         where OrderVat.ORD_TID = @ordTid";

      private const string DeleteOrderRecipientStatement =
         @"
         delete from OrderRecipient
         where OrderRecipient.ORD_TID = @ordTid";

      private const string DeleteOrderRowStatement =
         @"
         delete from OrderRow
         where OrderRow.ORD_TID = @ordTid";

      private const string DeleteOrderRowQtyStatement =
         @"
         delete from OrderRowQty
         where OrderRowQty.ORD_TID = @ordTid";

      private const string DeleteOrderRowComboMemberStatement =
         @"
         delete from OrderRowComboMember
         where OrderRowComboMember.ORD_TID = @ordTid";

      private const string DeleteOrderBatchStatement =
         @"
         delete from OrderBatch
         where OrderBatch.ORD_TID = @ordTid";

      private const string DeleteOrderRowDeliveryDateStatement =
         @"
         delete from OrderRowDeliveryDate
         where OrderRowDeliveryDate.ORD_TID = @ordTid";

      private const string DeleteEditableDocumentsStatement =
         @"
         delete from EditableDocuments
         where EditableDocuments.ORD_TID = @ordTid";

      /// <summary>
      /// CustomerExt holds one entry per customer and user. SetCustomerEx runs this select first to
      /// choose between the insert and the update below.
      /// </summary>
      private const string SelectCustomerExItem =
         @"
         select CustomerExt.CUS_ID 
           from CustomerExt 
          where CustomerExt.CUS_ID = @customerId
            and CustomerExt.USR_ID = @userId";

      /// <summary>
      /// New entry with CUE_FLAGS fixed to 0 and the last-order date set.
      /// </summary>
      private const string InsertCustomerExItem =
         @"
         insert into CustomerExt 
         (CUS_ID, 
          USR_ID, 
          CUE_LASTORD,
          CUE_FLAGS) 
         values 
         (@customerId,
          @userId,
          @dateLastOrd,
          0)";

      private const string UpdateCustomerExItem =
         @"
         update CustomerExt
            set CUE_LASTORD = @dateLastOrd 
          where CUS_ID = @customerId
            and USR_ID = @userId";

      /// <summary>
      /// Marks an order saved as final. IsOrderNotSynchronized tests for this marker.
      /// </summary>
      private const string InsertEditableDocumentsStatement =
         @"
         insert into EditableDocuments(
            ORD_TID)
         values (
            @documentId)";

      private const string DeleteEditableOrderMailNotificationRecipientsStatement =
        @"
         delete from EditableOrderMailNotificationRecipients
          where EditableOrderMailNotificationRecipients.ORD_TID = @ordTid";

      /// <summary>
      /// Any row for the order is enough; the selected value itself is not used.
      /// </summary>
      private const string IsOrderNotSynchronizedStatement =
        @"
         select 1 
           from EditableDocuments
         where ORD_TID = @orderInternalId";

      /// <summary>
      /// Existence check for one history entry. The status parameter decides whether an Ordered or
      /// a Rejected entry is sought.
      /// </summary>
      private const string ExistOrderRowQtyOrderedRowStatement =
         @"
         select 1 
           from OrderRowQty
         where ORD_TID = @orderInternalId
           and ORDR_ID = @orderItemInternalId 
           and ORDRQ_ID = @orderItemQtyStatus";

      private const string ExistOrderRowQtyRejectedRowStatement =
         @"select * from orderRowQty where ORD_TID == @orderInternalId and ORDRQ_ID = @orderedQty";
      #endregion Sql Statements

      #region Fields

      /// <summary>
      /// Source of the rows, delivery schedules, combo members and inventory counts the user edited
      /// for the draft.
      /// </summary>
      private readonly OrderTemporaryRepository _orderTemporaryRepository;
      /// <summary>
      /// Writes and removes budget commitments for drafts and final orders.
      /// </summary>
      private readonly BudgetCommitmentRepository _budgetCommitmentRepository;
      /// <summary>
      /// Turns an OrderStatus into the string stored in Order_tab and Order_tabLog.
      /// </summary>
      private readonly OrderStatusToDbValueConverter _orderStatusToDbValueConverter;
      /// <summary>
      /// Reverts and writes product quota spendings during a final save.
      /// </summary>
      private readonly ProductQuotaSpendingRepository _productQuotaSpendingRepository;

      #endregion Fields

      #region Constructors

      /// <summary>
      /// Each repository instance builds its own helpers; nothing is shared between instances.
      /// </summary>
      internal OrderRepository()
      {
         _orderTemporaryRepository = new OrderTemporaryRepository();
         _budgetCommitmentRepository = new BudgetCommitmentRepository();
         _orderStatusToDbValueConverter = new OrderStatusToDbValueConverter();
         _productQuotaSpendingRepository = new ProductQuotaSpendingRepository();
      }

      #endregion Constructors

      #region Methods

      /// <summary>
      /// Stores the draft as a final order with status Created and returns a FinalOrder for its
      /// internal id. A missing OrderInternalId is assigned here, so the caller's draft holds the
      /// id afterwards. User, Wholesaler and SalesTeam must be set, and so must Customer when there
      /// is no Activity, because InsertOrder and SetCustomerEx read them without checks.
      /// </summary>
      internal FinalOrder SaveFinalOrder(OrderDraft orderDraft)
      {
         // Every write below runs inside this one callback, so header, rows, quantity history,
         // budget and quota records all belong to the same call.
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {
            // The generator is tied to the user's device; it is reused for the order number, the
            // internal id and the commitment and spending ids.
            var databaseIdGenerator = new DatabaseIdGenerator(orderDraft.User.Device);
            // An order number already on the draft is kept; otherwise a new prefixed one is
            // generated.
            var orderId = orderDraft.OrderNumber ?? databaseIdGenerator.GenerateTabIdWithPrefix(DatabaseTable.OrderId);

            // Stays empty for a new order, so no Rejected history can be written for it.
            var quantities = new Dictionary<int, decimal>();
            if (!orderDraft.OrderInternalId.HasValue)
            {
               orderDraft.OrderInternalId = databaseIdGenerator.GenerateTabId(DatabaseTable.OrderInternalId);
            }
            else
            {
               // This has to run before DeleteOrder. When IsCreatedFromFinal is false, DeleteOrder
               // removes OrderRowQty, and the earlier ordered quantities would be lost.
               quantities = GetOriginalQuantities(orderDraft.OrderInternalId.Value);
               // IsCreatedFromFinal is passed as ignoreDeleteQty. An order reopened from a final
               // one therefore keeps its quantity history, and InsertOrderRows updates those
               // entries instead of inserting second copies.
               DeleteOrder(orderDraft.OrderInternalId.Value, orderDraft.IsCreatedFromFinal);
            }

            // Stays null when there is no payment term, which leaves PT_ID empty in the header.
            int? paymentTermInternalId = null;
            if (orderDraft.PaymentTerm != null)
            {
               paymentTermInternalId = orderDraft.PaymentTerm.PaymentTermInternalId;
               InsertOrderPaymentTerm(orderDraft.OrderInternalId.Value, orderDraft.PaymentTerm.PaymentTermInternalId);
            }

            // The configured flag is stored as ORD_MarkedForSettlement on the header; a draft save
            // always stores false.
            var availableForPayment = orderDraft.OrderConfigurationRepository.Value.GetAvailableForPayment();
            InsertOrder(orderDraft, orderDraft.OrderInternalId.Value, orderId, _orderStatusToDbValueConverter.Convert(OrderStatus.Created), paymentTermInternalId, availableForPayment);
            // Runs after InsertOrder and changes recipients only when the draft's recipient list
            // was loaded.
            UpdateOrderMailNotificationRecipients(orderDraft);

            // A one-time customer's address replaces the regular customer's as the SoldTo
            // snapshot. The header's CUS_ID still comes from Activity or Customer.
            if (orderDraft.OneTimeCustomer != null)
            {
               InsertOrderCustomers(orderDraft.OrderInternalId.Value, orderDraft.OneTimeCustomer, OrderCustomerInfoType.SoldTo);
            }
            else
            {
               InsertOrderCustomers(orderDraft.OrderInternalId.Value, orderDraft.Customer, OrderCustomerInfoType.SoldTo);
            }
            // InsertOrderCustomers skips null parties, so a missing role leaves no address row.
            InsertOrderCustomers(orderDraft.OrderInternalId.Value, orderDraft.Wholesaler, OrderCustomerInfoType.Wholesaler);
            InsertOrderCustomers(orderDraft.OrderInternalId.Value, orderDraft.BillTo, OrderCustomerInfoType.BillTo);
            InsertOrderCustomers(orderDraft.OrderInternalId.Value, orderDraft.ShipTo, OrderCustomerInfoType.ShipTo);
            InsertOrderCustomers(orderDraft.OrderInternalId.Value, orderDraft.Payer, OrderCustomerInfoType.Payer);
            // Writes nothing when all six extension values are null.
            InsertOrderEx(orderDraft.OrderInternalId.Value, orderDraft.Identifier, orderDraft.OrderPONumber, orderDraft.TextField, orderDraft.IntegerField, orderDraft.DecimalField, orderDraft.Note);
            // A final save logs the Created status with the draft's signature; a draft save writes
            // no log entry. DeleteOrder has already removed earlier log rows, so the log restarts
            // with this entry.
            InsertOrderLog(orderDraft.OrderInternalId.Value, orderDraft.Signature, OrderStatus.Created);
            InsertOrderVats(orderDraft);
            // Passing true turns on the final-only work: quantity history, combo members and
            // remembered discounts.
            InsertOrderRows(orderDraft, orderDraft.OrderInternalId.Value, true, quantities);
            // Runs after the rows and applies inventory changes from the temporary tables,
            // including removals.
            InsertOrderCustomerProductInventories(orderDraft, orderDraft.OrderInternalId.Value);
            // Records the current time as the last-order date for this customer and user.
            SetCustomerEx(orderDraft);
            // Receives the same generator, so commitment and spending ids come from the generator
            // that produced the order ids.
            SaveFinalCommitmentAndSpendings(orderDraft, databaseIdGenerator);
            SaveProductQuotaSpendings(orderDraft);
            // DeleteOrder removed any earlier marker, so after this insert the order has one
            // EditableDocuments row.
            InsertEditableDocuments(orderDraft.OrderInternalId.Value);
            // Campaign usage is saved last, still inside the transaction callback.
            orderDraft.CampaignOrderRepository.SaveUsageCampaign();
         });
         // OrderInternalId is assigned inside the callback, so it has a value here once the
         // callback has returned.
         return new FinalOrder(orderDraft.OrderInternalId.Value, false);
      }

      /// <summary>
      /// Stores the draft with OrderDraft.StatusIdentifier and no order number. Rows get no
      /// quantity history, and the header is never marked for settlement. Like SaveFinalOrder, it
      /// assigns OrderInternalId on the first save and replaces all earlier rows on later saves.
      /// </summary>
      internal void SaveOrderDraft(OrderDraft orderDraft)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {
            var databaseIdGenerator = new DatabaseIdGenerator(orderDraft.User.Device);

            if (!orderDraft.OrderInternalId.HasValue)
            {
               orderDraft.OrderInternalId = databaseIdGenerator.GenerateTabId(DatabaseTable.OrderInternalId);
            }
            else
            {
               // Passes false, so the order's OrderRowQty rows are removed as well.
               DeleteOrder(orderDraft.OrderInternalId.Value, false);
            }

            int? paymentTermInternalId = null;
            if (orderDraft.PaymentTerm != null)
            {
               paymentTermInternalId = orderDraft.PaymentTerm.PaymentTermInternalId;
               InsertOrderPaymentTerm(orderDraft.OrderInternalId.Value, paymentTermInternalId);
            }

            // A null order number and a false settlement flag are what set the draft header apart
            // from a final one.
            InsertOrder(orderDraft, orderDraft.OrderInternalId.Value, null, OrderDraft.StatusIdentifier, paymentTermInternalId, false);
            UpdateOrderMailNotificationRecipients(orderDraft);

            if (orderDraft.OneTimeCustomer != null)
            {
               InsertOrderCustomers(orderDraft.OrderInternalId.Value, orderDraft.OneTimeCustomer, OrderCustomerInfoType.SoldTo);
            }
            else
            {
               InsertOrderCustomers(orderDraft.OrderInternalId.Value, orderDraft.Customer, OrderCustomerInfoType.SoldTo);
            }

            InsertOrderCustomers(orderDraft.OrderInternalId.Value, orderDraft.Wholesaler, OrderCustomerInfoType.Wholesaler);
            InsertOrderCustomers(orderDraft.OrderInternalId.Value, orderDraft.BillTo, OrderCustomerInfoType.BillTo);
            InsertOrderCustomers(orderDraft.OrderInternalId.Value, orderDraft.ShipTo, OrderCustomerInfoType.ShipTo);
            InsertOrderCustomers(orderDraft.OrderInternalId.Value, orderDraft.Payer, OrderCustomerInfoType.Payer);
            InsertOrderEx(orderDraft.OrderInternalId.Value, orderDraft.Identifier, orderDraft.OrderPONumber, orderDraft.TextField, orderDraft.IntegerField, orderDraft.DecimalField, orderDraft.Note);
            InsertOrderVats(orderDraft);
            // An empty dictionary together with false skips every quantity-history branch, so only
            // rows and delivery schedules are written.
            InsertOrderRows(orderDraft, orderDraft.OrderInternalId.Value, false, new Dictionary<int, decimal>());
            InsertOrderCustomerProductInventories(orderDraft, orderDraft.OrderInternalId.Value);
            // Only a draft commitment is booked. No spendings, quota, log, last-order date or
            // editable marker are written.
            SaveCommitmentDraft(orderDraft, databaseIdGenerator);
         });
      }

      /// <summary>
      /// Changes only the mail recipients and the extension row of an already stored order; rows,
      /// totals and status stay as they are. Nothing happens when the order has no internal id.
      /// </summary>
      internal void UpdateFinalOrder(FinalOrder finalOrder)
      {
         if (finalOrder.OrderInternalId != null)
         {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
               UpdateOrderMailNotificationRecipients(finalOrder);
               // The extension row is replaced by a delete and an insert, so clearing all six
               // values removes the row entirely.
               DeleteOrderEx(finalOrder.OrderInternalId.Value);
               InsertOrderEx(finalOrder.OrderInternalId.Value, finalOrder.Identifier, finalOrder.OrderPONumber, finalOrder.TextField, finalOrder.IntegerField, finalOrder.DecimalField, finalOrder.Note);
            });
         }
      }

      /// <summary>
      /// Replaces the editable recipients of an order. Read-only recipients in the collection are
      /// not written, and stored recipients that are not listed as editable stay. Example: A is
      /// stored read-only and B is stored editable, and the collection now holds A and an editable
      /// C. B is deleted, A stays, and C is inserted into both tables.
      /// </summary>
      private static void UpdateOrderMailNotificationRecipients(Order order)
      {
         // An unloaded collection means the recipients were never read, so the stored recipients
         // are left untouched.
         if (order.OrderMailNotificationRecipients.IsLoaded)
         {
            // Has to run while the editable list still names the addresses to remove.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteRequiredOrderRecipients, true, new DbIntParameter("orderInternalId", order.OrderInternalId));
            // Clears the editable list only after it has served the delete above.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteEditableOrderMailNotificationRecipientsStatement, true, new DbIntParameter("ordTid", order.OrderInternalId.Value));

            // Each editable recipient is written to both tables, so the next call can find it and
            // remove it again.
            foreach (var recipient in order.OrderMailNotificationRecipients.Where(x => !x.IsReadOnly))
            {
               DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderRecipient, true, new DbIntParameter("orderInternalId", order.OrderInternalId.Value), new DbStringParameter("mail", recipient.Email), new DbStringParameter("name", recipient.Name));
               DatabaseContext.Current.Database.ExecuteNonQuery(InsertEditableOrderRecipient, true, new DbIntParameter("orderInternalId", order.OrderInternalId.Value), new DbStringParameter("mail", recipient.Email));
            }
         }
      }

      /// <summary>
      /// Removes a stored order together with its commitment, customer inventory and recipients.
      /// Nothing happens when the draft was never saved.
      /// </summary>
      internal void Delete(OrderDraft orderDraft)
      {
         if (orderDraft.OrderInternalId != null)
         {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
               // Commitment itself is dereferenced here and must not be null; only its id may be
               // null.
               if (orderDraft.Commitment.CommitmentInternalId != null)
               {
                  _budgetCommitmentRepository.DeleteCommitment(orderDraft);
               }

               // Passing false removes the quantity history as well.
               DeleteOrder(orderDraft.OrderInternalId.Value, false);
               // DeleteOrder leaves inventory and recipients in place, so they are removed here.
               DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderCustomerProductInventoryStatement, true, new DbIntParameter("ordTid", orderDraft.OrderInternalId.Value));
               DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderRecipientStatement, true, new DbIntParameter("ordTid", orderDraft.OrderInternalId.Value));
            });
         }
      }

      /// <summary>
      /// Returns 1 for an order without log rows, as the statement's coalesce gives 0 before adding
      /// one.
      /// </summary>
      internal int GetNextOrderLog(int orderInternalId)
      {
         return DatabaseContext.Current.Database.ExecuteScalar<int>(GetNextOrderLogStatement, true, new DbIntParameter("ordTid", orderInternalId));
      }

      /// <summary>
      /// Appends a status log entry with a fresh Guid and the current time. The optional reason
      /// adds its codelist id, or null when it is absent.
      /// </summary>
      internal void InsertOrderLog(int orderInternalId, byte[] signature, OrderStatus orderStatus, CodelistItem reason = null)
      {
         int? changeReasonInternalId = null;
         if (reason != null)
         {
            changeReasonInternalId = reason.CodelistItemInternalId;
         }

         // flags is 0 and the three reserved columns are null for every entry.
         DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderLogStatement, true, new DbIntParameter("ordTid", orderInternalId), new DbGuidParameter("guId", Guid.NewGuid()), new DbStringParameter("ordlId", _orderStatusToDbValueConverter.Convert(orderStatus)), new DbDateTimeParameter("date", CurrentDateTime.Instance.Get()), new DbIntParameter("reason", changeReasonInternalId), new DbIntParameter("flags", 0), new DbStringParameter("tReserved", null), new DbIntParameter("lReserved", null), new DbDecimalParameter("nReserved", null), new DbBlobParamter("signature", signature));
      }

      /// <summary>
      /// True when an EditableDocuments marker exists for the order. A final order without an id is
      /// looked up as 0.
      /// </summary>
      internal bool IsOrderNotSynchronized(FinalOrder finalOrder)
      {
         // ExecuteQueryTopOne yields null when no row matches, and the reader is disposed right
         // after the test.
         using (var dr = DatabaseContext.Current.Database.ExecuteQueryTopOne(IsOrderNotSynchronizedStatement, true, new DbIntParameter("orderInternalId", finalOrder.OrderInternalId.GetValueOrDefault(0))))
         {
            return dr != null;
         }
      }

      /// <summary>
      /// Builds the header row from the draft. Optional references such as codelist values and
      /// order type become null when they are absent. As a side effect, the draft's LastChangedDate
      /// is set to the time that is written.
      /// </summary>
      private void InsertOrder(OrderDraft orderDraft, int orderInternalId, string orderId, string orderStatus, int? paymentTermInternalId, bool availableForPayment)
      {
         int? billToId = null;
         // Bill-to, ship-to and payer ids are stored only when the party is a Customer.
         // Other parties keep only the address rows written by InsertOrderCustomers.
         if (orderDraft.BillTo != null && orderDraft.BillTo.Type == CustomerInfoType.Customer)
         {
            var customer = (Customer)orderDraft.BillTo;
            billToId = customer.CustomerInternalId;
         }

         int? shipToId = null;
         if (orderDraft.ShipTo != null && orderDraft.ShipTo.Type == CustomerInfoType.Customer)
         {
            var customer = (Customer)orderDraft.ShipTo;
            shipToId = customer.CustomerInternalId;
         }

         int? payerId = null;
         if (orderDraft.Payer != null && orderDraft.Payer.Type == CustomerInfoType.Customer)
         {
            var customer = (Customer)orderDraft.Payer;
            payerId = customer.CustomerInternalId;
         }

         // Codelist values 1 to 6 each store the chosen item's internal id, or null when no item
         // is chosen.
         int? codelist1 = null;
         if (orderDraft.Codelist1Value != null)
         {
            codelist1 = orderDraft.Codelist1Value.CodelistItemInternalId;
         }

         int? codelist2 = null;
         if (orderDraft.Codelist2Value != null)
         {
            codelist2 = orderDraft.Codelist2Value.CodelistItemInternalId;
         }

         int? codelist3 = null;
         if (orderDraft.Codelist3Value != null)
         {
            codelist3 = orderDraft.Codelist3Value.CodelistItemInternalId;
         }

         int? codelist4 = null;
         if (orderDraft.Codelist4Value != null)
         {
            codelist4 = orderDraft.Codelist4Value.CodelistItemInternalId;
         }

         int? codelist5 = null;
         if (orderDraft.Codelist5Value != null)
         {
            codelist5 = orderDraft.Codelist5Value.CodelistItemInternalId;
         }

         int? codelist6 = null;
         if (orderDraft.Codelist6Value != null)
         {
            codelist6 = orderDraft.Codelist6Value.CodelistItemInternalId;
         }

         // The order type is stored by codelist item id; InsertOrderRows uses the same id as a key
         // for remembered discount values.
         int? orderTypeInternalId = null;
         if (orderDraft.Type != null)
         {
            orderTypeInternalId = orderDraft.Type.CodelistItemInternalId;
         }

         // Set on the draft before the insert, so the caller sees the timestamp that was stored.
         orderDraft.LastChangedDate = CurrentDateTime.Instance.Get();

         // deliveryDate drops the time part, intType is the fixed text Order, and flags and
         // printed start at 0. customerId uses the activity's customer when an activity exists.
         // Wholesaler and SalesTeam are read without null checks and must be set.
         DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderStatement, true,
            new DbIntParameter("ordTid", orderInternalId),
            new DbStringParameter("ordRealId", orderDraft.ExternalId),
            new DbStringParameter("ordId", orderId),
            new DbDateParameter("deliveryDate", orderDraft.DeliveryDate?.Date),
            new DbStringParameter("deliveryNote", orderDraft.DeliveryRemark),
            new DbStringParameter("status", orderStatus),
            new DbStringParameter("intType", "Order"),
            new DbIntParameter("type", orderTypeInternalId),
            new DbIntParameter("tmpl", orderDraft.TemplateInternalId),
            new DbIntParameter("billToId", billToId),
            new DbIntParameter("shipToId", shipToId),
            new DbIntParameter("payerId", payerId),
            new DbDecimalParameter("total", orderDraft.TotalValueWithoutVAT),
            new DbDecimalParameter("totalD", orderDraft.TotalValue),
            new DbDecimalParameter("totalR", orderDraft.TotalValueWithoutDiscountsAndVAT),
            new DbDecimalParameter("roundSum", orderDraft.RoundTotalValue),
            new DbDecimalParameter("totalWeight", orderDraft.GrossWeight),
            new DbDecimalParameter("totalVolume", orderDraft.TotalVolume),
            new DbIntParameter("flags", 0),
            new DbIntParameter("codelist1", codelist1),
            new DbIntParameter("codelist2", codelist2),
            new DbIntParameter("codelist3", codelist3),
            new DbIntParameter("codelist4", codelist4),
            new DbIntParameter("codelist5", codelist5),
            new DbIntParameter("codelist6", codelist6),
            new DbBoolParamter("markedForSettlement", availableForPayment),
            new DbDateTimeParameter("lastChange", orderDraft.LastChangedDate),
            new DbIntParameter("printed", 0),
            new DbBoolParamter("externalyPriced", orderDraft.IsExternalyPriced),
            new DbIntParameter("userId", orderDraft.User.UserInternalId),
            new DbIntParameter("customerId", orderDraft.Activity != null ? orderDraft.Activity.Customer.CustomerInternalId : orderDraft.Customer.CustomerInternalId),
            new DbIntParameter("dstId", orderDraft.Wholesaler.CustomerInternalId),
            new DbIntParameter("activityId", orderDraft.Activity?.GetActivityInternalId()),
            new DbIntParameter("salesTeamId", orderDraft.SalesTeam.SalesTeamInternalId),
            new DbIntParameter("ptId", paymentTermInternalId),
            new DbIntParameter("costCenter", orderDraft.CostCenter?.CodelistItemInternalId),
            new DbIntParameter("tripId", orderDraft.Trip?.TripInternalId));
      }

      /// <summary>
      /// Removes an order's rows from every table the save methods rebuild, child tables first and
      /// the header near the end. With ignoreDeleteQty set, OrderRowQty is kept. CustomerInventory,
      /// OrderRecipient and the editable recipient list are not touched here.
      /// </summary>
      private void DeleteOrder(int orderInternalId, bool ignoreDeleteQty)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderRowStatement, true, new DbIntParameter("ordTid", orderInternalId));
         // Skipped when re-saving an order that came from a final one, so its ordered and rejected
         // quantities survive and InsertOrderRows updates them.
         if (!ignoreDeleteQty)
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderRowQtyStatement, true, new DbIntParameter("ordTid", orderInternalId));
         }
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderBatchStatement, true, new DbIntParameter("ordTid", orderInternalId));
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderRowComboMemberStatement, true, new DbIntParameter("ordTid", orderInternalId));
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderRowDeliveryDateStatement, true, new DbIntParameter("ordTid", orderInternalId));
         DeleteOrderEx(orderInternalId);
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteCustomerInfoStatement, true, new DbIntParameter("ordTid", orderInternalId));
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderLogStatement, true, new DbIntParameter("ordTid", orderInternalId));
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderPaymentTermStatement, true, new DbIntParameter("ordTid", orderInternalId));
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderVatStatement, true, new DbIntParameter("ordTid", orderInternalId));
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderStatement, true, new DbIntParameter("ordTid", orderInternalId));
         // Removing the marker lets SaveFinalOrder insert it again without a duplicate, and leaves
         // an order saved as a draft unmarked.
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteEditableDocumentsStatement, true, new DbIntParameter("ordTid", orderInternalId));
      }

      /// <summary>
      /// Writes one address snapshot for a role, with the role's enum value as ORDCI_ID. A null
      /// party writes nothing.
      /// </summary>
      private void InsertOrderCustomers(int orderInternalId, ICustomerInfo customer, OrderCustomerInfoType orderCustomerInfoType)
      {
         if (customer != null)
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertCustomerInfoStatement, true,
               new DbIntParameter("ordTid", orderInternalId),
               new DbIntParameter("ordciId", (int)orderCustomerInfoType),
               new DbStringParameter("name1", customer.Name),
               new DbStringParameter("name2", customer.Name2),
               new DbStringParameter("name3", customer.Name3),
               new DbStringParameter("name4", customer.Name4),
               new DbStringParameter("addr1", customer.Address1),
               new DbStringParameter("addr2", customer.Address2),
               new DbStringParameter("city", customer.City),
               new DbStringParameter("zip", customer.Zip),
               new DbStringParameter("district", customer.District),
               new DbStringParameter("state", customer.State),
               new DbStringParameter("country", customer.Country));
         }
      }

      /// <summary>
      /// Writes the extension row only when at least one value is set. With all six null, no row
      /// exists, and a later DeleteOrderEx simply affects no row.
      /// </summary>
      private void InsertOrderEx(int orderInternalId, string identifier, string orderPoNumber, string textField, int? integerField, decimal? decimalField, string note)
      {
         if (identifier != null || orderPoNumber != null || textField != null || integerField != null || decimalField != null || note != null)
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderExStatement, true,
                                 new DbIntParameter("ordTid", orderInternalId),
                                 new DbStringParameter("identifier", identifier),
                                 new DbStringParameter("cusID", orderPoNumber),
                                 new DbStringParameter("tReserved", textField),
                                 new DbIntParameter("lReserved", integerField),
                                 new DbDecimalParameter("nReserved", decimalField),
                                 new DbStringParameter("note", note));
         }
      }

      private void DeleteOrderEx(int orderInternalId)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderExStatement, true, new DbIntParameter("ordTid", orderInternalId));
      }

      /// <summary>
      /// A null id writes no row; otherwise the insert-select copies the payment term's fields.
      /// </summary>
      private void InsertOrderPaymentTerm(int orderInternalId, int? ptId)
      {
         if (ptId != null)
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderPaymentTermStatement, true,
                                 new DbIntParameter("ordTid", orderInternalId),
                                 new DbIntParameter("ptId", ptId));
         }
      }

      /// <summary>
      /// Stores each VAT total held by the pricing repository. A null or empty collection writes
      /// nothing.
      /// </summary>
      private void InsertOrderVats(OrderDraft orderDraft)
      {
         if (orderDraft.CommonPricingRepository.VatTotals != null)
         {
            // Turns each VatType into the string stored in OV_VATType.
            var ordVatTypeConverter = new VatTypesToDbValueConverter();
            foreach (var orderVat in orderDraft.CommonPricingRepository.VatTotals)
            {
               DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderVatStatement, true,
                  new DbIntParameter("ordTid", orderDraft.OrderInternalId.GetValueOrDefault()),
                  new DbStringParameter("ordVATType", ordVatTypeConverter.Convert(orderVat.VatType)),
                  new DbDecimalParameter("vatP", orderVat.VatRate),
                  new DbDecimalParameter("total", orderVat.VatTotalValue),
                  new DbDecimalParameter("vatS", orderVat.VatValue));
            }
         }
      }

      /// <summary>
      /// Copies rows from the temporary tables into OrderRow, numbering them from 1 in read order.
      /// With saveAsFinal, it also writes quantity history, combo members and remembered manual
      /// discounts. originalQuantities maps a row number from the previous save to its ordered
      /// quantity.
      /// </summary>
      private void InsertOrderRows(OrderDraft orderDraft, int orderInternalId, bool saveAsFinal, Dictionary<int, decimal> originalQuantities)
      {
         // The row reader is disposed when the loop ends. Readers for schedules and combo members
         // are opened and disposed once per row inside it.
         using (var temporaryOrderItems = _orderTemporaryRepository.GetOrderRows(orderDraft.TemporaryOrderInternalId))
         {
            // Running row number, used as ORDR_ID, as the sequence number and as the key into
            // quantity history. Example: three temporary rows become rows 1, 2 and 3, whatever
            // their temporary ids are.
            var orderItemInternalId = 1;
            foreach (var temporaryOrderItem in temporaryOrderItems)
            {
               // A missing product id becomes 0.
               var productInternalId = temporaryOrderItem.GetIntValue("PRD_ID").GetValueOrDefault();
               var disDesc = temporaryOrderItem.GetStringValue("ORDR_DisDesc", false);
               // The temporary row id only locates this row's schedules, combo members and
               // discounts; the stored row uses orderItemInternalId instead.
               var temporaryOrderItemInternalId = temporaryOrderItem.GetIntValue("ORDR_ID").GetValueOrDefault();
               var itemType = temporaryOrderItem.GetIntValue("ORDR_Type");

               // Values are copied column by column from the temporary row; flags is always 0.
               DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderRowStatement, true,
               new DbIntParameter("ordTid", orderInternalId),
               new DbIntParameter("orderItemInternalId", orderItemInternalId),
               new DbIntParameter("sequenceNumber", orderItemInternalId),
               new DbIntParameter("productInternalId", productInternalId),
               new DbStringParameter("productName", temporaryOrderItem.GetStringValue("ORDR_ProductName")),
               new DbStringParameter("productLongName", temporaryOrderItem.GetStringValue("ORDR_ProductLongName")),
               new DbDecimalParameter("quantity", temporaryOrderItem.GetDecimalValue("ORDR_QTY")),
               new DbIntParameter("campaignId", temporaryOrderItem.GetIntValue("MA_ID")),
               new DbStringParameter("campaignName", temporaryOrderItem.GetStringValue("ORDR_MarkActName")),
               new DbIntParameter("campaignProductType", temporaryOrderItem.GetIntValue("ORDR_CampaignProduct")),
               new DbStringParameter("uoM", temporaryOrderItem.GetStringValue("ORDR_Unit")),
               new DbIntParameter("eachesPerUoM", temporaryOrderItem.GetIntValue("ORDR_UnitQTY")),
               new DbDecimalParameter("priceOfEach", temporaryOrderItem.GetDecimalValue("ORDR_UnitPrice")),
               new DbDecimalParameter("vatRate", temporaryOrderItem.GetDecimalValue("ORDR_TaxP")),
               new DbDecimalParameter("vatValue", temporaryOrderItem.GetDecimalValue("ORDR_TaxS")),
               new DbDecimalParameter("vatRate2", temporaryOrderItem.GetDecimalValue("ORDR_TaxP2")),
               new DbDecimalParameter("vatValue2", temporaryOrderItem.GetDecimalValue("ORDR_TaxS2")),
               new DbDecimalParameter("vatRate3", temporaryOrderItem.GetDecimalValue("ORDR_TaxP3")),
               new DbDecimalParameter("vatValue3", temporaryOrderItem.GetDecimalValue("ORDR_TaxS3")),
               new DbDecimalParameter("totalValueWithoutVAT", temporaryOrderItem.GetDecimalValue("ORDR_Total")),
               new DbDecimalParameter("totalValueWithoutDiscountsAndVAT", temporaryOrderItem.GetDecimalValue("ORDR_TotalR")),
               new DbStringParameter("productEUClass", temporaryOrderItem.GetStringValue("ORDR_EUClass")),
               new DbDecimalParameter("uoMWeight", temporaryOrderItem.GetDecimalValue("ORDR_Weight")),
               new DbDecimalParameter("uoMVolume", temporaryOrderItem.GetDecimalValue("ORDR_Volume")),
               new DbIntParameter("orderItemType", itemType),
               new DbStringParameter("disDesc", disDesc, false),
               new DbDecimalParameter("subtotal1", temporaryOrderItem.GetDecimalValue("ORDR_Subtotal1")),
               new DbDecimalParameter("subtotal2", temporaryOrderItem.GetDecimalValue("ORDR_Subtotal2")),
               new DbDecimalParameter("subtotal3", temporaryOrderItem.GetDecimalValue("ORDR_Subtotal3")),
               new DbDecimalParameter("subtotal4", temporaryOrderItem.GetDecimalValue("ORDR_Subtotal4")),
               new DbDecimalParameter("subtotal5", temporaryOrderItem.GetDecimalValue("ORDR_Subtotal5")),
               new DbIntParameter("flags", 0),
               new DbIntParameter("codelist1", temporaryOrderItem.GetIntValue("ORDR_CL1")),
               new DbIntParameter("codelist2", temporaryOrderItem.GetIntValue("ORDR_CL2")),
               new DbIntParameter("codelist3", temporaryOrderItem.GetIntValue("ORDR_CL3")),
               new DbIntParameter("codelist4", temporaryOrderItem.GetIntValue("ORDR_CL4")),
               new DbIntParameter("codelist5", temporaryOrderItem.GetIntValue("ORDR_CL5")),
               new DbIntParameter("codelist6", temporaryOrderItem.GetIntValue("ORDR_CL6")),
               new DbStringParameter("rservedText", temporaryOrderItem.GetStringValue("ORDR_TReserved")),
               new DbIntParameter("reservedInteger", temporaryOrderItem.GetIntValue("ORDR_LReserved")),
               new DbDecimalParameter("reservedDecimal", temporaryOrderItem.GetDecimalValue("ORDR_NReserved")),
               new DbStringParameter("note", temporaryOrderItem.GetStringValue("ORDR_Note")));

               // Delivery schedules are written for drafts and final orders alike, but only when
               // the draft's permit type is not NotUsed.
               if (orderDraft.DeliveryScheduleTypeOfPermit() != DeliveryScheduleType.NotUsed)
               {
                  // Schedules are looked up by temporary ids and stored under the new row number.
                  using (var temporaryOrderItemDeliverySchedules = _orderTemporaryRepository.GetTemporaryOrderItemDeliverySchedules(orderDraft.TemporaryOrderInternalId, temporaryOrderItemInternalId))
                  {
                     foreach (var temporaryOrderItemDeliverySchedule in temporaryOrderItemDeliverySchedules)
                     {
                        DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderRowDeliveryDateStatement, true,
                               new DbIntParameter("ordTid", orderInternalId),
                               new DbIntParameter("orderItemInternalId", orderItemInternalId),
                               new DbDateParameter("deliveryDate", temporaryOrderItemDeliverySchedule.GetDateTimeValue("DeliveryDate")),
                               new DbDecimalParameter("quantity", temporaryOrderItemDeliverySchedule.GetDecimalValue("Quantity")));
                     }
                  }
               }
               // Everything in this block runs only for final saves.
               if (saveAsFinal)
               {
                  var quantity = temporaryOrderItem.GetDecimalValue("ORDR_QTY");
                  // Any quantity other than zero records an Ordered entry. A null quantity also
                  // compares unequal to zero and takes this branch.
                  if (quantity != 0)
                  {
                     // An Ordered entry can still exist only when DeleteOrder kept OrderRowQty; it
                     // is then updated, otherwise a new one is inserted. Example: row 2 was saved
                     // with 5, and the reopened order is saved with 7, so the entry for row 2
                     // becomes 7.
                     if (ExistOrderRowQtyOrderedRow(orderInternalId, orderItemInternalId))
                     {
                        DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowsQtyStatement, true,
                             new DbIntParameter("ordTid", orderInternalId),
                             new DbIntParameter("orderItemInternalId", orderItemInternalId),
                             new DbIntParameter("orderItemQtyStatus", (int)OrderItemQtyStatus.Ordered),
                             new DbDecimalParameter("orderedQuantity", quantity),
                             new DbStringParameter("orderedUnit", temporaryOrderItem.GetStringValue("ORDR_Unit")),
                             new DbIntParameter("orderedUnitQty", temporaryOrderItem.GetIntValue("ORDR_UnitQTY")),
                             new DbIntParameter("@changeReasonValue", temporaryOrderItem.GetIntValue("CL_Key_Reason")),
                             new DbIntParameter("@changeReasonType", temporaryOrderItem.GetIntValue("CL_Id_Reason")));
                     }
                     else
                     {
                        DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderRowsQtyStatement, true,
                             new DbIntParameter("ordTid", orderInternalId),
                             new DbIntParameter("orderItemInternalId", orderItemInternalId),
                             new DbIntParameter("orderItemQtyStatus", (int)OrderItemQtyStatus.Ordered),
                             new DbDecimalParameter("orderedQuantity", quantity),
                             new DbStringParameter("orderedUnit", temporaryOrderItem.GetStringValue("ORDR_Unit")),
                             new DbIntParameter("orderedUnitQty", temporaryOrderItem.GetIntValue("ORDR_UnitQTY")),
                             new DbIntParameter("@changeReasonValue", temporaryOrderItem.GetIntValue("CL_Key_Reason")),
                             new DbIntParameter("@changeReasonType", temporaryOrderItem.GetIntValue("CL_Id_Reason")));
                     }
                  }
                  else
                  {
                     // A row now at zero that had an ordered quantity before is recorded as
                     // Rejected with that earlier quantity. Example: row 3 was ordered at 4 and is
                     // now 0, so a Rejected entry with 4 is written. A row at zero with no earlier
                     // ordered quantity writes nothing.
                     if (quantity == 0 && originalQuantities.ContainsKey(orderItemInternalId))
                     {
                        // An existing Rejected entry is overwritten, so repeated saves do not add
                        // a second one for the same row.
                        if (ExistOrderRowQtyRejectedRow(orderInternalId, orderItemInternalId))
                        {
                           DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowsQtyStatement, true,
                               new DbIntParameter("ordTid", orderInternalId),
                               new DbIntParameter("orderItemInternalId", orderItemInternalId),
                               new DbIntParameter("orderItemQtyStatus", (int)OrderItemQtyStatus.Rejected),
                               new DbDecimalParameter("orderedQuantity", originalQuantities[orderItemInternalId]),
                               new DbStringParameter("orderedUnit", temporaryOrderItem.GetStringValue("ORDR_Unit")),
                               new DbIntParameter("orderedUnitQty", temporaryOrderItem.GetIntValue("ORDR_UnitQTY")),
                               new DbIntParameter("@changeReasonValue", temporaryOrderItem.GetIntValue("CL_Key_Reason")),
                               new DbIntParameter("@changeReasonType", temporaryOrderItem.GetIntValue("CL_Id_Reason")));
                        }
                        else
                        {
                           DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderRowsQtyStatement, true,
                               new DbIntParameter("ordTid", orderInternalId),
                               new DbIntParameter("orderItemInternalId", orderItemInternalId),
                               new DbIntParameter("orderItemQtyStatus", (int)OrderItemQtyStatus.Rejected),
                               new DbDecimalParameter("orderedQuantity", originalQuantities[orderItemInternalId]),
                               new DbStringParameter("orderedUnit", temporaryOrderItem.GetStringValue("ORDR_Unit")),
                               new DbIntParameter("orderedUnitQty", temporaryOrderItem.GetIntValue("ORDR_UnitQTY")),
                               new DbIntParameter("@changeReasonValue", temporaryOrderItem.GetIntValue("CL_Key_Reason")),
                               new DbIntParameter("@changeReasonType", temporaryOrderItem.GetIntValue("CL_Id_Reason")));
                        }
                     }
                  }
                  // The combo flag must be non-null, because Value on an empty nullable throws
                  // InvalidOperationException.
                  if (temporaryOrderItem.GetBoolValue("PRD_ComboProduct").Value)
                  {
                     using (var comboMemberItems = _orderTemporaryRepository.GetOrderRowComboMembers(orderDraft.TemporaryOrderInternalId, temporaryOrderItemInternalId))
                     {
                        // Component numbers restart at 1 for each combo row.
                        var orderItemMemberInternalId = 1;
                        foreach (var comboMemberItem in comboMemberItems)
                        {
                           DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderRowComboMemberStatement, true,
                              new DbIntParameter("ordTid", orderInternalId),
                              new DbIntParameter("orderItemInternalId", orderItemInternalId),
                              new DbIntParameter("orderItemMemberInternalId", orderItemMemberInternalId),
                              new DbDecimalParameter("productInternalId", comboMemberItem.GetIntValue("PRD_ID")),
                              new DbStringParameter("productName", comboMemberItem.GetStringValue("ORCM_ProductName")),
                              new DbStringParameter("productLongName", comboMemberItem.GetStringValue("ORCM_ProductLongName")),
                              new DbDecimalParameter("quantity", comboMemberItem.GetIntValue("ORCM_Qty")),
                              new DbStringParameter("uoM", comboMemberItem.GetStringValue("ORCM_Unit")),
                              new DbIntParameter("eachesPerUoM", comboMemberItem.GetIntValue("ORCM_UnitQTY")),
                              new DbDecimalParameter("priceOfEach", comboMemberItem.GetDecimalValue("ORCM_UnitPrice")),
                              new DbDecimalParameter("vatRate", comboMemberItem.GetDecimalValue("ORCM_TaxP")),
                              new DbDecimalParameter("vatValue", comboMemberItem.GetDecimalValue("ORCM_TaxS")),
                              new DbDecimalParameter("vatRate2", comboMemberItem.GetDecimalValue("ORCM_TaxP2")),
                              new DbDecimalParameter("vatValue2", comboMemberItem.GetDecimalValue("ORCM_TaxS2")),
                              new DbDecimalParameter("vatRate3", comboMemberItem.GetDecimalValue("ORCM_TaxP3")),
                              new DbDecimalParameter("vatValue3", comboMemberItem.GetDecimalValue("ORCM_TaxS3")),
                              new DbDecimalParameter("totalValueWithoutVAT", comboMemberItem.GetDecimalValue("ORCM_Total")),
                              new DbDecimalParameter("totalValueWithoutDiscountsAndVAT", comboMemberItem.GetDecimalValue("ORCM_TotalR")),
                              new DbStringParameter("disDesc", comboMemberItem.GetStringValue("ORCM_DisDesc", false), false),
                              new DbDecimalParameter("subtotal1", comboMemberItem.GetDecimalValue("ORCM_Subtotal1")),
                              new DbDecimalParameter("subtotal2", comboMemberItem.GetDecimalValue("ORCM_Subtotal2")),
                              new DbDecimalParameter("subtotal3", comboMemberItem.GetDecimalValue("ORCM_Subtotal3")),
                              new DbDecimalParameter("subtotal4", comboMemberItem.GetDecimalValue("ORCM_Subtotal4")),
                              new DbDecimalParameter("subtotal5", comboMemberItem.GetDecimalValue("ORCM_Subtotal5")));

                           orderItemMemberInternalId++;
                        }
                     }
                  }

                  // Remembered discounts need customer, sales team, order type and row type.
                  // Without any one of them, the stored values for this row are left as they were.
                  if (orderDraft.Customer != null && orderDraft.SalesTeam != null
                      && orderDraft.Type != null && itemType != null)
                  {
                     // Old values for this product and context are cleared first, so a discount
                     // that is no longer applied manually disappears.
                     DatabaseContext.Current.Database.ExecuteNonQuery(DeleteProdDiscountLastRowValueStatement, true,
                                                    new DbIntParameter("productId", productInternalId),
                                                    new DbIntParameter("customerId", orderDraft.Customer.CustomerInternalId),
                                                    new DbIntParameter("salesTeamId", orderDraft.SalesTeam.SalesTeamInternalId),
                                                    new DbIntParameter("ordTypeId", (int)CodelistItemId.OrderType),
                                                    new DbIntParameter("ordTypeKey", orderDraft.Type.CodelistItemInternalId),
                                                    new DbIntParameter("ordRowTypeId", (int)CodelistItemId.OrderRowType),
                                                    new DbIntParameter("ordRowTypeKey", itemType));

                     // Rebuilds the row's applied discounts from disDesc, the draft, the product
                     // and the temporary row id.
                     var discounts = new AppliedDiscountCollection(disDesc, orderDraft, productInternalId, temporaryOrderItemInternalId, false);
                     discounts.LoadItems();
                     // Only discounts that are both manual and initialized are remembered.
                     foreach (var discount in discounts.Where(x => x.IsManual && x.IsInitialized))
                     {
                        decimal value = 0;
                        // Discounts are stored with a sign: percentage and value discounts are
                        // negative, special prices positive. Example: 10 percent gives -10, a
                        // value discount of 2.50 gives -2.50, and a special price of 4.50 gives
                        // 4.50. Any other type stores 0.
                        switch (discount.Type)
                        {
                           case DiscountType.PercentageDiscount:
                              value = -1 * ((AppliedPercentageDiscount)discount).PercentageDiscount;
                              break;
                           case DiscountType.SpecialPrice:
                              value = ((AppliedSpecialPrice)discount).SpecialPrice;
                              break;
                           case DiscountType.ValueDiscount:
                              value = -1 * ((AppliedValueDiscount)discount).ValueDiscount;
                              break;
                        }

                        DatabaseContext.Current.Database.ExecuteNonQuery(InsertProdDiscountLastRowValueStatement, true,
                                                       new DbIntParameter("discountId", discount.AppliedDiscountInternalId),
                                                       new DbIntParameter("productId", productInternalId),
                                                       new DbIntParameter("customerId", orderDraft.Customer.CustomerInternalId),
                                                       new DbIntParameter("salesTeamId", orderDraft.SalesTeam.SalesTeamInternalId),
                                                       new DbIntParameter("ordTypeId", (int)CodelistItemId.OrderType),
                                                       new DbIntParameter("ordTypeKey", orderDraft.Type.CodelistItemInternalId),
                                                       new DbIntParameter("ordRowTypeId", (int)CodelistItemId.OrderRowType),
                                                       new DbIntParameter("ordRowTypeKey", itemType),
                                                       new DbDecimalParameter("value", value));
                     }
                  }
               }
               // Incremented for every row, in draft and final saves alike, so the numbers stay
               // consecutive.
               orderItemInternalId++;
            }
         }
      }

      /// <summary>
      /// Brings CustomerInventory in line with the temporary inventory rows. Entries with cleared
      /// values are deleted first. Then each temporary row is inserted when it is flagged
      /// GenerateTabId, and otherwise updated by its existing id.
      /// </summary>
      private void InsertOrderCustomerProductInventories(OrderDraft orderDraft, int orderInternalId)
      {
         // Runs before the loop, so entries whose values were cleared are gone before any update
         // applies.
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteCustomerDeletedOrderProductInventoryStatement, true, new DbIntParameter("ordTid", orderInternalId));

         using (var temporaryOrderCustomerProductInventories = _orderTemporaryRepository.GetOrderCustomerProductInventories(orderDraft.TemporaryOrderInternalId))
         {
            foreach (var temporaryOrderCustomerProductInventory in temporaryOrderCustomerProductInventories)
            {
               // A missing flag counts as false and leads to the update branch.
               if (temporaryOrderCustomerProductInventory.GetBoolValue("GenerateTabId").GetValueOrDefault())
               {
                  // A new generator is built for each inserted entry, each tied to the user's
                  // device.
                  var databaseIdGenerator = new DatabaseIdGenerator(orderDraft.User.Device);
                  var customerInventoryInternalId = databaseIdGenerator.GenerateTabId(DatabaseTable.CustomerInventory);

                  DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderCustomerProductInventoryStatement, true,
                                                    new DbIntParameter("customerInventoryInternalId", customerInventoryInternalId),
                                                    new DbIntParameter("ordTid", orderInternalId),
                                                    new DbIntParameter("customerInternalId", temporaryOrderCustomerProductInventory.GetIntValue("CustomerInternalId")),
                                                    new DbIntParameter("productInternalId", temporaryOrderCustomerProductInventory.GetIntValue("ProductInternalId")),
                                                    new DbDecimalParameter("quantity", temporaryOrderCustomerProductInventory.GetDecimalValue("Quantity")),
                                                    new DbStringParameter("unitName", temporaryOrderCustomerProductInventory.GetStringValue("UnitName")),
                                                    new DbIntParameter("unitQty", temporaryOrderCustomerProductInventory.GetIntValue("UnitQuantity")));
               }
               else
               {
                  // A missing id becomes 0. Entries deleted above no longer exist, so their update
                  // changes no row.
                  var customerInventoryInternalId = temporaryOrderCustomerProductInventory.GetIntValue("CustomerInventoryInternalId").GetValueOrDefault();

                  DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderCustomerProductInventoryStatement, true,
                                                    new DbIntParameter("customerInventoryInternalId", customerInventoryInternalId),
                                                    new DbDecimalParameter("quantity", temporaryOrderCustomerProductInventory.GetDecimalValue("Quantity")),
                                                    new DbStringParameter("unitName", temporaryOrderCustomerProductInventory.GetStringValue("UnitName")),
                                                    new DbIntParameter("unitQty", temporaryOrderCustomerProductInventory.GetIntValue("UnitQuantity")));
               }
            }
         }
      }

      /// <summary>
      /// Inserts or updates the last-order date for the ordering user and customer.
      /// </summary>
      private void SetCustomerEx(OrderDraft orderDraft)
      {
         int userId = orderDraft.User.UserInternalId;
         // Chooses the customer the same way as the header does: the activity's customer when an
         // activity exists, otherwise the draft's customer.
         int customerId = orderDraft.Activity != null ? orderDraft.Activity.Customer.CustomerInternalId : orderDraft.Customer.CustomerInternalId;
         using (var customerEx = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectCustomerExItem, false,
             new DbIntParameter("customerId", customerId),
             new DbIntParameter("userId", userId)))
         {
            // With no entry yet, one is created; otherwise only the date changes.
            if (customerEx == null)
            {
               DatabaseContext.Current.Database.ExecuteNonQuery(InsertCustomerExItem, false,
                                 new DbIntParameter("customerId", customerId),
                                 new DbIntParameter("userId", userId),
                                 new DbDateTimeParameter("dateLastOrd", CurrentDateTime.Instance.Get()));
            }
            else
            {
               DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCustomerExItem, false,
                                 new DbDateTimeParameter("dateLastOrd", CurrentDateTime.Instance.Get()),
                                 new DbIntParameter("customerId", customerId),
                                 new DbIntParameter("userId", userId));
            }
         }
      }

      /// <summary>
      /// Books the order's budget commitment with status Created and its spending. For an order
      /// reopened from a final one, the final order's earlier commitment and spending are removed
      /// first, so only the new ones remain.
      /// </summary>
      private void SaveFinalCommitmentAndSpendings(OrderDraft orderDraft, DatabaseIdGenerator databaseIdGenerator)
      {
         var budgetSpendingRepository = new BudgetSpendingRepository();

         if (orderDraft.IsCreatedFromFinal)
         {
            if (orderDraft.OrderInternalId != null)
            {
               // The final order is found by internal id among all final orders loaded for the
               // draft's customer.
               var finalOrders = new FinalOrderCollection(orderDraft.Customer);
               finalOrders.LoadItems();
               var finalOrder = finalOrders.GetFinalOrder(orderDraft.OrderInternalId.Value);

               var budgetCommitmentRepository = new BudgetCommitmentRepository();
               budgetCommitmentRepository.DeleteCommitment(finalOrder);
               budgetSpendingRepository.DeleteBudgetSpending(finalOrder);
            }
         }
         // Uses the field repository with the status text Created, where the draft path passes
         // Draft.
         _budgetCommitmentRepository.InsertCommitment(orderDraft, "Created", databaseIdGenerator);
         budgetSpendingRepository.InsertBudgetSpending(orderDraft, databaseIdGenerator);
      }

      /// <summary>
      /// Earlier quota spendings are reverted and new ones written only when this validation check
      /// returns true; otherwise the existing spendings stay.
      /// </summary>
      private void SaveProductQuotaSpendings(OrderDraft orderDraft)
      {
         if (orderDraft.ValidationManager.IsProductQuotaWasExceededOrderItemValidation())
         {
            _productQuotaSpendingRepository.RevertProductQuotaSpendings(orderDraft.OrderInternalId);
            _productQuotaSpendingRepository.InsertProductQuotaSpendings(orderDraft);
         }
      }

      /// <summary>
      /// A draft save books its commitment with the status text Draft.
      /// </summary>
      private void SaveCommitmentDraft(OrderDraft orderDraft, DatabaseIdGenerator databaseIdGenerator)
      {
         _budgetCommitmentRepository.InsertCommitment(orderDraft, "Draft", databaseIdGenerator);
      }

      /// <summary>
      /// Writes the marker that IsOrderNotSynchronized looks for.
      /// </summary>
      private void InsertEditableDocuments(int documentInternalId)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(InsertEditableDocumentsStatement, false,
                           new DbIntParameter("documentId", documentInternalId));
      }

      /// <summary>
      /// Maps each row number to the quantity of its Ordered history entry, read before DeleteOrder
      /// can remove it. Null row ids or quantities become 0, and Dictionary.Add throws
      /// ArgumentException if two entries share a row number.
      /// </summary>
      private Dictionary<int, decimal> GetOriginalQuantities(int orderInternalId)
      {
         Dictionary<int, decimal> originalQuantities = new Dictionary<int, decimal>();

         // Passes the Ordered status as @orderedQty, so only ordered quantities are collected.
         using (var originalOrderTemporaryItems = DatabaseContext.Current.Database.ExecuteQuery(ExistOrderRowQtyRejectedRowStatement, true, new DbIntParameter("orderInternalId", orderInternalId), new DbIntParameter("orderedQty", (int)OrderItemQtyStatus.Ordered)))
         {
            foreach (var originalOrderRowQty in originalOrderTemporaryItems)
            {
               originalQuantities.Add(originalOrderRowQty.GetIntValue("ORDR_ID").GetValueOrDefault(0), originalOrderRowQty.GetDecimalValue("ORDRQ_Qty").GetValueOrDefault(0));
            }
         }

         return originalQuantities;
      }

      /// <summary>
      /// True when an Ordered entry exists for the given order and row number.
      /// </summary>
      internal bool ExistOrderRowQtyOrderedRow(int orderInternalId, int numberRow)
      {
         using (var dr = DatabaseContext.Current.Database.ExecuteQueryTopOne(ExistOrderRowQtyOrderedRowStatement, true,
            new DbIntParameter("orderInternalId", orderInternalId),
            new DbIntParameter("orderItemInternalId", numberRow),
            new DbIntParameter("orderItemQtyStatus", (int)OrderItemQtyStatus.Ordered)))
         {
            return dr != null;
         }
      }

      /// <summary>
      /// Same check for the Rejected status. It reuses the ordered statement, since only the status
      /// parameter differs.
      /// </summary>
      internal bool ExistOrderRowQtyRejectedRow(int orderInternalId, int numberRow)
      {
         using (var dr = DatabaseContext.Current.Database.ExecuteQueryTopOne(ExistOrderRowQtyOrderedRowStatement, true,
             new DbIntParameter("orderInternalId", orderInternalId),
             new DbIntParameter("orderItemInternalId", numberRow),
             new DbIntParameter("orderItemQtyStatus", (int)OrderItemQtyStatus.Rejected)))
         {
            return dr != null;
         }
      }

      #endregion Methods
   }
}
