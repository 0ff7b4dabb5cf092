/*
 * Keeps an editable working copy of a compensation document in three scratch tables:
 * TemporaryCompensation for the header, TemporaryCompensationItem for the rows and
 * TemporaryCompensationItemBatch for the batches. InitTemporaryTable first deletes any earlier
 * copy under the same id, then fills the copy from the stored Order_tab, OrderRow and OrderBatch
 * data. The draft overload recomputes VAT rates, reasons and budgets against current data, while
 * the overload for a final compensation copies the rows as stored. InsertNewCompensation starts an
 * empty header instead. New item and batch ids come from GetNextItemId and GetNextItemBatchId
 * before the matching insert, and each update method rewrites one column, keyed by compensation id
 * and by item or batch id where needed.
 */
using System;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.PaymentTerms;

namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
    /// <summary>
    /// Has no fields of its own: every method runs one or more of the SQL constants below against
    /// DatabaseContext.Current.Database with typed parameters, so the caller decides the order of
    /// steps and the ids used. Methods that take a draft key the scratch tables by its string
    /// TemporaryCompensationInternalId, while InitTemporaryTable keys them by the stored int id
    /// (CompensationDraftInternalId or CompensationInternalId).
    /// </summary>
    class CompensationTemporaryRepository
    {
        private const string InitCompensationStatement = @"
         insert into TemporaryCompensation(
            CompensationInternalId,
            CompensationNumber,
            DeliveryDate,
            DeliveryRemark,
            CompensationType,
            CompensationStatus,
            BillToInternalId,
            ShipToInternalId,
            PayerInternalId,
            TotalValueWithoutVAT,
            TotalValue,
            RoundTotalValue,
            TotalWeight,
            TotalVolume,
            Codelist1,
            Codelist2,
            Codelist3,
            Codelist4,
            Codelist5,
            Codelist6,
            CustomerSignature,
            CustomerSignatureText,
            CustomerInternalId,
            SalesTeamInternalId,
            PaymentTermInternalId,
            WholesalerInternalId,
            Identifier,
            PONumber,
            ReservedText,
            ReservedInteger,
            ReservedDecimal,
            Note,
            PhotoName)
         select
            Order_tab.ORD_TID,
            Order_tab.ORD_OrderID,
            Order_tab.ORD_DeliveryDate,
            Order_tab.ORD_Delivery,
            Order_tab.ORD_Type,
            Order_tab.ORD_Status, 
            Order_tab.ORD_BillTo_ID,
            Order_tab.ORD_ShipTo_ID, 
            Order_tab.ORD_Payer_ID,
            Order_tab.ORD_Total,
            Order_tab.ORD_TotalD,
            Order_tab.ORD_RoundSum,
            Order_tab.ORD_TotalWeight,
            Order_tab.ORD_TotalVolume,
            Order_tab.ORD_CL1,
            Order_tab.ORD_CL2, 
            Order_tab.ORD_CL3, 
            Order_tab.ORD_CL4, 
            Order_tab.ORD_CL5, 
            Order_tab.ORD_CL6,
            (select Order_tabLog.ORDL_Signature
               from Order_tabLog
              where Order_tabLog.ORD_TID = Order_tab.ORD_TID
                and Order_tabLog.ORDL_Signature is not null
                and Order_tabLog.ORDL_Date >= (select Order_tabLog.ORDL_Date
                                                  from Order_tabLog
                                                 where Order_tabLog.ORDL_Status = @statusCreated
                                                   and Order_tabLog.ORD_TID = Order_tab.ORD_TID
                                                 order by Order_tabLog.ORDL_Date desc
                                                 limit 1)
              order by Order_tabLog.ORDL_Date desc
              limit 1
            ) as Signature,
            (select Order_tabLog.ORDL_SignatureText
               from Order_tabLog
              where Order_tabLog.ORD_TID = Order_tab.ORD_TID
                and Order_tabLog.ORDL_SignatureText is not null
                and Order_tabLog.ORDL_Date >= (select Order_tabLog.ORDL_Date
                                                  from Order_tabLog
                                                 where Order_tabLog.ORDL_Status = @statusCreated
                                                   and Order_tabLog.ORD_TID = Order_tab.ORD_TID
                                                 order by Order_tabLog.ORDL_Date desc
                                                 limit 1)
              order by Order_tabLog.ORDL_Date desc
              limit 1
            ) as SignatureText,
            Order_tab.CUS_ID,
            Order_tab.ST_ID,
            Order_tab.PT_ID,
            Order_tab.DST_ID,
            Order_tabExt.ORDE_Identifier,
            Order_tabExt.ORDE_PONumber,
            Order_tabExt.ORDE_TReserved,
            Order_tabExt.ORDE_LReserved,
            Order_tabExt.ORDE_NReserved,
            Order_tabExt.ORDE_Note,
            (select Order_tabLog.ORDL_Photo_StorageFileName
               from Order_tabLog
              where Order_tabLog.ORD_TID = Order_tab.ORD_TID
                and Order_tabLog.ORDL_Photo_StorageFileName is not null
                and Order_tabLog.ORDL_Date >= (select Order_tabLog.ORDL_Date
                                                  from Order_tabLog
                                                 where Order_tabLog.ORDL_Status = @statusCreated
                                                   and Order_tabLog.ORD_TID = Order_tab.ORD_TID
                                                 order by Order_tabLog.ORDL_Date desc
                                                 limit 1)
              order by Order_tabLog.ORDL_Date desc
              limit 1
            )
         from Order_tab
              left outer join Order_tabExt
                   on Order_tabExt.ORD_TID = Order_tab.ORD_TID
         where Order_tab.ORD_TID = @CompensationInternalId";

        /// <summary>
        /// Creates a blank scratch header under an id supplied by the caller. All five totals start
        /// at 0: net value, value, rounded value, weight and volume. Columns not listed here are
        /// not set by this statement, among them CompensationNumber, DeliveryRemark, the six
        /// codelists, the signature, the photo and the reserved fields.
        /// </summary>
        private const string InsertNewCompensationStatement = @"
         insert into TemporaryCompensation(
            CompensationInternalId,
            DeliveryDate,
            CompensationType,
            CompensationStatus,
            BillToInternalId,
            ShipToInternalId,
            PayerInternalId,
            TotalValueWithoutVAT,
            TotalValue,
            RoundTotalValue,
            TotalWeight,
            TotalVolume,
            CustomerInternalId,
            SalesTeamInternalId,
            PaymentTermInternalId,
            WholesalerInternalId)
         values(
            @compensationInternalId,
            @deliveryDate,            
            @compensationType,
            @compensationStatus,
            @billToId,
            @shipToId,
            @payerId,
            0,
            0,
            0,
            0,
            0,
            @customerId,
            @salesTeamId,
            @paymentTermId,            
            @wholesalerId)";

        /// <summary>
        /// Copies every OrderRow of one stored compensation into TemporaryCompensationItem as
        /// stored: VAT rates and values, unit, price, reason in ORDR_Type, and the budget and
        /// territory the row already carries. Unlike InitEditDraftCompensationItemStatement,
        /// nothing is recomputed and no row is filtered out by product, user or sales team.
        /// </summary>
        private const string InitCompensationItemStatement = @"
         insert into TemporaryCompensationItem(
            CompensationInternalId, 
            CompensationItemInternalId,
            SequenceNumber,  
            ProductInternalId, 
            Quantity, 
            UoM,
            EachesPerUoM, 
            PriceOfEach, 
            VATRate, 
            VATValue, 
            VAT2Rate, 
            VAT2Value, 
            VAT3Rate, 
            VAT3Value, 
            TotalValueWithoutVAT,  
            UoMWeight, 
            UoMVolume, 
            CompensationItemType,
            ReasonType,
            BudgetInternalId,
            BudgetTerritoryInternalId,
            Codelist1,
            Codelist2,
            Codelist3,
            Codelist4,
            Codelist5,
            Codelist6,
            ReservedText, 
            ReservedInteger, 
            ReservedDecimal,
            Note,
            PhotoName)
         select
            OrderRow.ORD_TID, 
            OrderRow.ORDR_ID,
            OrderRow.ORDR_SeqNo, 
            OrderRow.PRD_ID, 
            OrderRow.ORDR_Qty, 
            OrderRow.ORDR_Unit, 
            OrderRow.ORDR_UnitQTY, 
            OrderRow.ORDR_UnitPrice, 
            OrderRow.ORDR_TaxP, 
            OrderRow.ORDR_TaxS, 
            OrderRow.ORDR_TaxP2, 
            OrderRow.ORDR_TaxS2, 
            OrderRow.ORDR_TaxP3, 
            OrderRow.ORDR_TaxS3, 
            OrderRow.ORDR_Total, 
            OrderRow.ORDR_Weight, 
            OrderRow.ORDR_Volume,
            OrderRow.ORDR_IntType, 
            OrderRow.ORDR_Type,
            OrderRow.BudgetTerritory_BUD_ID,
            OrderRow.BudgetTerritory_TER_ID,
            OrderRow.ORDR_CL1, 
            OrderRow.ORDR_CL2, 
            OrderRow.ORDR_CL3, 
            OrderRow.ORDR_CL4, 
            OrderRow.ORDR_CL5, 
            OrderRow.ORDR_CL6, 
            OrderRow.ORDR_TReserved, 
            OrderRow.ORDR_LReserved, 
            OrderRow.ORDR_NReserved,
            OrderRow.ORDR_Note,
            OrderRow.ORDR_Photo_StorageFileName
         from OrderRow
            left outer join BudgetSpending
              on BudgetSpending.Compensation_ORD_TID = OrderRow.ORD_TID
             and BudgetSpending.Compensation_ORDR_ID = OrderRow.ORDR_ID
            left outer join Commitment
              on Commitment.Compensation_ORD_TID = OrderRow.ORD_TID
             and Commitment.Compensation_ORDR_ID = OrderRow.ORDR_ID
         where OrderRow.ORD_TID = @CompensationInternalId";

        /// <summary>
        /// Copies every OrderBatch of one stored compensation into TemporaryCompensationItemBatch
        /// unchanged: item id, batch id, best-before date, batch number and quantity.
        /// GetNextItemBatchId later counts up from these copied batch ids.
        /// </summary>
        private const string InitCompensationItemBatchesStatement =@"
         insert into TemporaryCompensationItemBatch(
            CompensationInternalId, 
            CompensationItemInternalId,
            BatchInternalId,
            BestBefore,  
            BatchNumber, 
            Quantity)
         select
            OrderBatch.ORD_TID, 
            OrderBatch.ORDR_ID,
            OrderBatch.OB_ID,
            OrderBatch.OB_BestBefore, 
            OrderBatch.OB_Batch, 
            OrderBatch.OB_Quantity
         from OrderBatch
         where OrderBatch.ORD_TID = @compensationInternalId";

        private const string AvailableCompensatedReasonsStatement = @"
                                    select CL_Key from Codelist 
                                    where Codelist.CL_ID = @compensatedRowType AND Exists (
                                            select 1 from CodelistST 
                                            where CodelistST.CL_ID = Codelist.CL_ID 
                                                  and CodelistST.CL_KEY = Codelist.CL_KEY 
                                                  and CodelistST.ST_ID = @stId)
                                    order by 
                                        coalesce(CL_SeqNo,32768) COLLATE NOCASE ASC,
                                        CL_TParam COLLATE NOCASE ASC";

        private const string AvailableCompensationReasonsStatement = @"
                                    select CL_Key from Codelist 
                                    where Codelist.CL_ID = @compensationRowType AND Exists (
                                            select 1 from CodelistST 
                                            where CodelistST.CL_ID = Codelist.CL_ID 
                                                  and CodelistST.CL_KEY = Codelist.CL_KEY 
                                                  and CodelistST.ST_ID = @stId)
                                    order by 
                                        coalesce(CL_SeqNo,32768) COLLATE NOCASE ASC,
                                        CL_TParam COLLATE NOCASE ASC";
        private const string InitEditDraftCompensationItemStatement = @"
         insert into TemporaryCompensationItem(
            CompensationInternalId, 
            CompensationItemInternalId,
            SequenceNumber,  
            ProductInternalId, 
            Quantity, 
            UoM,
            EachesPerUoM, 
            PriceOfEach, 
            VATRate, 
            VATValue, 
            VAT2Rate, 
            VAT2Value, 
            VAT3Rate, 
            VAT3Value, 
            TotalValueWithoutVAT, 
            UoMWeight, 
            UoMVolume,
            CompensationItemType,
            ReasonType,
            BudgetInternalId,
            BudgetTerritoryInternalId,
            Codelist1,
            Codelist2,
            Codelist3,
            Codelist4,
            Codelist5,
            Codelist6,
            ReservedText, 
            ReservedInteger, 
            ReservedDecimal,
            Note,
            PhotoName)
         select
            OrderRow.ORD_TID, 
            OrderRow.ORDR_ID,
            OrderRow.ORDR_SeqNo, 
            OrderRow.PRD_ID, 
            OrderRow.ORDR_Qty, 
            ProdPackU.PPU_NAME, 
            ProdPackU.PPU_QTY, 
            OrderRow.ORDR_UnitPrice, 
            
         (case when Customer.CUS_VAT is null
               then case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null)
                         then 0 
                         else (select VatLevel.VT_Value 
                                 from VatLevel 
                                where VatLevel.PRD_VAT = Product.PRD_VAT 
                                  and coalesce(VatLevel.CUS_VAT, VatLevel.CUS_VAT2, VatLevel.CUS_VAT3) is null 
                                  and (   VatLevel.VT_ValidFrom is null 
                                       or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                  and (   VatLevel.VT_ValidTill is null 
                                       or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                order by VatLevel.VT_ID desc limit 1 
                              ) 
                    end 
               else case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null) 
                         then 0 
                         else coalesce((select VatLevel.VT_Value 
                                          from VatLevel 
                                         where VatLevel.PRD_VAT = Product.PRD_VAT 
                                           and VatLevel.CUS_VAT = Customer.CUS_VAT 
                                           and (   VatLevel.VT_ValidFrom is null 
                                                or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                           and (   VatLevel.VT_ValidTill is null 
                                                or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                         order by VatLevel.VT_ID desc limit 1), 
                                       0) 
                    end 
         end), 
            OrderRow.ORDR_TaxS, 
            
         (case when Customer.CUS_VAT2 is null 
               then null 
               else case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null)  
                         then 0 
                         else coalesce((select VatLevel.VT_Value 
                                          from VatLevel 
                                         where VatLevel.PRD_VAT = Product.PRD_VAT 
                                           and VatLevel.CUS_VAT2 = Customer.CUS_VAT2 
                                           and (   VatLevel.VT_ValidFrom is null 
                                                or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                           and (   VatLevel.VT_ValidTill is null 
                                                or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                         order by VatLevel.VT_ID desc limit 1), 
                                       0) 
                    end 
         end), 
            OrderRow.ORDR_TaxS2, 
            
         (case when Customer.CUS_VAT3 is null 
               then null 
               else case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null) 
                         then 0 
                         else coalesce((select VatLevel.VT_Value 
                                          from VatLevel 
                                         where VatLevel.PRD_VAT = Product.PRD_VAT 
                                           and VatLevel.CUS_VAT3 = Customer.CUS_VAT3 
                                           and (   VatLevel.VT_ValidFrom is null 
                                                or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                           and (   VatLevel.VT_ValidTill is null 
                                                or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                         order by VatLevel.VT_ID desc limit 1), 
                                       0) 
                    end 
         end),
            OrderRow.ORDR_TaxS3,  
            OrderRow.ORDR_Total, 
            OrderRow.ORDR_Weight, 
            OrderRow.ORDR_Volume,
            OrderRow.ORDR_IntType,
            (case when OrderRow.ORDR_IntType = 2 AND OrderRow.ORDR_Type is null
                    then (
                                    select CL_Key from Codelist 
                                    where Codelist.CL_ID = @compensatedRowType AND Exists (
                                            select 1 from CodelistST 
                                            where CodelistST.CL_ID = Codelist.CL_ID 
                                                  and CodelistST.CL_KEY = Codelist.CL_KEY 
                                                  and CodelistST.ST_ID = @stId)
                                    order by 
                                        coalesce(CL_SeqNo,32768) COLLATE NOCASE ASC,
                                        CL_TParam COLLATE NOCASE ASC limit 1)
                when OrderRow.ORDR_IntType = 2 AND OrderRow.ORDR_Type is not null
                    then CodelistType.CL_Key
                when OrderRow.ORDR_IntType = 3
                    then CodelistType.CL_Key
                else OrderRow.ORDR_Type
            end) as OrderType,
            BudgetTerritoryAssignment.BUD_ID,
            BudgetTerritoryAssignment.TER_ID,
            OrderRow.ORDR_CL1, 
            OrderRow.ORDR_CL2, 
            OrderRow.ORDR_CL3, 
            OrderRow.ORDR_CL4, 
            OrderRow.ORDR_CL5, 
            OrderRow.ORDR_CL6, 
            OrderRow.ORDR_TReserved, 
            OrderRow.ORDR_LReserved, 
            OrderRow.ORDR_NReserved,
            OrderRow.ORDR_Note,
            OrderRow.ORDR_Photo_StorageFileName
         from OrderRow
            join Order_tab
              on Order_tab.ORD_TID = OrderRow.ORD_TID 
            join Product
              on Product.PRD_ID = OrderRow.PRD_ID
			   join ProductST 
           	  on ProductST.PRD_ID = OrderRow.PRD_ID 
          	 and ProductST.ST_ID = @stId           
            join ProdPackU
              on ProdPackU.PRD_ID = OrderRow.PRD_ID
             and ProdPackU.PPU_NAME = OrderRow.ORDR_Unit
            left outer join Customer
              on Customer.CUS_ID = @customerId
            left outer join Codelist as CodelistType
                          on CodelistType.CL_KEY = OrderRow.ORDR_Type
                         and (   (CodelistType.CL_ID = @compensatedRowType and OrderRow.ORDR_IntType = 2 and CodelistType.CL_KEY in (
                                    select CL_Key from Codelist 
                                    where Codelist.CL_ID = @compensatedRowType AND Exists (
                                            select 1 from CodelistST 
                                            where CodelistST.CL_ID = Codelist.CL_ID 
                                                  and CodelistST.CL_KEY = Codelist.CL_KEY 
                                                  and CodelistST.ST_ID = @stId)
                                    order by 
                                        coalesce(CL_SeqNo,32768) COLLATE NOCASE ASC,
                                        CL_TParam COLLATE NOCASE ASC)) 
                              or (CodelistType.CL_ID = @compensationRowType and OrderRow.ORDR_IntType = 3 and CodelistType.CL_KEY in (
                                    select CL_Key from Codelist 
                                    where Codelist.CL_ID = @compensationRowType AND Exists (
                                            select 1 from CodelistST 
                                            where CodelistST.CL_ID = Codelist.CL_ID 
                                                  and CodelistST.CL_KEY = Codelist.CL_KEY 
                                                  and CodelistST.ST_ID = @stId)
                                    order by 
                                        coalesce(CL_SeqNo,32768) COLLATE NOCASE ASC,
                                        CL_TParam COLLATE NOCASE ASC))
                             )
		      left join VATException 
              on VATException.CUS_ID = Customer.CUS_ID
             and VATException.PRD_ID = Product.PRD_ID
            left join VatExceptionDocumentRowType 
              on VatExceptionDocumentRowType.ORD_IntType = @compensationIntType
             and VatExceptionDocumentRowType.ORDR_Type =  (case when OrderRow.ORDR_IntType = 2 AND OrderRow.ORDR_Type is null
                                                                    then (
                                    select CL_Key from Codelist 
                                    where Codelist.CL_ID = @compensatedRowType AND Exists (
                                            select 1 from CodelistST 
                                            where CodelistST.CL_ID = Codelist.CL_ID 
                                                  and CodelistST.CL_KEY = Codelist.CL_KEY 
                                                  and CodelistST.ST_ID = @stId)
                                    order by 
                                        coalesce(CL_SeqNo,32768) COLLATE NOCASE ASC,
                                        CL_TParam COLLATE NOCASE ASC limit 1)
                                                                when OrderRow.ORDR_IntType = 2 AND OrderRow.ORDR_Type is not null
                                                                    then CodelistType.CL_Key
                                                                when OrderRow.ORDR_IntType = 3
                                                                    then CodelistType.CL_Key
                                                                else OrderRow.ORDR_Type
                                                            end)
            left outer join Budget
              on Budget.BUD_ID = OrderRow.BudgetTerritory_BUD_ID
             and (Budget.BUD_ValidFrom is NULL OR date(Budget.BUD_ValidFrom) <= date(@currentDateTime)) AND (Budget.BUD_ValidTill is NULL OR date(Budget.BUD_ValidTill) >= date(@currentDateTime))
             and Budget.ST_ID = @stId
             and (   (Budget.GRP_IDPrd is null)   
                  or (exists (select 1 
                                from GroupDefinition 
                               where GroupDefinition.GRP_ID = Budget.GRP_IDPrd
                                 and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                 and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
                 )
             and (   (Budget.PRC_ID is null)   
                  or (exists (select 1
                                from ProdCat 
                               where ProdCat.PRC_ID = Budget.PRC_ID))
                 )
             and (   (Budget.GRP_IDPrd is null)   
                  or (Budget.GRP_IDPrd in (select ProdGroup.GRP_ID 
                                             from ProdGroup 
                                             join GroupDefinition 
                                               on GroupDefinition.GRP_ID = ProdGroup.GRP_ID
                                            where ProdGroup.PRD_ID = Product.PRD_ID
                                              and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                              and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
                 )
             and (   (Budget.PRC_ID is null)   
                  or ((select ProductCategory.PRC_IDPATH
                         from ProdCat as ProductCategory
                        where ProductCategory.PRC_ID = Product.PRC_ID) like (select BudgetProductCategory.PRC_IDPATH || '%'
                                                                               from ProdCat as BudgetProductCategory
                                                                              where BudgetProductCategory.PRC_ID = Budget.PRC_ID))  
                 )
            left outer join BudgetTerritoryAssignment 
              on BudgetTerritoryAssignment.BUD_ID = Budget.BUD_ID
             and BudgetTerritoryAssignment.TER_ID = OrderRow.BudgetTerritory_TER_ID
             
             and ((BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 0 
                  and
                 (   (BudgetTerritoryAssignment.TER_ID in (select UserPrimaryTerritoriesView.TER_ID
                                                             from UserPrimaryTerritoriesView
                                                            where UserPrimaryTerritoriesView.USR_ID = @userId))
                  or (    Budget.BUD_AllowSecodaryUser = 1 
                      and BudgetTerritoryAssignment.TER_ID in (select TerritoryUserSecondary.TER_ID
                                                                 from TerritoryUserSecondary
                                                                where TerritoryUserSecondary.USR_ID = @userId
                                                                  and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@BudgetTerritoryAssignmentCurrentDateTime)) <= date(@BudgetTerritoryAssignmentCurrentDateTime) 
                                                                  and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@BudgetTerritoryAssignmentCurrentDateTime)) >= date(@BudgetTerritoryAssignmentCurrentDateTime)))
                 ))
                 or
                 (BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 1
                  and
                 (   (BudgetTerritoryAssignment.TER_ID in (select UserPrimaryTerritoriesParents.TER_ID
                                                              from UserPrimaryTerritoriesView                                                                                                                                          
                                                                   join Territory as UserPrimaryTerritoriesParents                                                                    
                                                                     on UserPrimaryTerritoriesView.TER_IDPath like UserPrimaryTerritoriesParents.TER_IDPath || '%'
                                                              where UserPrimaryTerritoriesView.USR_ID = @userId)
                     )
                  or (    Budget.BUD_AllowSecodaryUser = 1 
                      and BudgetTerritoryAssignment.TER_ID in (select SecondaryTerritoryParents.TER_ID
                                                                 from TerritoryUserSecondary                                                                 
                                                                   join Territory as SecondaryTerritory                                                                             
                                                                     on SecondaryTerritory.TER_ID = TerritoryUserSecondary.TER_ID
                                                                   join Territory as SecondaryTerritoryParents                                                                    
                                                                     on SecondaryTerritory.TER_IDPath like SecondaryTerritoryParents.TER_IDPath || '%'
                                                              where TerritoryUserSecondary.USR_ID = @userId
                                                                and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@BudgetTerritoryAssignmentCurrentDateTime)) <= date(@BudgetTerritoryAssignmentCurrentDateTime) 
                                                                and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@BudgetTerritoryAssignmentCurrentDateTime)) >= date(@BudgetTerritoryAssignmentCurrentDateTime))

                      )
                 )))
             
         and (   (not exists(select 1
                               from CusTerr 
                              where CusTerr.CUS_ID = @customerId))
              or ((    BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 0 
                   and BudgetTerritoryAssignment.TER_ID in (select CusTerr.TER_ID
                                                              from CusTerr
                                                             where CusTerr.CUS_ID = @customerId)
                  )
                  or
                  (    BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 1
                   and BudgetTerritoryAssignment.TER_ID in (select CustomerTerritoryParents.TER_ID
                                                              from CusTerr                                                                 
                                                                   join Territory as CustomerTerritory                                                                             
                                                                     on CustomerTerritory.TER_ID = CusTerr.TER_ID                                                                             
                                                                   join Territory as CustomerTerritoryParents                                                                    
                                                                     on CustomerTerritory.TER_IDPath like CustomerTerritoryParents.TER_IDPath || '%'
                                                              where CusTerr.CUS_ID = @customerId)
                  )
                 )
             )
             and BudgetTerritoryAssignment.BTA_TerritoryAmount > 0
         where ((Product.PRD_Flags & @flagCompetetive) = 0)
           and (  (OrderRow.ORDR_IntType = @compensated)
                or(   (OrderRow.ORDR_IntType = @compensation) 
                   and(ProductST.PST_FLAGS & @compensationFlag = @compensationFlag)
                   and(   (@depotId is null)
                       or (exists(select 1
                                    from ProdAvail 
                                   where ProdAvail.STO_ID = @depotId
                                     and ProdAvail.PRD_ID = OrderRow.PRD_ID)
                          )
                       )   
                  )
               )
           and (NOT (OrderRow.ORDR_IntType = 2) OR (OrderRow.ORDR_IntType = 2 AND OrderType is not null))
           and OrderRow.ORD_TID = @CompensationInternalId";

        private const string GetNextCompensationItemIdStatement = @"
         select max(CompensationItemInternalId) + 1 as NextId
           from (select coalesce(max(TemporaryCompensationItem.CompensationItemInternalId), 0) as CompensationItemInternalId
                   from TemporaryCompensationItem
                  where TemporaryCompensationItem.CompensationInternalId = @compensationInternalId
                 union
                 select coalesce(max(OrderRow.ORDR_ID), 0) as CompensationItemInternalId
                   from OrderRow
                  where OrderRow.ORD_TID = @originalOrdTid
                )";

        /// <summary>
        /// Computes the next batch id within one item as the highest BatchInternalId already stored
        /// for that item plus 1, starting at 1 when the item has no batch. Batches of other items
        /// do not count, so two items can each own a batch 1.
        /// </summary>
        private const string GetNextCompensationItemBatchIdStatement = @"
         select coalesce(max(BatchInternalId), 0) + 1 as NextId
           from TemporaryCompensationItemBatch
           where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        private const string InsertNewCompensationItemStatement = @"
         insert into TemporaryCompensationItem(
            CompensationInternalId, 
            CompensationItemInternalId,
            SequenceNumber,  
            ProductInternalId, 
            Quantity, 
            UoM,
            EachesPerUoM, 
            UoMWeight, 
            UoMVolume, 
            PriceOfEach, 
            VATRate, 
            VATValue, 
            VAT2Rate, 
            VAT2Value, 
            VAT3Rate, 
            VAT3Value, 
            TotalValueWithoutVAT, 
            CompensationItemType,
            ReasonType)
         select 
            @compensationInternalId,
            @compensationItemInternalId,
            @compensationItemSeqno,
            Product.PRD_ID,
            0,
            case when @compensationItemType = @compensated 
               then (select ProdPackU.PPU_NAME
                       from ProdPackU
                      where ProdPackU.PRD_ID= Product.PRD_ID
                      order by ProdPackU.PPU_QTY asc limit 1)
               else (select ProdPackU.PPU_NAME
                       from ProdPackU
                      where ProdPackU.PRD_ID = Product.PRD_ID
                        and ProdPackU.PPU_ID = @compensationPackageId)
            end,
            case when @compensationItemType = @compensated             
               then (select ProdPackU.PPU_QTY
                       from ProdPackU
                      where ProdPackU.PRD_ID= Product.PRD_ID
                      order by ProdPackU.PPU_QTY asc limit 1)
               else (select ProdPackU.PPU_QTY
                       from ProdPackU
                      where ProdPackU.PRD_ID= Product.PRD_ID
                        and ProdPackU.PPU_ID = @compensationPackageId)
            end,
            case when @compensationItemType = @compensated 
               then (select ProdPackU.PPU_GWeight
                       from ProdPackU
                      where ProdPackU.PRD_ID= Product.PRD_ID
                      order by ProdPackU.PPU_QTY asc limit 1)
               else (select ProdPackU.PPU_GWeight
                       from ProdPackU
                      where ProdPackU.PRD_ID= Product.PRD_ID
                        and ProdPackU.PPU_ID = @compensationPackageId)
            end, 
            case when @compensationItemType = @compensated 
               then (select ProdPackU.PPU_Volume
                       from ProdPackU
                      where ProdPackU.PRD_ID= Product.PRD_ID
                      order by ProdPackU.PPU_QTY asc limit 1)
               else (select ProdPackU.PPU_Volume
                       from ProdPackU
                      where ProdPackU.PRD_ID= Product.PRD_ID
                        and ProdPackU.PPU_ID = @compensationPackageId)
            end,
            Product.PRD_PRICE,
            
         (case when Customer.CUS_VAT is null
               then case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null)
                         then 0 
                         else (select VatLevel.VT_Value 
                                 from VatLevel 
                                where VatLevel.PRD_VAT = Product.PRD_VAT 
                                  and coalesce(VatLevel.CUS_VAT, VatLevel.CUS_VAT2, VatLevel.CUS_VAT3) is null 
                                  and (   VatLevel.VT_ValidFrom is null 
                                       or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                  and (   VatLevel.VT_ValidTill is null 
                                       or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                order by VatLevel.VT_ID desc limit 1 
                              ) 
                    end 
               else case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null) 
                         then 0 
                         else coalesce((select VatLevel.VT_Value 
                                          from VatLevel 
                                         where VatLevel.PRD_VAT = Product.PRD_VAT 
                                           and VatLevel.CUS_VAT = Customer.CUS_VAT 
                                           and (   VatLevel.VT_ValidFrom is null 
                                                or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                           and (   VatLevel.VT_ValidTill is null 
                                                or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                         order by VatLevel.VT_ID desc limit 1), 
                                       0) 
                    end 
         end), 
            case when ((
         (case when Customer.CUS_VAT is null
               then case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null)
                         then 0 
                         else (select VatLevel.VT_Value 
                                 from VatLevel 
                                where VatLevel.PRD_VAT = Product.PRD_VAT 
                                  and coalesce(VatLevel.CUS_VAT, VatLevel.CUS_VAT2, VatLevel.CUS_VAT3) is null 
                                  and (   VatLevel.VT_ValidFrom is null 
                                       or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                  and (   VatLevel.VT_ValidTill is null 
                                       or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                order by VatLevel.VT_ID desc limit 1 
                              ) 
                    end 
               else case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null) 
                         then 0 
                         else coalesce((select VatLevel.VT_Value 
                                          from VatLevel 
                                         where VatLevel.PRD_VAT = Product.PRD_VAT 
                                           and VatLevel.CUS_VAT = Customer.CUS_VAT 
                                           and (   VatLevel.VT_ValidFrom is null 
                                                or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                           and (   VatLevel.VT_ValidTill is null 
                                                or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                         order by VatLevel.VT_ID desc limit 1), 
                                       0) 
                    end 
         end)) is not null)
                 then 0
                 else null
            end,
            
         (case when Customer.CUS_VAT2 is null 
               then null 
               else case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null)  
                         then 0 
                         else coalesce((select VatLevel.VT_Value 
                                          from VatLevel 
                                         where VatLevel.PRD_VAT = Product.PRD_VAT 
                                           and VatLevel.CUS_VAT2 = Customer.CUS_VAT2 
                                           and (   VatLevel.VT_ValidFrom is null 
                                                or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                           and (   VatLevel.VT_ValidTill is null 
                                                or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                         order by VatLevel.VT_ID desc limit 1), 
                                       0) 
                    end 
         end), 
            null, 
            
         (case when Customer.CUS_VAT3 is null 
               then null 
               else case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null) 
                         then 0 
                         else coalesce((select VatLevel.VT_Value 
                                          from VatLevel 
                                         where VatLevel.PRD_VAT = Product.PRD_VAT 
                                           and VatLevel.CUS_VAT3 = Customer.CUS_VAT3 
                                           and (   VatLevel.VT_ValidFrom is null 
                                                or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                           and (   VatLevel.VT_ValidTill is null 
                                                or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                         order by VatLevel.VT_ID desc limit 1), 
                                       0) 
                    end 
         end), 
            null,
            0,
            @compensationItemType,
            @reasonId
         from Product
              left outer join Customer
                on Customer.CUS_ID = @customerId
		        left join VATException 
                on VATException.CUS_ID = Customer.CUS_ID
               and VATException.PRD_ID = Product.PRD_ID
              left join VatExceptionDocumentRowType 
                on VatExceptionDocumentRowType.ORD_IntType = @compensationIntType
               and VatExceptionDocumentRowType.ORDR_Type = @reasonId
         where Product.PRD_ID = @prdId limit 1";

        /// <summary>
        /// Adds an empty batch to one item: best-before date and batch number start null and the
        /// quantity starts at 0, to be filled in by the batch update statements. The batch id comes
        /// from the caller and is not computed here.
        /// </summary>
        private const string InsertTemporaryCompensationItemBatchStatement = @"
         insert into TemporaryCompensationItemBatch(
            CompensationInternalId,
            CompensationItemInternalId,
            BatchInternalId,
            BestBefore,
            BatchNumber,
            Quantity)
         values(
            @compensationInternalId,
            @compensationItemInternalId,   
            @batchItemInternalId,         
            null,
            null,
            0)";

        /// <summary>
        /// Clears the scratch header for one id. Together with
        /// DeleteTemporaryCompensationItemsStatement and
        /// DeleteTemporaryCompensationBatchesStatement it empties all three scratch tables for that
        /// id before a fresh copy is made.
        /// </summary>
        private const string DeleteTemporaryCompensationStatement = @"
         delete from TemporaryCompensation
          where CompensationInternalId = @CompensationInternalId";

        /// <summary>
        /// Removes every scratch item of one compensation. Batches live in their own table, so
        /// DeleteTemporaryCompensationBatchesStatement must clear those.
        /// </summary>
        private const string DeleteTemporaryCompensationItemsStatement = @"
         delete from TemporaryCompensationItem
          where CompensationInternalId = @CompensationInternalId";

        /// <summary>
        /// Removes a single scratch item but leaves its batches. That is why DeleteCompensationItem
        /// follows it with DeleteTemporaryCompensationItemBatchesStatement.
        /// </summary>
        private const string DeleteTemporaryCompensationItemStatement = @"
         delete from TemporaryCompensationItem
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Stores money totals that the caller has already computed. Nothing here sums the items,
        /// unlike GetSumCompensationItemValuesStatement does for weight and volume.
        /// </summary>
        private const string UpdateCompensationTotalValueStatement = @"
         update TemporaryCompensation set
           TotalValueWithoutVAT = @totalValueWithoutVAT,
           TotalValue = @totalValue,
           RoundTotalValue = @roundTotalValue
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Sets the bill-to customer id of one scratch header; a null parameter clears it.
        /// </summary>
        private const string UpdateCompensationBillToStatement = @"
         update TemporaryCompensation set
            BillToInternalId = @billTo
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Sets the ship-to customer id of one scratch header; a null parameter clears it.
        /// </summary>
        private const string UpdateCompensationShipToStatement = @"
         update TemporaryCompensation set
            ShipToInternalId = @shipTo
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Sets the payer customer id of one scratch header; a null parameter clears it.
        /// </summary>
        private const string UpdateCompensationPayerStatement = @"
         update TemporaryCompensation set
            PayerInternalId = @payer
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Sets the wholesaler, which the header stores as a customer id just like bill-to, ship-to
        /// and payer.
        /// </summary>
        private const string UpdateCompensationWholesalerStatement = @"
         update TemporaryCompensation set
            WholesalerInternalId = @wholesaler
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Sets the payment term id of one scratch header; a null parameter clears it.
        /// </summary>
        private const string UpdateCompensationPaymentTermStatement = @"
         update TemporaryCompensation set
            PaymentTermInternalId = @ptId
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Sets or clears the delivery date of one scratch header.
        /// </summary>
        private const string UpdateCompensationDeliveryDateStatement = @"
         update TemporaryCompensation set
           DeliveryDate = @deliveryDate
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Sets the free-text delivery remark, which the header copy takes from ORD_Delivery.
        /// </summary>
        private const string UpdateCompensationDeliveryRemarkStatement = @"
         update TemporaryCompensation set
           DeliveryRemark = @deliveryRemark
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Codelist1 to Codelist6 are six parallel header slots, each holding a codelist item
        /// internal id. This statement and the next five differ only in column and parameter name.
        /// </summary>
        private const string UpdateCompensationCodelist1Statement = @"
         update TemporaryCompensation set
            Codelist1 = @Codelist1Value
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Second codelist slot of the header, same pattern as Codelist1.
        /// </summary>
        private const string UpdateCompensationCodelist2Statement = @"
         update TemporaryCompensation set
            Codelist2 = @Codelist2Value
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Third codelist slot of the header, same pattern as Codelist1.
        /// </summary>
        private const string UpdateCompensationCodelist3Statement = @"
         update TemporaryCompensation set
            Codelist3 = @Codelist3Value
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Fourth codelist slot of the header, same pattern as Codelist1.
        /// </summary>
        private const string UpdateCompensationCodelist4Statement = @"
         update TemporaryCompensation set
            Codelist4 = @Codelist4Value
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Fifth codelist slot of the header, same pattern as Codelist1.
        /// </summary>
        private const string UpdateCompensationCodelist5Statement = @"
         update TemporaryCompensation set
            Codelist5 = @Codelist5Value
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Sixth codelist slot of the header, same pattern as Codelist1.
        /// </summary>
        private const string UpdateCompensationCodelist6Statement = @"
         update TemporaryCompensation set
            Codelist6 = @Codelist6Value
          where CompensationInternalId = @compensationInternalId";


        /// <summary>
        /// Sets Identifier, which the header copy takes from Order_tabExt.ORDE_Identifier.
        /// </summary>
        private const string UpdateCompensationIdentifierStatement = @"
         update TemporaryCompensation set
            Identifier = @identifier
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Sets PONumber, which the header copy takes from Order_tabExt.ORDE_PONumber.
        /// </summary>
        private const string UpdateCompensationPoNumberStatement = @"
         update TemporaryCompensation set
            PONumber = @orderPONumber
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Sets ReservedText, which the header copy takes from ORDE_TReserved.
        /// </summary>
        private const string UpdateCompensationTextFieldStatement = @"
         update TemporaryCompensation set
            ReservedText = @TextField
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Sets ReservedInteger, which the header copy takes from ORDE_LReserved.
        /// </summary>
        private const string UpdateCompensationIntegerFieldStatement = @"
         update TemporaryCompensation set
            ReservedInteger = @IntegerField
          where CompensationInternalId = @compensationInternalId";
        
        /// <summary>
        /// Sets ReservedDecimal, which the header copy takes from ORDE_NReserved.
        /// </summary>
        private const string UpdateCompensationDecimalFieldStatement = @"
         update TemporaryCompensation set
            ReservedDecimal = @DecimalField
          where CompensationInternalId = @compensationInternalId";
        /// <summary>
        /// Sets the header note, which the header copy takes from ORDE_Note.
        /// </summary>
        private const string UpdateCompensationNoteStatement = @"
         update TemporaryCompensation set
            Note = @note
          where CompensationInternalId = @compensationInternalId";
        
        /// <summary>
        /// Stores the signature image bytes as a blob in CustomerSignature. This is the same column
        /// the header copy fills from the newest signed log entry.
        /// </summary>
        private const string UpdateCompensationSignatureStatement = @"
         update TemporaryCompensation set
            CustomerSignature = @signature
          where CompensationInternalId = @compensationInternalId";
        
        /// <summary>
        /// Sets the header's PhotoName, the same column the header copy fills from the log's
        /// storage file name.
        /// </summary>
        private const string UpdateCompensationPhotoStatement = @"
         update TemporaryCompensation set
            PhotoName = @photo
          where CompensationInternalId = @compensationInternalId";
        
        /// <summary>
        /// Overrides PriceOfEach of one item. VAT values and net value keep their old numbers until
        /// UpdateDocumentItemTotalsStatement writes new ones.
        /// </summary>
        private const string UpdateCompensationItemBasePriceStatement = @"
         update TemporaryCompensationItem set 
            PriceOfEach = @PriceOfEach
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Overrides Quantity of one item. Header weight and volume change only when
        /// SetTotalsCompensation sums the items again.
        /// </summary>
        private const string UpdateCompensationItemQuantityStatement = @"
         update TemporaryCompensationItem set 
            Quantity = @Quantity
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        private const string UpdateCompensationItemUoMStatement = @"
         update TemporaryCompensationItem set 
            UoM = @UnitId,
            EachesPerUoM = @UnitIdQty,
            UoMWeight = (select ProdPackU.PPU_GWeight
                           from ProdPackU
                          where ProdPackU.PRD_ID = @ProductId
                            and ProdPackU.PPU_NAME = @UnitId limit 1), 
            UoMVolume = (select ProdPackU.PPU_Volume
                           from ProdPackU
                          where ProdPackU.PRD_ID = @ProductId
                            and ProdPackU.PPU_NAME = @UnitId limit 1)
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Sets the reason codelist key of one item; a null parameter clears it.
        /// </summary>
        private const string UpdateCompensationItemReasonStatement = @"
         update TemporaryCompensationItem set 
            ReasonType = @ReasonType
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Writes the per-item VAT values and net value computed by the caller. VAT rates, price
        /// and quantity stay untouched.
        /// </summary>
        private const string UpdateDocumentItemTotalsStatement = @"
         update TemporaryCompensationItem set 
            VATValue = @VAT, 
            VAT2Value = @VAT2,
            VAT3Value = @VAT3,
            TotalValueWithoutVAT = @ValueWithoutVAT
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Sets the PhotoName of one item.
        /// </summary>
        private const string UpdateCompensationItemPhotoStatement = @"
         update TemporaryCompensationItem set 
            PhotoName = @photo
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Sets budget and territory of one item in a single statement, so the two ids are written
        /// as a pair.
        /// </summary>
        private const string UpdateCompensationItemBudgetStatement = @"
         update TemporaryCompensationItem set 
            BudgetInternalId = @BudgetInternalId,
            BudgetTerritoryInternalId = @BudgetTerritoryInternalId
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Codelist1 to Codelist6 on an item are six parallel slots keyed by compensation and item
        /// id. This statement and the next five differ only in column and parameter name.
        /// </summary>
        private const string UpdateCompensationItemCodelist1Statement = @"
         update TemporaryCompensationItem set 
            Codelist1 = @Codelist1Value
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Second item codelist slot, same pattern as Codelist1.
        /// </summary>
        private const string UpdateCompensationItemCodelist2Statement = @"
         update TemporaryCompensationItem set 
            Codelist2 = @Codelist2Value
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Third item codelist slot, same pattern as Codelist1.
        /// </summary>
        private const string UpdateCompensationItemCodelist3Statement = @"
         update TemporaryCompensationItem set 
            Codelist3 = @Codelist3Value
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Fourth item codelist slot, same pattern as Codelist1.
        /// </summary>
        private const string UpdateCompensationItemCodelist4Statement = @"
         update TemporaryCompensationItem set 
            Codelist4 = @Codelist4Value
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Fifth item codelist slot, same pattern as Codelist1.
        /// </summary>
        private const string UpdateCompensationItemCodelist5Statement = @"
         update TemporaryCompensationItem set 
            Codelist5 = @Codelist5Value
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Sixth item codelist slot, same pattern as Codelist1.
        /// </summary>
        private const string UpdateCompensationItemCodelist6Statement = @"
         update TemporaryCompensationItem set 
            Codelist6 = @Codelist6Value
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Sets ReservedText of one item, which the item copy takes from ORDR_TReserved.
        /// </summary>
        private const string UpdateCompensationItemTextFieldStatement = @"
         update TemporaryCompensationItem set
            ReservedText = @TextField
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Sets ReservedInteger of one item, which the item copy takes from ORDR_LReserved.
        /// </summary>
        private const string UpdateCompensationItemIntegerFieldStatement = @"
         update TemporaryCompensationItem set
            ReservedInteger = @IntegerField
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Sets ReservedDecimal of one item, which the item copy takes from ORDR_NReserved.
        /// </summary>
        private const string UpdateCompensationItemDecimalFieldStatement = @"
         update TemporaryCompensationItem set
            ReservedDecimal = @DecimalField
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Sets the Note of one item.
        /// </summary>
        private const string UpdateCompensationItemNoteStatement = @"
         update TemporaryCompensationItem set
            Note = @Note
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Removes every batch of one item. DeleteCompensationItem runs it after deleting the item
        /// so that no batches stay behind without their item.
        /// </summary>
        private const string DeleteTemporaryCompensationItemBatchesStatement = @"
         delete from  TemporaryCompensationItemBatch 
          where TemporaryCompensationItemBatch.CompensationInternalId = @compensationInternalId
            and TemporaryCompensationItemBatch.CompensationItemInternalId = @compensationItemInternalId";

        /// <summary>
        /// Removes all batches of a compensation, whatever item they belong to, as part of clearing
        /// the scratch copy.
        /// </summary>
        private const string DeleteTemporaryCompensationBatchesStatement = @"
         delete from  TemporaryCompensationItemBatch 
          where TemporaryCompensationItemBatch.CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Removes one batch, found by compensation, item and batch id together, because batch ids
        /// repeat across items.
        /// </summary>
        private const string DeleteTemporaryCompensationItemBatcheStatement = @"
         delete from  TemporaryCompensationItemBatch 
          where TemporaryCompensationItemBatch.CompensationInternalId = @compensationInternalId
            and TemporaryCompensationItemBatch.CompensationItemInternalId = @compensationItemInternalId
               and TemporaryCompensationItemBatch.BatchInternalId = @batchInternalId";

        /// <summary>
        /// Sets the quantity of one batch, found by the same three-part key.
        /// </summary>
        private const string UpdateCompensationItemBatchQuantityStatement = @"
         update TemporaryCompensationItemBatch set 
            Quantity = @quantity
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId
              and BatchInternalId = @batchInternalId";

        /// <summary>
        /// Sets the best-before date of one batch; null clears it.
        /// </summary>
        private const string UpdateCompensationItemBatchBestBeforeStatement = @"
         update TemporaryCompensationItemBatch set 
            BestBefore = @bestBefore
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId
              and BatchInternalId = @batchInternalId";

        /// <summary>
        /// Sets the batch number of one batch; null clears it.
        /// </summary>
        private const string UpdateCompensationItemBatchBatchNumberStatement = @"
         update TemporaryCompensationItemBatch set 
            BatchNumber = @batchNumber
          where CompensationInternalId = @compensationInternalId
            and CompensationItemInternalId = @compensationItemInternalId
              and BatchInternalId = @batchInternalId";

        /// <summary>
        /// Sums quantity times unit weight, and quantity times unit volume, over the items with a
        /// positive quantity; rows with zero or negative quantity are left out. Example: items of
        /// quantity 2 at weight 1.5 and quantity 0 at weight 4 give a weight of 3.0. With no
        /// qualifying row, or when every UoMWeight is null, SQL sum returns null.
        /// </summary>
        private const string GetSumCompensationItemValuesStatement = @"
         select sum(TemporaryCompensationItem.Quantity * TemporaryCompensationItem.UoMWeight) as SumOrderItemWeight,
                sum(TemporaryCompensationItem.Quantity * TemporaryCompensationItem.UoMVolume) as SumOrderItemVolume
           from TemporaryCompensationItem
          where TemporaryCompensationItem.CompensationInternalId = @compensationInternalId
            and TemporaryCompensationItem.Quantity > 0";

        /// <summary>
        /// Writes the weight and volume totals read back through
        /// GetSumCompensationItemValuesStatement.
        /// </summary>
        private const string UpdateCompensationTotalUoMsStatement = @"
         update TemporaryCompensation set
           TotalWeight = @totalWeight,
           TotalVolume = @totalVolume
          where CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// Refreshes a draft's scratch copy: clears stale rows, copies the header, rebuilds the
        /// items and copies the batches last. For ReasonType, a row with ORDR_IntType 2 and no
        /// stored type gets the team's first enabled CompensatedRowType key. Rows with ORDR_IntType
        /// 2 or 3 keep a stored type only while it is enabled for the team in the matching
        /// codelist, and get null otherwise. An ORDR_IntType 2 row left with null is dropped, and
        /// any other row keeps ORDR_Type. The derived reason also selects the
        /// VatExceptionDocumentRowType entry for the 'Compensation' type.
        /// </summary>
        internal void InitTemporaryTable(CompensationDraft compensationDraft)
        {
            // Turns CompensationStatus.Created into the string held in ORDL_Status. The header
            // copy uses it to find the newest Created log entry.
            CompensationStatusToDbValueConverter compensationStatusToDbValueConverter = new CompensationStatusToDbValueConverter();

            // customerId stays null for a draft without a customer. The item rebuild then joins no
            // Customer row, so VAT uses the rates with no customer VAT column, and the CusTerr
            // check passes because no CusTerr row matches a null id.
            int? customerId = null;
            if (compensationDraft.Customer != null)
                customerId = compensationDraft.Customer.CustomerInternalId;
            // Stale scratch rows are removed only when the draft has a stored id. Header, items
            // and batches are deleted before the inserts below, so a repeated call replaces the
            // copy instead of adding a second one beside it.
            if (compensationDraft.CompensationDraftInternalId != null)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryCompensationStatement, false,
                    new DbIntParameter("CompensationInternalId", compensationDraft.CompensationDraftInternalId));

                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryCompensationItemsStatement, false,
                    new DbIntParameter("CompensationInternalId", compensationDraft.CompensationDraftInternalId));

                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryCompensationBatchesStatement, false,
                    new DbIntParameter("compensationInternalId", compensationDraft.CompensationDraftInternalId));
            }

            // The header is copied first; the Created status string anchors signature, signature
            // text and photo to the log entries written since the newest Created entry.
            DatabaseContext.Current.Database.ExecuteNonQuery(InitCompensationStatement, false,
                new DbIntParameter("CompensationInternalId", compensationDraft.CompensationDraftInternalId),
                new DbStringParameter("statusCreated", compensationStatusToDbValueConverter.Convert(CompensationStatus.Created)));

            // Stored budget ids survive only if the budget is valid on @currentDateTime for @stId,
            // any product group is current and holds the product, and any category path is a
            // prefix of the product's path. The assignment also needs an amount above 0 and one of
            // the user's primary territories. A dated secondary territory also counts when the
            // budget allows secondary users, and with BTA_SpendableOnSubterritories 1 so does an
            // ancestor. If the customer has CusTerr rows, the same own-or-ancestor test applies to
            // them. Otherwise both budget columns become null.
            DatabaseContext.Current.Database.ExecuteNonQuery(InitEditDraftCompensationItemStatement, false,
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                new DbDateParameter("BudgetTerritoryAssignmentCurrentDateTime", CurrentDateTime.Instance.Get()),
                new DbIntParameter("userId", compensationDraft.User.UserInternalId),
                new DbIntParameter("stId", compensationDraft.SalesTeam.SalesTeamInternalId),
                new DbIntParameter("customerId", customerId),
                new DbIntParameter("flagCompetetive", Product.FlagCompetetive),
                new DbIntParameter("compensated", (int)CompensationItemType.Compensated),
                new DbIntParameter("compensation", (int)CompensationItemType.Compensation),
                new DbIntParameter("compensationFlag", Products.ProductSTData.FlagUsableForCompensation),
                new DbIntParameter("depotId", compensationDraft.User != null && compensationDraft.User.Warehouse != null ? compensationDraft.User.Warehouse.WarehouseInternalId : (int?)null),
                new DbIntParameter("CompensationInternalId", compensationDraft.CompensationDraftInternalId),
                new DbIntParameter("compensationRowType", (int)CodelistItemId.CompensationRowType),
                new DbIntParameter("compensatedRowType", (int)CodelistItemId.CompensatedRowType),
                new DbStringParameter("compensationIntType", "Compensation"));

            // Batches are copied last and unchanged, including batches of rows the rebuild above
            // left out.
            DatabaseContext.Current.Database.ExecuteNonQuery(InitCompensationItemBatchesStatement, false,
                    new DbIntParameter("compensationInternalId", compensationDraft.CompensationDraftInternalId));
        }

        /// <summary>
        /// Refreshes the scratch copy of a stored compensation without recomputing anything. Unlike
        /// the draft overload, it clears existing scratch rows unconditionally, then copies the
        /// header, the items as stored and the batches.
        /// </summary>
        internal void InitTemporaryTable(FinalCompensation finalCompensation)
        {
            CompensationStatusToDbValueConverter compensationStatusToDbValueConverter = new CompensationStatusToDbValueConverter();

            // All three deletes come before the inserts, so a second call for the same id replaces
            // the copy rather than adding to it.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryCompensationStatement, false,
                new DbIntParameter("CompensationInternalId", finalCompensation.CompensationInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryCompensationItemsStatement, false,
                new DbIntParameter("CompensationInternalId", finalCompensation.CompensationInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryCompensationBatchesStatement, false,
                new DbIntParameter("compensationInternalId", finalCompensation.CompensationInternalId));

            // The header copy is identical to the draft path, including how signature, signature
            // text and photo are taken from the log.
            DatabaseContext.Current.Database.ExecuteNonQuery(InitCompensationStatement, false,
                new DbIntParameter("CompensationInternalId", finalCompensation.CompensationInternalId),
                new DbStringParameter("statusCreated", compensationStatusToDbValueConverter.Convert(CompensationStatus.Created)));

            // Items keep their stored VAT, unit, reason and budget here; product, user and
            // sales-team rules are not checked again.
            DatabaseContext.Current.Database.ExecuteNonQuery(InitCompensationItemStatement, false,
                new DbIntParameter("CompensationInternalId", finalCompensation.CompensationInternalId));

            // Batches are copied after the items, so each batch lands beside its item's scratch
            // row.
            DatabaseContext.Current.Database.ExecuteNonQuery(InitCompensationItemBatchesStatement, false,
                    new DbIntParameter("CompensationInternalId", finalCompensation.CompensationInternalId));
        }

        /// <summary>
        /// Starts a new scratch header for a draft that has no stored rows yet, keyed by
        /// TemporaryCompensationInternalId. Each optional reference that is null becomes a null id
        /// column, and the status is the draft class's fixed StatusIdentifier string.
        /// </summary>
        internal void InsertNewCompensation(CompensationDraft compensationDraft)
        {
            int? customerId = null;
            int? salesTeamId = null;
            int? paymentTermId = null;
            int? wholesalerId = null;
            int? billToId = null;
            int? shipToId = null;
            int? payerId = null;
            // Every reference below is optional; a missing one leaves its id null in the inserted
            // header.
            if (compensationDraft.Customer != null)
                customerId = compensationDraft.Customer.CustomerInternalId;
            if (compensationDraft.SalesTeam != null)
                salesTeamId = compensationDraft.SalesTeam.SalesTeamInternalId;
            if (compensationDraft.PaymentTerm != null)
                paymentTermId = compensationDraft.PaymentTerm.PaymentTermInternalId;
            if (compensationDraft.Wholesaler != null)
                wholesalerId = compensationDraft.Wholesaler.CustomerInternalId;
            if (compensationDraft.BillTo != null)
                billToId = compensationDraft.BillTo.CustomerInternalId;
            if (compensationDraft.ShipTo != null)
                shipToId = compensationDraft.ShipTo.CustomerInternalId;
            if (compensationDraft.Payer != null)
                payerId = compensationDraft.Payer.CustomerInternalId;
            // Type is a codelist item, so only its internal id is stored as CompensationType.
            int? compensationType = null;
            if (compensationDraft.Type != null)
                compensationType = compensationDraft.Type.CodelistItemInternalId;

            // The statement itself sets the totals to 0; UpdateCompensationTotals and
            // SetTotalsCompensation overwrite them when called.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewCompensationStatement, false,
                new DbStringParameter("@compensationInternalId", compensationDraft.TemporaryCompensationInternalId),
                new DbDateTimeParameter("deliveryDate", compensationDraft.DeliveryDate),
                new DbIntParameter("@compensationType", compensationType),
                new DbStringParameter("@compensationStatus", CompensationDraft.StatusIdentifier),
                new DbIntParameter("billToId", billToId),
                new DbIntParameter("shipToId", shipToId),
                new DbIntParameter("payerId", payerId),
                new DbIntParameter("customerId", customerId),
                new DbIntParameter("salesTeamId", salesTeamId),
                new DbIntParameter("paymentTermId", paymentTermId),
                new DbIntParameter("wholesalerId", wholesalerId));
        }

        /// <summary>
        /// Copies the draft's already computed money totals into the scratch header;
        /// CentRoundingValue is stored as RoundTotalValue.
        /// </summary>
        internal void UpdateCompensationTotals(CompensationDraft compensationDraft)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationTotalValueStatement, true,
                new DbDecimalParameter("totalValueWithoutVAT", compensationDraft.TotalValueWithoutVAT),
                new DbDecimalParameter("totalValue", compensationDraft.TotalValue),
                new DbDecimalParameter("roundTotalValue", compensationDraft.CentRoundingValue),
                new DbStringParameter("compensationInternalId", compensationDraft.TemporaryCompensationInternalId));
        }

        /// <summary>
        /// Recomputes weight and volume from the scratch items, stores them on the draft as
        /// GrossWeight and TotalVolume, then writes the same values to the header. The read must
        /// come first, because the update takes its parameters from the draft properties the read
        /// has just set.
        /// </summary>
        internal void SetTotalsCompensation(CompensationDraft compensationDraft)
        {
            // The using block disposes the one-row query result before the update statement runs.
            using(var query = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetSumCompensationItemValuesStatement, true,
                new DbStringParameter("compensationInternalId", compensationDraft.TemporaryCompensationInternalId)))
            {
                compensationDraft.GrossWeight = query.GetDecimalValue("SumOrderItemWeight");
                compensationDraft.TotalVolume = query.GetDecimalValue("SumOrderItemVolume");
            }
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationTotalUoMsStatement, true,
                new DbDecimalParameter("totalWeight", compensationDraft.GrossWeight),
                new DbDecimalParameter("totalVolume", compensationDraft.TotalVolume),
                new DbStringParameter("compensationInternalId", compensationDraft.TemporaryCompensationInternalId));
        }

        /// <summary>
        /// Maps a null customer to a null id and writes it as the bill-to of the given scratch
        /// header; an id that matches no header changes no row.
        /// </summary>
        internal void UpdateCompensationBillTo(string compensationInternalId, Customers.Customer billTo)
        {
            int? billToId = null;
            if (billTo != null)
                billToId = billTo.CustomerInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationBillToStatement, true,
                new DbIntParameter("billTo", billToId), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Same pattern as UpdateCompensationBillTo, for the ship-to customer.
        /// </summary>
        internal void UpdateCompensationShipTo(string compensationInternalId, Customers.Customer shipTo)
        {
            int? shipToId = null;
            if (shipTo != null)
                shipToId = shipTo.CustomerInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationShipToStatement, true,
                new DbIntParameter("shipTo", shipToId), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Same pattern as UpdateCompensationBillTo, for the payer.
        /// </summary>
        internal void UpdateCompensationPayer(string compensationInternalId, Customers.Customer payer)
        {
            int? payerId = null;
            if (payer != null)
                payerId = payer.CustomerInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationPayerStatement, true,
                new DbIntParameter("payer", payerId), new DbStringParameter("compensationInternalId", compensationInternalId));
        }
        /// <summary>
        /// Same pattern as UpdateCompensationBillTo, for the wholesaler, which is also a Customer.
        /// </summary>
        internal void UpdateCompensationWholesaler(string compensationInternalId, Customers.Customer wholesaler)
        {
            int? wholesalerId = null;
            if (wholesaler != null)
                wholesalerId = wholesaler.CustomerInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationWholesalerStatement, true,
            new DbIntParameter("wholesaler", wholesalerId), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Writes the payment term's internal id, or null when no term is given.
        /// </summary>
        internal void UpdateCompensationPaymentTerm(string compensationInternalId, PaymentTerm paymentTerm)
        {
            int? paymentTermId = null;
            if (paymentTerm != null)
                paymentTermId = paymentTerm.PaymentTermInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationPaymentTermStatement, true,
                new DbIntParameter("ptId", paymentTermId), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Passes the nullable delivery date straight through, so null clears the column.
        /// </summary>
        internal void UpdateCompensationDeliveryDate(string compensationInternalId, DateTime? deliveryDate)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationDeliveryDateStatement, true,
                new DbDateTimeParameter("deliveryDate", deliveryDate), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Writes the delivery remark as given; null clears it.
        /// </summary>
        internal void UpdateCompensationDeliveryRemark(string compensationInternalId, string deliveryRemark)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationDeliveryRemarkStatement, true,
            new DbStringParameter("deliveryRemark", deliveryRemark), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Stores the item's CodelistItemInternalId in header slot Codelist1, or null when no item
        /// is given. The six codelist setters differ only in the target column.
        /// </summary>
        internal void UpdateCompensationCodelist1(string compensationInternalId, CodelistItem codelist1Value)
        {
            int? codelist1ValueValue = null;
            if (codelist1Value != null)
                codelist1ValueValue = codelist1Value.CodelistItemInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationCodelist1Statement, true,
                new DbIntParameter("Codelist1Value", codelist1ValueValue), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Same as UpdateCompensationCodelist1, for header slot Codelist2.
        /// </summary>
        internal void UpdateCompensationCodelist2(string compensationInternalId, CodelistItem codelist2Value)
        {
            int? codelist2ValueValue = null;
            if (codelist2Value != null)
                codelist2ValueValue = codelist2Value.CodelistItemInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationCodelist2Statement, true,
                new DbIntParameter("Codelist2Value", codelist2ValueValue), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Same as UpdateCompensationCodelist1, for header slot Codelist3.
        /// </summary>
        internal void UpdateCompensationCodelist3(string compensationInternalId, CodelistItem codelist3Value)
        {
            int? codelist3ValueValue = null;
            if (codelist3Value != null)
                codelist3ValueValue = codelist3Value.CodelistItemInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationCodelist3Statement, true,
                new DbIntParameter("Codelist3Value", codelist3ValueValue), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Same as UpdateCompensationCodelist1, for header slot Codelist4.
        /// </summary>
        internal void UpdateCompensationCodelist4(string compensationInternalId, CodelistItem codelist4Value)
        {
            int? codelist4ValueValue = null;
            if (codelist4Value != null)
                codelist4ValueValue = codelist4Value.CodelistItemInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationCodelist4Statement, true,
                new DbIntParameter("Codelist4Value", codelist4ValueValue), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Same as UpdateCompensationCodelist1, for header slot Codelist5.
        /// </summary>
        internal void UpdateCompensationCodelist5(string compensationInternalId, CodelistItem codelist5Value)
        {
            int? codelist5ValueValue = null;
            if (codelist5Value != null)
                codelist5ValueValue = codelist5Value.CodelistItemInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationCodelist5Statement, true,
                new DbIntParameter("Codelist5Value", codelist5ValueValue), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Same as UpdateCompensationCodelist1, for header slot Codelist6.
        /// </summary>
        internal void UpdateCompensationCodelist6(string compensationInternalId, CodelistItem codelist6Value)
        {
            int? codelist6ValueValue = null;
            if (codelist6Value != null)
                codelist6ValueValue = codelist6Value.CodelistItemInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationCodelist6Statement, true,
                new DbIntParameter("Codelist6Value", codelist6ValueValue), new DbStringParameter("compensationInternalId", compensationInternalId));
        }


        /// <summary>
        /// Writes the header Identifier as given.
        /// </summary>
        internal void UpdateCompensationIdentifier(string compensationInternalId, string identifier)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationIdentifierStatement, true,
                new DbStringParameter("identifier", identifier), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Writes the header PONumber as given.
        /// </summary>
        internal void UpdateCompensationPoNumber(string compensationInternalId, string orderPoNumber)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationPoNumberStatement, true,
                new DbStringParameter("orderPONumber", orderPoNumber), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Writes the header's ReservedText as given.
        /// </summary>
        internal void UpdateCompensationTextField(string compensationInternalId, string textField)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationTextFieldStatement, true,
                new DbStringParameter("TextField", textField), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Writes the header's ReservedInteger; null clears it.
        /// </summary>
        internal void UpdateCompensationIntegerField(string compensationInternalId, int? integerField)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationIntegerFieldStatement, true,
                new DbIntParameter("IntegerField", integerField), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Writes the header's ReservedDecimal; null clears it.
        /// </summary>
        internal void UpdateCompensationDecimalField(string compensationInternalId, decimal? decimalField)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationDecimalFieldStatement, true,
                new DbDecimalParameter("DecimalField", decimalField), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Writes the header note as given.
        /// </summary>
        internal void UpdateCompensationNote(string compensationInternalId, string note)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationNoteStatement, true,
            new DbStringParameter("note", note), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Stores the signature bytes through a blob parameter in CustomerSignature.
        /// </summary>
        internal void UpdateCompensationSignature(string compensationInternalId, byte[] signature)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationSignatureStatement, true,
            new DbBlobParamter("signature", signature), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Writes the header's photo file name as given.
        /// </summary>
        internal void UpdateCompensationPhoto(string compensationInternalId, string photo)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationPhotoStatement, true,
                new DbStringParameter("photo", photo), new DbStringParameter("compensationInternalId", compensationInternalId));
        }

        /// <summary>
        /// Returns the id a new item must take, as worked out by
        /// GetNextCompensationItemIdStatement. Both the scratch id and the stored
        /// CompensationDraftInternalId are passed, so a new item skips the stored row ids too. With
        /// a null stored id, no OrderRow matches and only the scratch maximum counts.
        /// </summary>
        internal int GetNextItemId(CompensationDraft compensationDraft)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(GetNextCompensationItemIdStatement, true,
                new DbStringParameter("compensationInternalId", compensationDraft.TemporaryCompensationInternalId),
                new DbIntParameter("originalOrdTid", compensationDraft.CompensationDraftInternalId));
        }

        /// <summary>
        /// Returns the next free batch id within one item; pass the result to
        /// InsertNewCompensationItemBatch.
        /// </summary>
        internal int GetNextItemBatchId(string compensationInternalId, int compensationItemInternalId)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(GetNextCompensationItemBatchIdStatement, true,
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Adds an item of type Compensation, so the statement's package branch applies and a null
        /// package leaves unit, weight and volume empty. For VAT, a customer without CUS_VAT uses
        /// the VatLevel rows whose three customer VAT columns are all null, and the rate stays null
        /// when none is current. A customer with CUS_VAT uses the row that matches it and falls
        /// back to 0. VAT2Rate and VAT3Rate are null unless the customer has CUS_VAT2 or CUS_VAT3.
        /// Example: current rows VT_ID 5 at 20 and VT_ID 7 at 21 give 21, as the highest VT_ID
        /// wins.
        /// </summary>
        internal void InsertNewCompensationItem(CompensationDraft compensationDraft, int newOrderRowInternalId, Products.Product product, Customers.Customer customer, CodelistItem reason, Products.ProductPackage package)
        {
            // The new id also becomes the sequence number, so sequence numbers grow with item ids.
            // customer must not be null, since its id is read directly; reason may be null and
            // then leaves ReasonType empty.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewCompensationItemStatement, true,
                new DbStringParameter("compensationInternalId", compensationDraft.TemporaryCompensationInternalId),
                new DbIntParameter("compensationItemInternalId", newOrderRowInternalId),
                new DbIntParameter("compensationItemSeqno", newOrderRowInternalId),
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                new DbIntParameter("compensationItemType", (int)CompensationItemType.Compensation),
                new DbIntParameter("compensated", (int)CompensationItemType.Compensated),
                new DbIntParameter("reasonId", reason == null ? (int?)null : reason.CodelistItemInternalId),
                new DbIntParameter("customerId", customer.CustomerInternalId),
                new DbIntParameter("prdId", product.ProductInternalId),
                new DbStringParameter("compensationIntType", "Compensation"),
                new DbIntParameter("compensationPackageId", package?.ProductPackageInternalId));

        }

        internal void InsertNewCompensatedItem(CompensationDraft compensationDraft, int newOrderRowInternalId, Products.Product product, Customers.Customer customer, CodelistItem reason)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewCompensationItemStatement, true,
                new DbStringParameter("compensationInternalId", compensationDraft.TemporaryCompensationInternalId),
                new DbIntParameter("compensationItemInternalId", newOrderRowInternalId),
                new DbIntParameter("compensationItemSeqno", newOrderRowInternalId),
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                new DbIntParameter("compensationItemType", (int)CompensationItemType.Compensated),
                new DbIntParameter("compensated", (int)CompensationItemType.Compensated),
                new DbIntParameter("reasonId", reason.CodelistItemInternalId),
                new DbIntParameter("customerId", customer.CustomerInternalId),
                new DbIntParameter("prdId", product.ProductInternalId),
                new DbStringParameter("compensationIntType", "Compensation"),
                new DbIntParameter("compensationPackageId", (int?)null));
        }

        /// <summary>
        /// Deletes the item first and then its batches; running only the first statement would
        /// leave the item's batches in TemporaryCompensationItemBatch without their item.
        /// </summary>
        internal void DeleteCompensationItem(string compensationInternalId, int compensationItemInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryCompensationItemStatement, true,
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryCompensationItemBatchesStatement, true,
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));

        }

        /// <summary>
        /// Replaces the unit price of one item. VAT values and net value change only through
        /// UpdateCompensationItemTotals.
        /// </summary>
        internal void UpdateCompensationItemChangeBasePrice(string compensationInternalId, int compensationItemInternalId, decimal priceOfEach)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemBasePriceStatement, true,
                new DbDecimalParameter("PriceOfEach", priceOfEach),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Replaces the quantity of one item. Header weight and volume follow only after
        /// SetTotalsCompensation runs.
        /// </summary>
        internal void UpdateCompensationItemChangeQty(string compensationInternalId, int compensationItemInternalId, decimal quantity)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemQuantityStatement, true,
                new DbDecimalParameter("Quantity", quantity),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// A null package clears UoM, EachesPerUoM, UoMWeight and UoMVolume. Otherwise the package
        /// name and Qty are written, and the name selects the weight and volume of
        /// productInternalId in ProdPackU.
        /// </summary>
        internal void UpdateCompensationItemChangeUnit(string compensationInternalId, int compensationItemInternalId, int productInternalId, Products.ProductPackage productPackage)
        {
            string unitId = null;
            int? unitQty = null;
            if (productPackage != null)
            {
                unitId = productPackage.Name;
                unitQty = productPackage.Qty;
            }

            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemUoMStatement, true,
                new DbStringParameter("UnitId", unitId),
                new DbIntParameter("UnitIdQty", unitQty),
                new DbIntParameter("ProductId", productInternalId),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Writes the reason codelist id of one item; null clears it.
        /// </summary>
        internal void UpdateCompensationItemChangeReasonType(string compensationInternalId, int compensationItemInternalId, int? reasonTypeInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemReasonStatement, true,
                new DbIntParameter("ReasonType", reasonTypeInternalId),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Writes VAT values and net value computed by the caller. Any of the three VAT sums may be
        /// null; valueWithoutVat may not.
        /// </summary>
        internal void UpdateCompensationItemTotals(string compensationInternalId, int compensationItemInternalId, decimal? vatSum, decimal? vat2Sum, decimal? vat3Sum, decimal valueWithoutVat)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateDocumentItemTotalsStatement, true,
                new DbDecimalParameter("VAT", vatSum),
                new DbDecimalParameter("VAT2", vat2Sum),
                new DbDecimalParameter("VAT3", vat3Sum),
                new DbDecimalParameter("ValueWithoutVAT", valueWithoutVat),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Writes the photo file name of one item as given.
        /// </summary>
        internal void UpdateCompensationItemPhoto(string compensationInternalId, int compensationItemInternalId, string photoName)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemPhotoStatement, true,
                new DbStringParameter("photo", photoName),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// A null budget clears both columns; otherwise the budget's id and its TerritoryInternalId
        /// are written together as one pair.
        /// </summary>
        internal void UpdateCompensationItemBudget(string compensationInternalId, int compensationItemInternalId, Budget budget)
        {
            int? budgetInternalId = null;
            int? territoryInternalId = null;
            if (budget != null)
            {
                budgetInternalId = budget.BudgetInternalId;
                territoryInternalId = budget.TerritoryInternalId;
            }

            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemBudgetStatement, true,
                new DbIntParameter("BudgetInternalId", budgetInternalId),
                new DbIntParameter("BudgetTerritoryInternalId", territoryInternalId),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Stores the item's CodelistItemInternalId in item slot Codelist1, or null when no item is
        /// given. The six item codelist setters differ only in the target column.
        /// </summary>
        internal void UpdateCompensationItemCodelist1(string compensationInternalId, int compensationItemInternalId, CodelistItem codelist1Value)
        {
            int? codelist1ValueValue = null;
            if (codelist1Value != null)
                codelist1ValueValue = codelist1Value.CodelistItemInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemCodelist1Statement, true,
                new DbIntParameter("Codelist1Value", codelist1ValueValue),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Same as UpdateCompensationItemCodelist1, for item slot Codelist2.
        /// </summary>
        internal void UpdateCompensationItemCodelist2(string compensationInternalId, int compensationItemInternalId, CodelistItem codelist2Value)
        {
            int? codelist2ValueValue = null;
            if (codelist2Value != null)
                codelist2ValueValue = codelist2Value.CodelistItemInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemCodelist2Statement, true,
                new DbIntParameter("Codelist2Value", codelist2ValueValue),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Same as UpdateCompensationItemCodelist1, for item slot Codelist3.
        /// </summary>
        internal void UpdateCompensationItemCodelist3(string compensationInternalId, int compensationItemInternalId, CodelistItem codelist3Value)
        {
            int? codelist3ValueValue = null;
            if (codelist3Value != null)
                codelist3ValueValue = codelist3Value.CodelistItemInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemCodelist3Statement, true,
                new DbIntParameter("Codelist3Value", codelist3ValueValue),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Same as UpdateCompensationItemCodelist1, for item slot Codelist4.
        /// </summary>
        internal void UpdateCompensationItemCodelist4(string compensationInternalId, int compensationItemInternalId, CodelistItem codelist4Value)
        {
            int? codelist4ValueValue = null;
            if (codelist4Value != null)
                codelist4ValueValue = codelist4Value.CodelistItemInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemCodelist4Statement, true,
                new DbIntParameter("Codelist4Value", codelist4ValueValue),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Same as UpdateCompensationItemCodelist1, for item slot Codelist5.
        /// </summary>
        internal void UpdateCompensationItemCodelist5(string compensationInternalId, int compensationItemInternalId, CodelistItem codelist5Value)
        {
            int? codelist5ValueValue = null;
            if (codelist5Value != null)
                codelist5ValueValue = codelist5Value.CodelistItemInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemCodelist5Statement, true,
                new DbIntParameter("Codelist5Value", codelist5ValueValue),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Same as UpdateCompensationItemCodelist1, for item slot Codelist6.
        /// </summary>
        internal void UpdateCompensationItemCodelist6(string compensationInternalId, int compensationItemInternalId, CodelistItem codelist6Value)
        {
            int? codelist6ValueValue = null;
            if (codelist6Value != null)
                codelist6ValueValue = codelist6Value.CodelistItemInternalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemCodelist6Statement, true,
                new DbIntParameter("Codelist6Value", codelist6ValueValue),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Three UpdateCompensationItemReserveds overloads choose the column by argument type:
        /// string goes to ReservedText, int? to ReservedInteger and decimal? to ReservedDecimal.
        /// </summary>
        internal void UpdateCompensationItemReserveds(string compensationInternalId, int compensationItemInternalId, string textField)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemTextFieldStatement, true,
                new DbStringParameter("TextField", textField),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// The int? overload writes ReservedInteger; null clears it.
        /// </summary>
        internal void UpdateCompensationItemReserveds(string compensationInternalId, int compensationItemInternalId, int? integerField)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemIntegerFieldStatement, true,
                new DbIntParameter("IntegerField", integerField),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// The decimal? overload writes ReservedDecimal; null clears it.
        /// </summary>
        internal void UpdateCompensationItemReserveds(string compensationInternalId, int compensationItemInternalId, decimal? decimalField)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemDecimalFieldStatement, true,
                new DbDecimalParameter("DecimalField", decimalField),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Writes the item note as given.
        /// </summary>
        internal void UpdateCompensationItemNote(string compensationInternalId, int compensationItemInternalId, string note)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemNoteStatement, true,
                new DbStringParameter("Note", note),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId));
        }

        /// <summary>
        /// Adds an empty batch under the batchInternalId the caller supplies, such as one from
        /// GetNextItemBatchId. Reusing an id already held by the same item would give that item two
        /// batches sharing the key that the batch updates and deletes match on.
        /// </summary>
        internal void InsertNewCompensationItemBatch(string temporaryCompensationInternalId, int conpensationRowId, int batchInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryCompensationItemBatchStatement, false,
                new DbStringParameter("compensationInternalId", temporaryCompensationInternalId),
                new DbIntParameter("compensationItemInternalId", conpensationRowId),
                new DbIntParameter("batchItemInternalId", batchInternalId));
        }

        /// <summary>
        /// Deletes one batch by compensation, item and batch id; the item's other batches stay.
        /// </summary>
        internal void DeleteCompensationItemBatch(string temporaryCompensationInternalId, int conpensationRowId, int batchInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryCompensationItemBatcheStatement, false,
                new DbStringParameter("compensationInternalId", temporaryCompensationInternalId),
                new DbIntParameter("compensationItemInternalId", conpensationRowId),
                new DbIntParameter("batchInternalId", batchInternalId));
        }

        /// <summary>
        /// Writes a new quantity to one batch; the item's own Quantity is not changed here.
        /// </summary>
        internal void UpdateCompensationItemBatchChangeQuantity(string compensationInternalId, int compensationItemInternalId, int batchInternalId, decimal quantity)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemBatchQuantityStatement, true,
                new DbDecimalParameter("quantity", quantity),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId),
                new DbIntParameter("batchInternalId", batchInternalId));
        }

        /// <summary>
        /// Writes the best-before date as a date parameter; null clears it.
        /// </summary>
        internal void UpdateCompensationItemBatchChangeBestBeforeDate(string compensationInternalId, int compensationItemInternalId, int batchInternalId, DateTime? bestBeforeDate)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemBatchBestBeforeStatement, true,
                new DbDateParameter("bestBefore", bestBeforeDate),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId),
                new DbIntParameter("batchInternalId", batchInternalId));
        }

        /// <summary>
        /// Writes the batch number as given; null clears it.
        /// </summary>
        internal void UpdateCompensationItemBatchChangeBatchNumber(string compensationInternalId, int compensationItemInternalId, int batchInternalId, string batchNumber)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompensationItemBatchBatchNumberStatement, true,
                new DbStringParameter("batchNumber", batchNumber),
                new DbStringParameter("compensationInternalId", compensationInternalId),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId),
                new DbIntParameter("batchInternalId", batchInternalId));
        }

    }
}
