/*
 * Stores compensation documents in the shared order tables: a header in Order_tab, one customer
 * snapshot per role, an optional payment-term copy, extension data, a status log entry, VAT
 * totals, and numbered item rows with their batches. Saving a draft and saving a final document
 * follow the same delete-then-reinsert path inside ExecuteWithinTransaction. If the draft already
 * has an internal id, its stored parts are removed first; if not, a new id is generated from the
 * user's device and written back onto the draft. The final path also generates a prefixed
 * compensation number, records budget commitments or spending per row, saves the warehouse unload
 * and registers the document in EditableDocuments. Other entry points delete a stored draft, add
 * final items to the user's warehouse load, and read or append status log entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Budgets.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Warehouses;

namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
    internal class CompensationRepository
    {
        private const string InsertOrderStatement = @"
         insert into Order_tab(
         ORD_TID, 
         ORD_DeliveryDate, 
         ORD_Delivery, 
         ORD_Status, 
         ORD_IntType, 
         ORD_Type,
         ORD_CompensationID,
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
         USR_ID, 
         CUS_ID, 
         DST_ID, 
         APP_ID, 
         ST_ID, 
         PT_ID,
         TRIP_ID)
         values (
         @ordTid, 
         @deliveryDate, 
         @deliveryNote, 
         @status, 
         @intType, 
         @type,
         @compensationId,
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
         @userId, 
         @customerId, 
         @dstId, 
         @activityId, 
         @salesTeamId, 
         @ptId,
         @tripId)";

        private const string InsertOrderRowStatement = @"
         insert into OrderRow(
         ORD_TID,                       
         ORDR_ID, 
         ORDR_SeqNo, 
         PRD_ID,
         ORDR_ProductName, 
         ORDR_ProductLongName, 
         BudgetTerritory_BUD_ID,
         BudgetTerritory_TER_ID,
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
         ORDR_Weight, 
         ORDR_Volume, 
         ORDR_IntType, 
         ORDR_Type,         
         ORDR_DisDesc,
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
         ORDR_Photo_StorageFileName,
         ORDR_Note)
         values (
         @ordTid,
         @orderItemInternalId, 
         @sequenceNumber, 
         @productInternalId, 
         @productName, 
         @productLongName, 
         @budgetInternalId,
         @territoryInternalId,
         @quantity, 
         @uoM, 
         @eachesPerUoM,
         @priceOfEach, 
         @vatRate, 
         @vatValue, 
         @vat2Rate, 
         @vat2Value, 
         @vat3Rate, 
         @vat3Value, 
         @totalValueWithoutVAT, 
         @totalValueWithoutDiscountsAndVAT, 
         @uoMWeight, 
         @uoMVolume, 
         @orderItemType,
         @orderType,
         @discountDesc,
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
         @photo,   
         @note)";

        /// <summary>
        /// Address snapshot of one customer role. ORDCI_ID holds the numeric
        /// CompensationCustomerInfoType value, so a compensation has at most one row per role.
        /// </summary>
        private const string InsertCustomerInfoStatement = @"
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

        /// <summary>
        /// Returns one more than the largest ORDL_Date logged for the compensation, or 1 when it
        /// has no log rows, because coalesce replaces the null max with 0.
        /// </summary>
        private const string GetNextOrderLogStatement = @"
         select coalesce(max(Order_tabLog.ORDL_Date), 0) + 1 as NextId
           from Order_tabLog
          where Order_tabLog.ORD_TID = @ordTid";

        private const string InsertOrderLogStatement = @"
         insert into Order_tabLog(
         ORD_TID, 
         ORDL_GUID,
         ORDL_Status, 
         ORDL_Date, 
         ORDL_Flags, 
         ORDL_TReserved, 
         ORDL_LReserved, 
         ORDL_NReserved,
         ORDL_Signature,
         ORDL_Photo_StorageFileName)
         values (
         @ordTid,
         @ordlGuid,
         @ordlId, 
         @date, 
         @flags, 
         @tReserved, 
         @lReserved, 
         @nReserved,
         @signature,
         @photoStorageFileName)";

        /// <summary>
        /// Copies the current PaymentTerm row into Order_tabPaymentTerm with insert-select. If no
        /// PaymentTerm has the given PT_ID, the select is empty and nothing is inserted.
        /// </summary>
        private const string InsertOrderPaymentTermStatement = @"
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

        private const string InsertOrderExStatement = @"
         insert into Order_tabExt(
         ORD_TID, 
         ORDE_PONumber,
         ORDE_TReserved,
         ORDE_LReserved,
         ORDE_NReserved,
         ORDE_Note)
         values (
         @ordTid,
         @cusID,
         @tReserved,
         @lReserved,
         @nReserved,
         @note)";

        /// <summary>
        /// One VAT summary line per VAT type and rate of the compensation.
        /// </summary>
        private const string InsertOrderVatStatement = @"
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
        /// The delete statements below each remove every row of one table for a given ORD_TID.
        /// DeleteCompensation runs them in a fixed order.
        /// </summary>
        private const string DeleteOrderStatement = @"
         delete from Order_tab
         where Order_tab.ORD_TID = @ordTid";

        private const string DeleteOrderExStatement = @"
         delete from Order_tabExt
         where Order_tabExt.ORD_TID = @ordTid";

        private const string DeleteOrderCusInfoStatement = @"
         delete from Order_tabCusInfo
         where Order_tabCusInfo.ORD_TID = @ordTid";

        private const string DeleteOrderLogStatement = @"
         delete from Order_tabLog
         where Order_tabLog.ORD_TID = @ordTid";

        private const string DeleteOrderVatStatement = @"
         delete from OrderVat
         where OrderVat.ORD_TID = @ordTid";

        private const string DeleteOrderPaymentTermStatement = @"
         delete from Order_tabPaymentTerm
         where Order_tabPaymentTerm.ORD_TID = @ordTid";

        private const string DeleteOrderRowStatement = @"
         delete from OrderRow
         where OrderRow.ORD_TID = @ordTid";

        /// <summary>
        /// Registers a saved document id. Only the final save path calls it.
        /// </summary>
        private const string InsertEditableDocumentsStatement = @"
         insert into EditableDocuments(
            ORD_TID)
         values (
            @documentId)";

        /// <summary>
        /// Removes the batches of a single item row. InsertCompensationRow runs it before
        /// reinserting that row's batches, because DeleteCompensation does not touch OrderBatch.
        /// </summary>
        private const string DeleteCompensationItemBatchesStatement = @"
         delete from OrderBatch 
          where OrderBatch.ORD_TID = @ordTid
            and OrderBatch.ORDR_ID = @orderItemInternalId";
		    
        /// <summary>
        /// One batch line of an item row. OB_ID is numbered from 1 within each row.
        /// </summary>
        private const string InsertCompensationItemBatchesStatement = @"
         insert into OrderBatch(
            ORD_TID,
            ORDR_ID,
            OB_ID,
            OB_BestBefore,
            OB_Batch,
            OB_Quantity)
         values(
            @compensationInternalId,
            @compensationItemInternalId,
            @batchItemInternalId,            
            @bestBefore,
            @batch,
            @quantity)";
			
        /// <summary>
        /// Writes budget spending per item when the configured deduction type is Spending, and only
        /// on the final save.
        /// </summary>
        private readonly BudgetSpendingRepository _budgetSpendingRepository;
        /// <summary>
        /// Writes budget commitments per item when the configured deduction type is Commitment, and
        /// only on the final save.
        /// </summary>
        private readonly BudgetCommitmentRepository _budgetCommitmentRepository;
        /// <summary>
        /// Turns CompensationStatus values into the text stored in ORD_Status and ORDL_Status.
        /// </summary>
        private readonly CompensationStatusToDbValueConverter _compensationStatusToDbValueConverter;

        /// <summary>
        /// Each repository instance builds its own helper repositories and converter; none are
        /// shared between instances.
        /// </summary>
        internal CompensationRepository()
        {
            _budgetSpendingRepository = new BudgetSpendingRepository();
            _budgetCommitmentRepository = new BudgetCommitmentRepository();
            _compensationStatusToDbValueConverter = new CompensationStatusToDbValueConverter();
        }

        /// <summary>
        /// Persists the draft as a final compensation and returns a FinalCompensation that refers
        /// to the same internal id. Customer, Wholesaler, SalesTeam, Activity.User and
        /// Activity.Trip are dereferenced without null checks, so each must be set. BillTo, ShipTo,
        /// Payer, PaymentTerm and the codelist values may be null.
        /// </summary>
        internal FinalCompensation SaveFinalCompensation(CompensationDraft compensationDraft)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // The generator is tied to the user's device, so ids and the compensation number
                // come from that device's sequences.
                var databaseIdGenerator = new DatabaseIdGenerator(compensationDraft.Activity.User.Device);
                // A new prefixed compensation number is generated on every final save, even for a
                // draft that was saved before. Draft saves store null in ORD_CompensationID.
                var compensationId = databaseIdGenerator.GenerateTabIdWithPrefix(DatabaseTable.CompensationId);
                // An unsaved draft gets a new internal id here, and the id is written back onto
                // the draft. An already saved draft keeps its id, and its old rows are deleted so
                // the inserts below do not collide on the same ORD_TID.
                if (!compensationDraft.CompensationDraftInternalId.HasValue)
                {
                    compensationDraft.CompensationDraftInternalId = databaseIdGenerator.GenerateTabId(DatabaseTable.OrderInternalId);
                }
                else
                {
                    DeleteCompensation(compensationDraft.CompensationDraftInternalId.Value);
                }

                // Unlike the draft path, the header's PT_ID is passed as null here, so the payment
                // term survives only as the Order_tabPaymentTerm copy.
                if (compensationDraft.PaymentTerm != null)
                {
                    var ptId = compensationDraft.PaymentTerm.PaymentTermInternalId;
                    InsertOrderPaymentTerm(compensationDraft.CompensationDraftInternalId.Value, ptId);
                }

                // The deduction type is read once and used twice: it sets ORD_MarkedForSettlement
                // (true only for Commitment), and InsertOrderRows uses it to choose commitment or
                // spending records.
                var budgetDeductionType = compensationDraft.CompensationConfigurationRepository.GetBudgetDeduction();
                InsertOrder(compensationDraft, compensationId, _compensationStatusToDbValueConverter.Convert(CompensationStatus.Created), null, budgetDeductionType == BudgetDeductionType.Commitment);

                // Five roles are written, each under its own ORDCI_ID. Roles whose customer is
                // null are skipped inside InsertOrderCustomerInfo.
                InsertOrderCustomerInfo(compensationDraft.CompensationDraftInternalId.Value, compensationDraft.Customer, CompensationCustomerInfoType.Customer);
                InsertOrderCustomerInfo(compensationDraft.CompensationDraftInternalId.Value, compensationDraft.Wholesaler, CompensationCustomerInfoType.Wholesaler);
                InsertOrderCustomerInfo(compensationDraft.CompensationDraftInternalId.Value, compensationDraft.BillTo, CompensationCustomerInfoType.BillTo);
                InsertOrderCustomerInfo(compensationDraft.CompensationDraftInternalId.Value, compensationDraft.ShipTo, CompensationCustomerInfoType.ShipTo);
                InsertOrderCustomerInfo(compensationDraft.CompensationDraftInternalId.Value, compensationDraft.Payer, CompensationCustomerInfoType.Payer);
                InsertOrderEx(compensationDraft.CompensationDraftInternalId.Value,
                    compensationDraft.CompensationPONumber, compensationDraft.TReserved, compensationDraft.LReserved,
                    compensationDraft.NReserved, compensationDraft.Note);
                // Only the final save stores the signature in the log. The draft path passes null
                // for it.
                InsertOrderLog(compensationDraft.CompensationDraftInternalId.Value, compensationDraft.Signature, compensationDraft.PhotoName, CompensationStatus.Created);
                InsertOrderVats(compensationDraft);
                // Rows are written after the header and VAT lines. The budget records made inside
                // use the row numbers assigned here.
                InsertOrderRows(compensationDraft, budgetDeductionType);

                // The warehouse unload and the EditableDocuments entry run inside the same
                // ExecuteWithinTransaction call as the document inserts.
                compensationDraft.CompensationWarehouseRepository.SaveEditableUnload();
                InsertEditableDocuments(compensationDraft.CompensationDraftInternalId.Value);
            });

            // Runs after ExecuteWithinTransaction returns. It reads the id that was assigned or
            // kept inside the lambda.
            return new FinalCompensation(compensationDraft.CompensationDraftInternalId.Value);
        }

        /// <summary>
        /// Saves the draft with Draft status: no compensation number, no signature, no budget
        /// records and not marked for settlement. Unlike the final path, the payment term id is
        /// also stored in the header's PT_ID.
        /// </summary>
        internal void SaveCompensationDraft(CompensationDraft compensationDraft)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                if (!compensationDraft.CompensationDraftInternalId.HasValue)
                {
                    // The id generator is created only when a new internal id is needed. The draft
                    // path never generates a compensation number.
                    var databaseIdGenerator = new DatabaseIdGenerator(compensationDraft.Activity.User.Device);
                    compensationDraft.CompensationDraftInternalId = databaseIdGenerator.GenerateTabId(DatabaseTable.OrderInternalId);
                }
                else
                {
                    DeleteCompensation(compensationDraft.CompensationDraftInternalId.Value);
                }

                // Stays null when the draft has no payment term, so both PT_ID and the
                // payment-term copy are left empty.
                int? paymentTermInternalId = null;
                if (compensationDraft.PaymentTerm != null)
                {
                    paymentTermInternalId = compensationDraft.PaymentTerm.PaymentTermInternalId;
                    InsertOrderPaymentTerm(compensationDraft.CompensationDraftInternalId.Value, paymentTermInternalId);
                }

                InsertOrder(compensationDraft, null, _compensationStatusToDbValueConverter.Convert(CompensationStatus.Draft), paymentTermInternalId, false);
                InsertOrderCustomerInfo(compensationDraft.CompensationDraftInternalId.Value, compensationDraft.Customer, CompensationCustomerInfoType.Customer);
                InsertOrderCustomerInfo(compensationDraft.CompensationDraftInternalId.Value, compensationDraft.Wholesaler, CompensationCustomerInfoType.Wholesaler);
                InsertOrderCustomerInfo(compensationDraft.CompensationDraftInternalId.Value, compensationDraft.BillTo, CompensationCustomerInfoType.BillTo);
                InsertOrderCustomerInfo(compensationDraft.CompensationDraftInternalId.Value, compensationDraft.ShipTo, CompensationCustomerInfoType.ShipTo);
                InsertOrderCustomerInfo(compensationDraft.CompensationDraftInternalId.Value, compensationDraft.Payer, CompensationCustomerInfoType.Payer);
                InsertOrderEx(compensationDraft.CompensationDraftInternalId.Value,
                    compensationDraft.CompensationPONumber, compensationDraft.TReserved, compensationDraft.LReserved,
                    compensationDraft.NReserved, compensationDraft.Note);
                InsertOrderLog(compensationDraft.CompensationDraftInternalId.Value, null, compensationDraft.PhotoName, CompensationStatus.Draft);
                InsertOrderVats(compensationDraft);
                // Passing null as the deduction type makes InsertOrderRows skip all budget
                // commitment and spending records.
                InsertOrderRows(compensationDraft, null);
            });
        }

        /// <summary>
        /// A draft that was never saved has no internal id, so nothing is deleted and no
        /// transaction is opened.
        /// </summary>
        internal void Delete(CompensationDraft compensationDraft)
        {
            if (compensationDraft.CompensationDraftInternalId.HasValue)
            {
                DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
                {
                    var compensationInternalId = compensationDraft.CompensationDraftInternalId.Value;
                    DeleteCompensation(compensationInternalId);
                });
            }
        }

        /// <summary>
        /// Adds every item of a final compensation that has a product to a load on the user's
        /// warehouse, then saves that load against the compensation. Nothing happens when the user
        /// or the warehouse is null.
        /// </summary>
        internal void SaveEditableLoad(FinalCompensation finalCompensation)
        {
            if (finalCompensation.User != null && finalCompensation.User.Warehouse != null)
            {
                var editableLoad = finalCompensation.User.Warehouse.AddProducts();
                // Both item collections are loaded explicitly before they are read.
                editableLoad.EditableLoadItems.LoadItems();
                finalCompensation.CompensationItems.LoadItems();
                foreach (var compensationItem in finalCompensation.CompensationItems)
                {
                    if (compensationItem.Product != null)
                    {
                        // A load item is added for each item with a product, even when no quantity
                        // is assigned to it below.
                        var loadItem = editableLoad.EditableLoadItems.AddLoadItem(compensationItem.Product);
                        // The quantity is converted from packages to pieces. For example, 3
                        // packages with UnitQuantity 12 give a load quantity of 36. A zero or
                        // negative quantity, or a missing UnitQuantity, leaves the load item's
                        // quantity as AddLoadItem created it.
                        if (compensationItem.Quantity > decimal.Zero)
                        {
                            if (compensationItem.UnitQuantity.HasValue)
                            {
                                loadItem.Quantity = compensationItem.Quantity*(decimal?)compensationItem.UnitQuantity;
                            }
                        }
                    }
                }

                editableLoad.Save(finalCompensation);
            }
        }

        /// <summary>
        /// Runs GetNextOrderLogStatement for one compensation. For example, a compensation whose
        /// largest ORDL_Date is 4 yields 5, and one with no log rows yields 1.
        /// </summary>
        internal int GetNextOrderLog(int compensationInternalId)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(GetNextOrderLogStatement, true,
                new DbIntParameter("ordTid", compensationInternalId));
        }

        /// <summary>
        /// Appends one status log entry stamped with CurrentDateTime. Flags are 0, the three
        /// reserved columns get parameters created without a value, and signature and photo name
        /// are stored as given, which may be null.
        /// </summary>
        internal void InsertOrderLog(int compensationInternalId, byte[] signature, string photoStorageFileName,
                                     CompensationStatus compensationStatus)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderLogStatement, true,
                new DbIntParameter("ordTid", compensationInternalId),
                new DbGuidParameter("ordlGuid", Guid.NewGuid()),
                new DbStringParameter("ordlId", _compensationStatusToDbValueConverter.Convert(compensationStatus)),
                new DbDateTimeParameter("date", CurrentDateTime.Instance.Get()),
                new DbIntParameter("flags", 0),
                new DbStringParameter("tReserved"),
                new DbIntParameter("lReserved"),
                new DbDecimalParameter("nReserved"),
                new DbBlobParamter("signature", signature),
                new DbStringParameter("photoStorageFileName", photoStorageFileName));
        }
        
        /// <summary>
        /// Writes the header row. The draft's optional references are turned into nullable ids, and
        /// a null reference is stored as a null column.
        /// </summary>
        private void InsertOrder(CompensationDraft compensationDraft, string compensationId, string compensationStatus,
            int? paymentTermInternalId, bool markedForSettlement)
        {
            // These stay null unless the matching reference on the draft is set.
            int? billToInternalId = null, shipToInternalId = null, payerInternalId = null, codelist1 = null,
                codelist2 = null, codelist3 = null, codelist4 = null, codelist5 = null, codelist6 = null, type = null;

            if (compensationDraft.BillTo != null)
            {
                billToInternalId = compensationDraft.BillTo.CustomerInternalId;
            }
            if (compensationDraft.ShipTo != null)
            {
                shipToInternalId = compensationDraft.ShipTo.CustomerInternalId;
            }
            if (compensationDraft.Payer != null)
            {
                payerInternalId = compensationDraft.Payer.CustomerInternalId;
            }
            if (compensationDraft.Codelist1Value != null)
            {
                codelist1 = compensationDraft.Codelist1Value.CodelistItemInternalId;
            }
            if (compensationDraft.Codelist2Value != null)
            {
                codelist2 = compensationDraft.Codelist2Value.CodelistItemInternalId;
            }
            if (compensationDraft.Codelist3Value != null)
            {
                codelist3 = compensationDraft.Codelist3Value.CodelistItemInternalId;
            }
            if (compensationDraft.Codelist4Value != null)
            {
                codelist4 = compensationDraft.Codelist4Value.CodelistItemInternalId;
            }
            if (compensationDraft.Codelist5Value != null)
            {
                codelist5 = compensationDraft.Codelist5Value.CodelistItemInternalId;
            }
            if (compensationDraft.Codelist6Value != null)
            {
                codelist6 = compensationDraft.Codelist6Value.CodelistItemInternalId;
            }
            // The document type comes from the Type codelist item and goes into ORD_Type.
            if (compensationDraft.Type != null)
            {
                type = compensationDraft.Type.CodelistItemInternalId;
            }

            // The timestamp is written back onto the draft before the insert, so the in-memory
            // draft and ORD_LastChange hold the same value.
            compensationDraft.LastChangedDate = CurrentDateTime.Instance.Get();

            // ORD_Total and ORD_TotalR both receive TotalValueWithoutVAT, while ORD_TotalD
            // receives TotalValue. DeliveryDate.Date drops the time of day, so a delivery at 14:30
            // is stored as midnight of that day.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderStatement, true,
                new DbIntParameter("ordTid", compensationDraft.CompensationDraftInternalId), 
                new DbDateParameter("deliveryDate", compensationDraft.DeliveryDate.Date),
                new DbStringParameter("deliveryNote", compensationDraft.DeliveryNote), 
                new DbStringParameter("status", compensationStatus),
                new DbStringParameter("intType", CompensationDraft.IntTypeIdentifier),
                new DbIntParameter("type", type), new DbStringParameter("compensationId", compensationId),
                new DbIntParameter("billToId", billToInternalId), 
                new DbIntParameter("shipToId", shipToInternalId),
                new DbIntParameter("payerId", payerInternalId), 
                new DbDecimalParameter("total", compensationDraft.TotalValueWithoutVAT),
                new DbDecimalParameter("totalD", compensationDraft.TotalValue), 
                new DbDecimalParameter("totalR", compensationDraft.TotalValueWithoutVAT),
                new DbDecimalParameter("roundSum", compensationDraft.CentRoundingValue), 
                new DbDecimalParameter("totalWeight", compensationDraft.GrossWeight),
                new DbDecimalParameter("totalVolume", compensationDraft.TotalVolume), 
                new DbIntParameter("flags", 0),
                new DbIntParameter("codelist1", codelist1), new DbIntParameter("codelist2", codelist2),
                new DbIntParameter("codelist3", codelist3), new DbIntParameter("codelist4", codelist4),
                new DbIntParameter("codelist5", codelist5), new DbIntParameter("codelist6", codelist6),
                new DbBoolParamter("markedForSettlement", markedForSettlement),
                new DbDateTimeParameter("lastChange", compensationDraft.LastChangedDate),
                new DbIntParameter("printed", 0), 
                new DbIntParameter("userId", compensationDraft.Activity.User.UserInternalId),
                new DbIntParameter("customerId", compensationDraft.Customer.CustomerInternalId), 
                new DbIntParameter("dstId", compensationDraft.Wholesaler.CustomerInternalId),
                new DbIntParameter("activityId", compensationDraft.Activity.GetActivityInternalId()), 
                new DbIntParameter("salesTeamId", compensationDraft.SalesTeam.SalesTeamInternalId),
                new DbIntParameter("ptId", paymentTermInternalId),
                new DbIntParameter("tripId", compensationDraft.Activity.Trip.TripInternalId)
                );
        }

        /// <summary>
        /// Writes the compensated items first, then the compensation items, under one running row
        /// number that starts at 1. For example, two compensated items and three compensation items
        /// get rows 1–2 and 3–5. Empty items are excluded by the NotEmpty collections. Budget
        /// records are written only when a deduction type is given.
        /// </summary>
        private void InsertOrderRows(CompensationDraft compensationDraft, BudgetDeductionType? budgetDeductionType)
        {
            int compensationItemInternalId = 1;
            foreach (var compensatedItem in compensationDraft.CompensatedItems.NotEmptyCompensatedItems)
            {
                // The reason codelist id is passed as the orderType argument, so it ends up in
                // ORDR_Type.
                int? reason = null;
                if (compensatedItem.Reason != null)
                {
                    reason = compensatedItem.Reason.CodelistItemInternalId;
                }

                // GetValueOrDefault would give 0 for a missing id, but both callers assign the id
                // before calling this method. Compensated items carry a discount description and a
                // photo name; compensation items pass null for both.
                InsertCompensationRow(compensationDraft.CompensationDraftInternalId.GetValueOrDefault(),
                    compensationItemInternalId,
                    compensatedItem.Product,
                    compensatedItem.Budget,
                    compensatedItem.Quantity,
                    compensatedItem.Unit, compensatedItem.BasePrice,
                    compensatedItem.VATRate, compensatedItem.VAT, compensatedItem.VAT2Rate,
                    compensatedItem.VAT2, compensatedItem.VAT3Rate, compensatedItem.VAT3,
                    compensatedItem.ValueWithoutVAT,
                    compensatedItem.Weight, compensatedItem.Volume, (int?) CompensationItemType.Compensated, reason,
                    compensatedItem.GetActualDiscountDesc(), compensatedItem.Codelist1Value, compensatedItem.Codelist2Value,
                    compensatedItem.Codelist3Value, compensatedItem.Codelist4Value,
                    compensatedItem.Codelist5Value, compensatedItem.Codelist6Value,
                    compensatedItem.TextField, compensatedItem.IntegerField, compensatedItem.DecimalField,
                    compensatedItem.PhotoName, compensatedItem.Note, compensatedItem.Batches.NotEmptyCompensatedItemmBatches);

                // The row number is written back onto the item before the budget record for that
                // item is created.
                compensatedItem.CompensatedItemInternalId = compensationItemInternalId;

                // Without a deduction type, as on the draft path, no budget record is written. A
                // deduction type other than Commitment or Spending matches no case and also writes
                // nothing.
                if (budgetDeductionType.HasValue && budgetDeductionType.HasValue)
                {
                    switch (budgetDeductionType.Value)
                    {
                        case BudgetDeductionType.Commitment:
                            _budgetCommitmentRepository.InsertCommitment(compensatedItem, compensationDraft);
                            break;
                        case BudgetDeductionType.Spending:
                            _budgetSpendingRepository.InsertBudgetSpending(compensatedItem, compensationDraft);
                            break;
                    }    
                }

                // Incremented after each row so that the second loop continues the numbering where
                // the first loop stopped.
                compensationItemInternalId++;
            }

            // Same steps as the loop above, but the items are tagged with
            // CompensationItemType.Compensation.
            foreach (var compensationItem in compensationDraft.CompensationItems.NotEmptyCompensationItems)
            {
                int? reason = null;
                if (compensationItem.Reason != null)
                {
                    reason = compensationItem.Reason.CodelistItemInternalId;
                }
                InsertCompensationRow(compensationDraft.CompensationDraftInternalId.GetValueOrDefault(),
                    compensationItemInternalId,
                    compensationItem.Product,
                    compensationItem.Budget,
                    compensationItem.Quantity,
                    compensationItem.Unit, compensationItem.BasePrice,
                    compensationItem.VATRate,compensationItem.VAT, compensationItem.VAT2Rate,
                    compensationItem.VAT2, compensationItem.VAT3Rate, compensationItem.VAT3,
                    compensationItem.ValueWithoutVAT,
                    compensationItem.Weight, compensationItem.Volume, (int?)CompensationItemType.Compensation, reason, null,
                    compensationItem.Codelist1Value, compensationItem.Codelist2Value, compensationItem.Codelist3Value,
                    compensationItem.Codelist4Value, compensationItem.Codelist5Value, compensationItem.Codelist6Value,
                    compensationItem.TextField, compensationItem.IntegerField, compensationItem.DecimalField,
                    null, compensationItem.Note, compensationItem.Batches.NotEmptyCompensatedItemmBatches);

                // The number is stored in CompensationItemInternalId, which is a different
                // property from the CompensatedItemInternalId used above.
                compensationItem.CompensationItemInternalId = compensationItemInternalId;

                if (budgetDeductionType.HasValue && budgetDeductionType.HasValue)
                {
                    switch (budgetDeductionType.Value)
                    {
                        case BudgetDeductionType.Commitment:
                            _budgetCommitmentRepository.InsertCommitment(compensationItem, compensationDraft);
                            break;
                        case BudgetDeductionType.Spending:
                            _budgetSpendingRepository.InsertBudgetSpending(compensationItem, compensationDraft);
                            break;
                    }
                }

                compensationItemInternalId++;
            }
        }

        /// <summary>
        /// Inserts one item row and then replaces its batches. product and unit are dereferenced
        /// without null checks, so both must be set. A null budget leaves the budget and territory
        /// columns null.
        /// </summary>
        private void InsertCompensationRow(int compensationDraftInternalId, int numberRow, Product product, Budget budget, decimal quantity,
            ProductPackage unit, decimal basePrice, decimal? vatRate, decimal? vatValue, decimal? vat2Rate,
            decimal? vat2Value, decimal? vat3Rate, decimal? vat3Value, decimal totalValueWithoutVat, decimal? weight,
            decimal? volume,
            int? orderItemType, int? orderType, string discountDesc, CodelistItem codelist1, CodelistItem codelist2,
            CodelistItem codelist3, CodelistItem codelist4, CodelistItem codelist5, CodelistItem codelist6,
            string tReserved, int? lReserved, decimal? nReserved, string photoName, string note, IEnumerable<EditableCompensationItemBatch> batches)
        {
            int? codelist1Value = null, codelist2Value = null, codelist3Value = null, codelist4Value = null, codelist5Value = null,
                codelist6Value = null, budgetInternalId = null, territoryInternalId = null;

            if (codelist1 != null)
            {
                codelist1Value = codelist1.CodelistItemInternalId;
            }
            if (codelist2 != null)
            {
                codelist2Value = codelist2.CodelistItemInternalId;
            }
            if (codelist3 != null)
            {
                codelist3Value = codelist3.CodelistItemInternalId;
            }
            if (codelist4 != null)
            {
                codelist4Value = codelist4.CodelistItemInternalId;
            }
            if (codelist5 != null)
            {
                codelist5Value = codelist5.CodelistItemInternalId;
            }
            if (codelist6 != null)
            {
                codelist6Value = codelist6.CodelistItemInternalId;
            }
            // The budget supplies two columns at once, BudgetTerritory_BUD_ID and
            // BudgetTerritory_TER_ID.
            if (budget != null)
            {
                budgetInternalId = budget.BudgetInternalId;
                territoryInternalId = budget.TerritoryInternalId;
            }

            // ORDR_Total and ORDR_TotalR both receive totalValueWithoutVat. The unit's name and
            // Qty fill ORDR_Unit and ORDR_UnitQTY.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderRowStatement, true,
                new DbIntParameter("ordTid", compensationDraftInternalId), 
                new DbIntParameter("orderItemInternalId", numberRow),
                new DbIntParameter("sequenceNumber", numberRow), 
                new DbIntParameter("productInternalId", product.ProductInternalId),
                new DbStringParameter("productName", product.Name),
                new DbStringParameter("productLongName", product.LongName),
                new DbIntParameter("budgetInternalId", budgetInternalId), 
                new DbIntParameter("territoryInternalId", territoryInternalId),
                new DbDecimalParameter("quantity", quantity), 
                new DbStringParameter("uoM", unit.Name),
                new DbIntParameter("eachesPerUoM", unit.Qty), 
                new DbDecimalParameter("priceOfEach", basePrice),
                new DbDecimalParameter("vatRate", vatRate), 
                new DbDecimalParameter("vatValue", vatValue),
                new DbDecimalParameter("vat2Rate", vat2Rate), 
                new DbDecimalParameter("vat2Value", vat2Value),
                new DbDecimalParameter("vat3Rate", vat3Rate), 
                new DbDecimalParameter("vat3Value", vat3Value),
                new DbDecimalParameter("totalValueWithoutVAT", totalValueWithoutVat),
                new DbDecimalParameter("totalValueWithoutDiscountsAndVAT", totalValueWithoutVat),
                new DbDecimalParameter("uoMWeight", weight), 
                new DbDecimalParameter("uoMVolume", volume),
                new DbIntParameter("orderItemType", orderItemType),
                new DbIntParameter("orderType", orderType),
                new DbIntParameter("flags", 0),
                new DbStringParameter("discountDesc", discountDesc),
                new DbIntParameter("codelist1", codelist1Value), new DbIntParameter("codelist2", codelist2Value),
                new DbIntParameter("codelist3", codelist3Value), new DbIntParameter("codelist4", codelist4Value),
                new DbIntParameter("codelist5", codelist5Value), new DbIntParameter("codelist6", codelist6Value),
                new DbStringParameter("rservedText", tReserved),
                new DbIntParameter("reservedInteger", lReserved),
                new DbDecimalParameter("reservedDecimal", nReserved), new DbStringParameter("photo", photoName),
                new DbStringParameter("note", note));

            // This row's existing batches are removed first, so re-saving a row does not duplicate
            // its batch lines.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteCompensationItemBatchesStatement, true,
                new DbIntParameter("ordTid", compensationDraftInternalId),
                new DbIntParameter("orderItemInternalId", numberRow));
            // Batch ids restart at 1 for every row. For example, row 3 with two batches gets OB_ID
            // 1 and 2. An empty batch sequence inserts nothing.
            int batchItemInternalId = 1;
            foreach (var batch in batches)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertCompensationItemBatchesStatement, false,
                    new DbIntParameter("compensationInternalId", compensationDraftInternalId), 
                    new DbIntParameter("compensationItemInternalId", numberRow), 
                    new DbIntParameter("batchItemInternalId", batchItemInternalId), 
                    new DbDateParameter("bestBefore", batch.BestBeforeDate), 
                    new DbStringParameter("batch", batch.BatchNumber), 
                    new DbDecimalParameter("quantity", batch.Quantity));

                batchItemInternalId++;
            }
        }

        /// <summary>
        /// Writes the address snapshot of one customer role. A null customer is skipped, so that
        /// role simply has no Order_tabCusInfo row.
        /// </summary>
        private void InsertOrderCustomerInfo(int compensationInternalId, Customer customer, CompensationCustomerInfoType compensationCustomerInfoType)
        {
            if (customer != null)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertCustomerInfoStatement, true,
                    new DbIntParameter("ordTid", compensationInternalId),
                    new DbIntParameter("ordciId", (int)compensationCustomerInfoType),
                    new DbStringParameter("name1", customer.Name),
                    new DbStringParameter("name2", customer.Name2),
                    new DbStringParameter("name3", customer.Name3),
                    new DbStringParameter("name4", customer.Name4), new DbStringParameter("addr1", customer.Address1),
                    new DbStringParameter("addr2", customer.Address2),
                    new DbStringParameter("city", customer.City), new DbStringParameter("zip", customer.Zip),
                    new DbStringParameter("district", customer.District),
                    new DbStringParameter("state", customer.State), new DbStringParameter("country", customer.Country));
            }
        }

        /// <summary>
        /// A null payment term id skips the insert, leaving the compensation without an
        /// Order_tabPaymentTerm row.
        /// </summary>
        private void InsertOrderPaymentTerm(int compensationInternalId, int? ptId)
        {
            if (ptId != null)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderPaymentTermStatement, true,
                    new DbIntParameter("ordTid", compensationInternalId), new DbIntParameter("ptId", ptId));
            }
        }

        /// <summary>
        /// The extension row is written only when at least one of the five values is non-null. An
        /// empty string counts as a value and still causes an insert.
        /// </summary>
        private void InsertOrderEx(int compensationInternalId, string orderPoNumber, string tReserved,
                                   int? lReserved, decimal? nReserved, string note)
        {
            if (orderPoNumber != null || tReserved != null || lReserved != null || nReserved != null || note != null)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderExStatement, true,
                    new DbIntParameter("ordTid", compensationInternalId),
                    new DbStringParameter("cusID", orderPoNumber),
                    new DbStringParameter("tReserved", tReserved),
                    new DbIntParameter("lReserved", lReserved),
                    new DbDecimalParameter("nReserved", nReserved),
                    new DbStringParameter("note", note));
            }
        }

        /// <summary>
        /// Writes one OrderVat row per VatTotals entry. A null collection or an empty one writes
        /// nothing.
        /// </summary>
        private void InsertOrderVats(CompensationDraft compensationDraft)
        {
            if (compensationDraft.VatTotals != null)
            {
                // The VAT type enum is converted to its stored text form before it is bound to
                // OV_VATType.
                var vatTypesToDbValueConverter = new VatTypesToDbValueConverter();
                foreach (var vatTotal in compensationDraft.VatTotals)
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderVatStatement, true,
                        new DbIntParameter("ordTid", compensationDraft.CompensationDraftInternalId.GetValueOrDefault()),
                        new DbStringParameter("ordVATType", vatTypesToDbValueConverter.Convert(vatTotal.VatType)), 
                        new DbDecimalParameter("vatP", vatTotal.VatRate), 
                        new DbDecimalParameter("total", vatTotal.VatTotalValue),
                        new DbDecimalParameter("vatS", vatTotal.VatValue));
                }
            }
        }

        /// <summary>
        /// Removes every stored part of a compensation except the batches, which
        /// InsertCompensationRow replaces row by row. The child tables are cleared before
        /// Order_tab, so the header row is removed last.
        /// </summary>
        private void DeleteCompensation(int compensationInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderRowStatement, true,
                new DbIntParameter("ordTid", compensationInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderCusInfoStatement, true,
                new DbIntParameter("ordTid", compensationInternalId));
            
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderLogStatement, true,
                new DbIntParameter("ordTid", compensationInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderVatStatement, true,
                new DbIntParameter("ordTid", compensationInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderPaymentTermStatement, true,
                new DbIntParameter("ordTid", compensationInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderExStatement, true,
                new DbIntParameter("ordTid", compensationInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderStatement, true,
                new DbIntParameter("ordTid", compensationInternalId));
        }

        /// <summary>
        /// Registers the saved document in EditableDocuments. It is called only from the final save
        /// path, after all other rows and the warehouse unload have been written.
        /// </summary>
        private void InsertEditableDocuments(int documentInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertEditableDocumentsStatement, false,
                new DbIntParameter("documentId", documentInternalId));
        }
    }
}
