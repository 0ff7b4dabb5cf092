/*
 * Defines SQL texts through which a temporary-order repository copies a stored order into working
 * tables (TemporaryOrder, TemporaryOrderItem and tables for combo members, delivery schedules,
 * inventory, one-time customers, commitments, mail recipients, manual discounts and available
 * products), edits that copy, reprices it and reads it back under stored column names. Most
 * statements are scoped by an order id, so working copies of several orders share the tables and
 * each is cleared with its own delete statements. Init statements must run before the updates and
 * reads that expect their rows. The %...% placeholders must be replaced with SQL before execution.
 */
namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    internal partial class OrderTemporaryRepository
    {
        #region Constants

        /// <summary>
        /// Literal that the init statements write into TemporaryOrderItem.CampaignItemType when an
        /// OrderRow has an MA_ID and ORDR_CampaignProduct = 1; TemporaryOrderItemStatement turns it
        /// back into ORDR_CampaignProduct = 1. The SQL spells the text out instead of using this
        /// constant, so both places must change together.
        /// </summary>
        internal const string CampaignProduct = "CampaignProduct";
        /// <summary>
        /// Counterpart literal for rows with an MA_ID and ORDR_CampaignProduct = 0; rows without
        /// MA_ID get null. TemporaryOrderItemStatement maps anything other than 'CampaignProduct',
        /// including this value and null, to ORDR_CampaignProduct = 0.
        /// </summary>
        internal const string ConditionProduct = "ConditionProduct";

        /// <summary>
        /// Placeholder used as the body of exists (...) in the available-product inserts, and in
        /// InitEditDraftOrderItemStatement both as a scalar (... limit 1) and inside an in (...)
        /// list. Its replacement therefore has to be a plain select without its own limit clause
        /// that returns one column comparable with Codelist.CL_KEY; left unreplaced, none of those
        /// statements is valid SQL.
        /// </summary>
        internal const string MacroAvailableOrderItemTypesStatement = "%CUSTOM_ITEMTYPE_SQL_STATEMENT%";
        /// <summary>
        /// Concatenated onto the very end of InitEditDraftOrderItemStatement, after its last where
        /// condition, so whatever replaces it must be either nothing or further conditions that
        /// begin with and.
        /// </summary>
        private const string OnlyStandardItemMacro = "%ONLY_STANDARD_ITEM_STATEMENT%";
        /// <summary>
        /// Shaped for the OnlyStandardItemMacro position: its leading ' and' joins the where
        /// clause, and it keeps only OrderRow rows without an MA_ID. That drops every campaign and
        /// condition line, while standard lines pass as before.
        /// </summary>
        private const string OnlyStandardItemConditionStatement = " and OrderRow.MA_ID is null";

        private const string OrderInternalIdParameterName = "orderInternalId";
        private const string OrderItemInternalIdParameterName = "orderItemInternalId";

        /// <summary>
        /// These four names equal the column aliases produced by GetSumOrderItemValuesStatement,
        /// where netto weight is selected last. If an alias is renamed in the SQL without renaming
        /// its constant here, or the reverse, they no longer match.
        /// </summary>
        private const string SumOrderItemWeightColumnName = "SumOrderItemWeight";
        private const string SumOrderItemNettoWeightColumnName = "SumOrderItemNettoWeight";
        private const string SumOrderItemVolumeColumnName = "SumOrderItemVolume";
        private const string SumNumberOfEachesColumnName = "SumNumberOfEaches";

        /// <summary>
        /// Parameter names of the temporary order statements; each is bound under its own name.
        /// </summary>
        private enum TemporaryOrderParameter
        {
            orderInternalId,
            /// <summary>
            /// From customerOrderProductInventoryInternalId through quantity, together with
            /// orderInternalId, these names cover every placeholder of
            /// InsertOrderCustomerProductInventoryStatement; the update, delete and check inventory
            /// statements use a subset of them.
            /// </summary>
            customerOrderProductInventoryInternalId,
            customerInternalId,
            productInternalId,
            unitName,
            unitQuantity,
            quantity,
            statusCreated,
            /// <summary>
            /// Stored as TemporaryOneTimeCustomerInfo.OneTimeCustomerType and later used as the key
            /// in the update and remove statements. oneTimeCustomerTypeId, by contrast, only
            /// selects the Order_tabCusInfo row during the copy.
            /// </summary>
            oneTimeCustomerTypeName,
            oneTimeCustomerTypeId,
            normalItemIntType,
            RejectedQty,
            OrderedQty,
            /// <summary>
            /// The seven names from orderType to wholesalerId match the seven placeholders of
            /// UpdateOrderStatement one to one.
            /// </summary>
            orderType,
            customerId,
            deliveryDate,
            billToId,
            shipToId,
            payerId,
            wholesalerId
        }

        private const string InitOrderStatement = @"
         insert into TemporaryOrder(
            OrderInternalId,
            OrderNumber,
            DeliveryDate,
            DeliveryRemark,
            OrderType,
            OrderStatus,
            TemplateInternalId,
            BillToInternalId,
            ShipToInternalId,
            PayerInternalId,
            TotalValueWithoutVAT,
            TotalValue,
            TotalValueWithoutDiscountsAndVAT,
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
            Note)
         select
            @orderInternalId,
            Order_tab.ORD_OrderID,
            Order_tab.ORD_DeliveryDate,
            Order_tab.ORD_Delivery,
            Order_tab.ORD_Type,
            Order_tab.ORD_Status,
            Order_tab.ORD_TemplateInternalID, 
            Order_tab.ORD_BillTo_ID,
            Order_tab.ORD_ShipTo_ID, 
            Order_tab.ORD_Payer_ID,
            Order_tab.ORD_Total,
            Order_tab.ORD_TotalD,
            Order_tab.ORD_TotalR,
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
            Order_tabExt.ORDE_Note
         from Order_tab
              left outer join Order_tabExt
                   on Order_tabExt.ORD_TID = Order_tab.ORD_TID
         where Order_tab.ORD_TID = @orderInternalId";

        /// <summary>
        /// Overwrites seven header fields of the working order in one statement. Every placeholder
        /// is written, so a null parameter clears its column instead of leaving it unchanged; the
        /// single-field updates further below change one column each.
        /// </summary>
        private const string UpdateOrderStatement = @"
         update TemporaryOrder
            set OrderType = @orderType,
                CustomerInternalId = @customerId,
                DeliveryDate = @deliveryDate,
                BillToInternalId = @billToId,
                ShipToInternalId = @shipToId,
                PayerInternalId = @payerId,
                WholesalerInternalId = @wholesalerId
         where OrderInternalId = @orderInternalId";

        private const string InitOrderItemStatement = @"
         insert into TemporaryOrderItem(
            OrderInternalId, 
            OrderItemInternalId,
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
            TotalValueWithoutDiscountsAndVAT,
            InitialValueWithoutVAT,
            UoMWeight, 
            UoMVolume, 
            OrderItemType,
            CampaignInternalId,
            CampaignItemType,
            DiscountDesc, 
            Subtotal1,
            Subtotal2,
            Subtotal3,
            Subtotal4,
            Subtotal5,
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
            ReasonCodelistId,
            ReasonCodelistKey)
         select
            @orderInternalId, 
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
            OrderRow.ORDR_TotalR,
            null,
            OrderRow.ORDR_Weight, 
            OrderRow.ORDR_Volume, 
            OrderRow.ORDR_Type,
            OrderRow.MA_ID,
            case 
              when OrderRow.MA_ID is not null and OrderRow.ORDR_CampaignProduct = 1 then 'CampaignProduct'
              when OrderRow.MA_ID is not null and OrderRow.ORDR_CampaignProduct = 0 then 'ConditionProduct'
              else null
            end,
            OrderRow.ORDR_DisDesc,
            OrderRow.ORDR_Subtotal1,
            OrderRow.ORDR_Subtotal2,
            OrderRow.ORDR_Subtotal3,
            OrderRow.ORDR_Subtotal4,
            OrderRow.ORDR_Subtotal5,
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
            OrderRowQty_Rejected.CL_ID_Reason,
            OrderRowQty_Rejected.CL_Key_Reason
         from OrderRow
            left outer join OrderRowQty as OrderRowQty_Rejected
                 on OrderRowQty_Rejected.ORD_TID = OrderRow.ORD_TID
                and OrderRowQty_Rejected.ORDR_ID = OrderRow.ORDR_ID
                and OrderRowQty_Rejected.ORDRQ_ID = @RejectedQty
         where OrderRow.ORD_TID = @orderInternalId
         AND OrderRow.ORDR_IntType = @normalItemIntType";

        /// <summary>
        /// Copies every combo-member row of the stored order into TemporaryOrderItemComboMember,
        /// with no item-type filter. UnitsInCombo is not stored on the row: it is read from
        /// ComboProductMember for the owning OrderRow's product and this member's product, and
        /// falls back to 0 when that definition no longer exists. Example: if parent P defines
        /// member M with CPRD_QTY 3, UnitsInCombo is 3. If the definition was removed it is 0, and
        /// M then adds nothing to the combo price computed by
        /// UpdateBasePriceOrderItemsComboProductStatement.
        /// </summary>
        private const string InitComboMemberOrderItemStatement = @"
         insert into TemporaryOrderItemComboMember(
            OrderInternalId, 
            OrderItemInternalId,
            OrderItemComboMemberInternalId,  
            ProductInternalId, 
            Quantity, 
            UoM,
            UnitsInCombo,
            EachesPerUoM, 
            PriceOfEach, 
            VATRate, 
            VATValue, 
            VAT2Rate, 
            VAT2Value, 
            VAT3Rate, 
            VAT3Value, 
            TotalValueWithoutVAT, 
            TotalValueWithoutDiscountsAndVAT, 
            InitialValueWithoutVAT,
            DiscountDesc, 
            Subtotal1,
            Subtotal2,
            Subtotal3,
            Subtotal4,
            Subtotal5)
         select
            @orderInternalId, 
            OrderRowComboMember.ORDR_ID,
            OrderRowComboMember.ORCM_ID, 
            OrderRowComboMember.PRD_ID, 
            OrderRowComboMember.ORCM_Qty, 
            OrderRowComboMember.ORCM_Unit, 
            coalesce((select ComboProductMember.CPRD_QTY
                        from OrderRow
                        join ComboProductMember
                          on ComboProductMember.CPRD_ParentProductID = OrderRow.PRD_ID
                         and ComboProductMember.CPRD_MemberProductID = OrderRowComboMember.PRD_ID
                       where OrderRow.ORD_TID = OrderRowComboMember.ORD_TID
                         and OrderRow.ORDR_ID = OrderRowComboMember.ORDR_ID
                       limit 1), 0),
            OrderRowComboMember.ORCM_UnitQTY, 
            OrderRowComboMember.ORCM_UnitPrice, 
            OrderRowComboMember.ORCM_TaxP, 
            OrderRowComboMember.ORCM_TaxS, 
            OrderRowComboMember.ORCM_TaxP2, 
            OrderRowComboMember.ORCM_TaxS2, 
            OrderRowComboMember.ORCM_TaxP3, 
            OrderRowComboMember.ORCM_TaxS3, 
            OrderRowComboMember.ORCM_Total, 
            OrderRowComboMember.ORCM_TotalR,
            null,
            OrderRowComboMember.ORCM_DisDesc,
            OrderRowComboMember.ORCM_Subtotal1,
            OrderRowComboMember.ORCM_Subtotal2,
            OrderRowComboMember.ORCM_Subtotal3,
            OrderRowComboMember.ORCM_Subtotal4,
            OrderRowComboMember.ORCM_Subtotal5
         from OrderRowComboMember
         where OrderRowComboMember.ORD_TID = @orderInternalId";

        /// <summary>
        /// Copies every delivery-schedule entry of the stored order, including zero quantities.
        /// TemporaryOrderItemDeliverySchedulesStatement later hides those zeros, while
        /// SumQuantityTemporaryOrderItemDeliverySchedulesStatement still adds them.
        /// </summary>
        private const string InitOrderItemDeliveryScheduleStatement = @"
         insert into TemporaryOrderItemDeliverySchedule(
            OrderInternalId, 
            OrderItemInternalId,
            DeliveryDate,  
            Quantity)
         select
            @orderInternalId, 
            OrderRowDeliveryDate.ORDR_ID,
            OrderRowDeliveryDate.ORDRDD_DeliveryDate, 
            OrderRowDeliveryDate.ORDRDD_Qty 
         from OrderRowDeliveryDate
         where OrderRowDeliveryDate.ORD_TID = @orderInternalId";

        /// <summary>
        /// Copies the customer-inventory rows attached to the stored order, keeping CI_ID as
        /// CustomerInventoryInternalId. TemporaryOrderCustomProductInventoryStatement matches that
        /// id against CustomerInventory to tell copied rows (GenerateTabId 0) from rows added later
        /// under new ids (GenerateTabId 1).
        /// </summary>
        private const string InitOrderProductInventoryStatement = @"
         insert into TemporaryOrderCustomerInventory(
            CustomerInventoryInternalId,
            OrderInternalId, 
            CustomerInternalId,
            ProductInternalId,  
            Quantity,
            UnitName,
            UnitQuantity)
         select
            CustomerInventory.CI_ID,
            @orderInternalId, 
            CustomerInventory.CUS_ID,
            CustomerInventory.PRD_ID, 
            CustomerInventory.CI_Quantity,
            CustomerInventory.CI_Unit,
            CustomerInventory.CI_UnitQty
         from CustomerInventory
         where CustomerInventory.ORD_TID = @orderInternalId";

        private const string InitOneTimeCustomerInfoStatement = @"
         insert into TemporaryOneTimeCustomerInfo(
            OrderInternalId,
            OneTimeCustomerType,
            OneTimeCustomerName1,
            OneTimeCustomerName2,
            OneTimeCustomerName3,
            OneTimeCustomerName4,
            OneTimeCustomerAddress1,
            OneTimeCustomerAddress2,
            OneTimeCustomerCity,
            OneTimeCustomerZIP,
            OneTimeCustomerDistrict,
            OneTimeCustomerState,
            OneTimeCustomerCountry)
         select
            @orderInternalId,
            @oneTimeCustomerTypeName,
            Order_tabCusInfo.ORDCI_Name1,
            Order_tabCusInfo.ORDCI_Name2,
            Order_tabCusInfo.ORDCI_Name3,
            Order_tabCusInfo.ORDCI_Name4,
            Order_tabCusInfo.ORDCI_Addr1,
            Order_tabCusInfo.ORDCI_Addr2,
            Order_tabCusInfo.ORDCI_City,
            Order_tabCusInfo.ORDCI_ZIP,
            Order_tabCusInfo.ORDCI_District,
            Order_tabCusInfo.ORDCI_State,
            Order_tabCusInfo.ORDCI_Country
         from Order_tabCusInfo
         where Order_tabCusInfo.ORD_TID = @orderInternalId
           and Order_tabCusInfo.ORDCI_ID = @oneTimeCustomerTypeId";

        /// <summary>
        /// Adds a block from parameters instead of stored data, for a block type the stored order
        /// does not have. The type name written here is the key that
        /// UpdateTemporaryOneTimeCustomerInfoStatement and
        /// RemoveTemporaryOneTimeCustomerInfoStatement match on.
        /// </summary>
        private const string InsertOneTimeCustomerInfoStatement = @"
         insert into TemporaryOneTimeCustomerInfo(
            OrderInternalId,
            OneTimeCustomerType,
            OneTimeCustomerName1,
            OneTimeCustomerName2,
            OneTimeCustomerName3,
            OneTimeCustomerName4,
            OneTimeCustomerAddress1,
            OneTimeCustomerAddress2,
            OneTimeCustomerCity,
            OneTimeCustomerZIP,
            OneTimeCustomerDistrict,
            OneTimeCustomerState,
            OneTimeCustomerCountry)
         values(
            @orderInternalId,
            @oneTimeCustomerTypeName,
            @oneTimeCustomerName1,
            @oneTimeCustomerName2,
            @oneTimeCustomerName3,
            @oneTimeCustomerName4,
            @oneTimeCustomerAddress1,
            @oneTimeCustomerAddress2,
            @oneTimeCustomerCity,
            @oneTimeCustomerZIP,
            @oneTimeCustomerDistrict,
            @oneTimeCustomerState,
            @oneTimeCustomerCountry)";

        private const string InitEditDraftOrderItemStatement = @"
         insert into TemporaryOrderItem(
            OrderInternalId, 
            OrderItemInternalId,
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
            TotalValueWithoutDiscountsAndVAT, 
            InitialValueWithoutVAT,
            UoMWeight, 
            UoMVolume, 
            OrderItemType,
            CampaignInternalId,
            CampaignItemType,
            DiscountDesc, 
            Subtotal1,
            Subtotal2,
            Subtotal3,
            Subtotal4,
            Subtotal5,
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
            ReasonCodelistId,
            ReasonCodelistKey)
         select
            @OrderInternalId, 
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
            OrderRow.ORDR_TotalR,
            null,
            OrderRow.ORDR_Weight, 
            OrderRow.ORDR_Volume, 
            case 
              when OrderRow.MA_ID is null 
                then coalesce(CodelistType.CL_KEY,
                             (%CUSTOM_ITEMTYPE_SQL_STATEMENT% limit 1))
                else null
            end as OrderItemTypeId,
            OrderRow.MA_ID,
            case 
              when OrderRow.MA_ID is not null and OrderRow.ORDR_CampaignProduct = 1 then 'CampaignProduct'
              when OrderRow.MA_ID is not null and OrderRow.ORDR_CampaignProduct = 0 then 'ConditionProduct'
              else null
            end,
            OrderRow.ORDR_DisDesc,
            OrderRow.ORDR_Subtotal1,
            OrderRow.ORDR_Subtotal2,
            OrderRow.ORDR_Subtotal3,
            OrderRow.ORDR_Subtotal4,
            OrderRow.ORDR_Subtotal5,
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
            OrderRowQty_Rejected.CL_ID_Reason,
            OrderRowQty_Rejected.CL_Key_Reason
         from OrderRow
            join TemporaryOrderAvailableProducts
              on TemporaryOrderAvailableProducts.OrderInternalId = @OrderInternalId
             and TemporaryOrderAvailableProducts.ProductInternalId = OrderRow.PRD_ID
            join Order_tab
              on Order_tab.ORD_TID = OrderRow.ORD_TID 
            join Product
              on Product.PRD_ID = OrderRow.PRD_ID
            left outer join ProdPackU
              on ProdPackU.PRD_ID = OrderRow.PRD_ID
             and ProdPackU.PPU_NAME = OrderRow.ORDR_Unit
            left outer join Codelist as CodelistType
              on CodelistType.CL_ID = @codelistOrderItemType
             and CodelistType.CL_KEY = OrderRow.ORDR_Type
             and CodelistType.CL_KEY in (%CUSTOM_ITEMTYPE_SQL_STATEMENT%)
            left outer join Customer
              on Customer.CUS_ID = @CustomerInternalId 
		      left join VATException 
              on VATException.CUS_ID = Customer.CUS_ID
             and VATException.PRD_ID = Product.PRD_ID
            left join VatExceptionDocumentRowType 
              on VatExceptionDocumentRowType.ORD_IntType = @orderIntType
             and VatExceptionDocumentRowType.ORDR_Type = coalesce(CodelistType.CL_KEY,
                     (%CUSTOM_ITEMTYPE_SQL_STATEMENT% limit 1))
            
         left outer join MarkAct
           on MarkAct.MA_ID = OrderRow.MA_ID 
         and (MarkAct.MA_WholesalerBuyingPeriodStart is not null and date(MarkAct.MA_WholesalerBuyingPeriodStart) <= date(@dateForOnlyOrderCampaign)) 
         and (MarkAct.MA_WholesalerBuyingPeriodEnd is not null and date(MarkAct.MA_WholesalerBuyingPeriodEnd) >= date(@dateForOnlyOrderCampaign))
           %MACRO_SPECIFICCAMPTYPE%
         left outer join MarkActRow
           on OrderRow.ORDR_CampaignProduct = 1
          and MarkActRow.MA_ID = MarkAct.MA_ID
          and MarkActRow.PRD_ID = OrderRow.PRD_ID
         left outer join MarkActConditionGroupProduct
           on OrderRow.ORDR_CampaignProduct = 0
          and MarkActConditionGroupProduct.MA_ID = MarkAct.MA_ID
          and MarkActConditionGroupProduct.PRD_ID = OrderRow.PRD_ID
            left outer join OrderRowQty as OrderRowQty_Rejected
                 on OrderRowQty_Rejected.ORD_TID = OrderRow.ORD_TID
                and OrderRowQty_Rejected.ORDR_ID = OrderRow.ORDR_ID
                and OrderRowQty_Rejected.ORDRQ_ID = @RejectedQty
         where OrderRow.ORD_TID = @originalOrderInternalId
           
         and (   OrderRow.MA_ID is null
              or MarkActRow.PRD_ID is not null
              or MarkActConditionGroupProduct.PRD_ID is not null)
           and (   (CodelistType.CL_KEY is not null)
                or (OrderRow.ORDR_Type is null))
           and OrderRow.ORDR_IntType = @normalItemIntType
           " + OnlyStandardItemMacro + @"";

        /// <summary>
        /// Creates the working commitment rows from the stored order. The left join starts from
        /// Order_tab, so an existing order without a commitment still gets one row with every
        /// commitment column null. An order with several commitments gets one row each, and a
        /// missing order gets none.
        /// </summary>
        private const string InsertTemporaryOrderCommitmentStatement = @"
         insert into TemporaryOrderCommitment(
            OrderInternalId,
            CommitmentInternalId,
            BudgetInternalId,
            TerritoryInternalId,
            Amount,
            Note)
         select @orderInternalId,
                Commitment.COM_ID as CommitmentInternalId,
                Commitment.BUD_ID as BudgetInternalId,
                Commitment.TER_ID as TerritoryInternalId,
                Commitment.COM_CommitmentAmount as Amount,
                Commitment.COM_Note as Note
         from Order_tab
              left outer join Commitment
                on Commitment.Order_ORD_TID = Order_tab.ORD_TID
         where Order_tab.ORD_TID = @orderInternalId";

        /// <summary>
        /// Sets the commitment id on every commitment row of the working order, since the where
        /// clause has no commitment key. With the single placeholder row from
        /// InsertNewOrderCommitmentStatement, or a single copied commitment, that is exactly one
        /// row.
        /// </summary>
        private const string UpdateTemporaryOrderCommitmentInternalIdStatement = @"
         update TemporaryOrderCommitment set
                CommitmentInternalId = @commitmentInternalId
         where TemporaryOrderCommitment.OrderInternalId = @orderInternalId";

        /// <summary>
        /// Budget and territory are written together, so a call meant to change one of them must
        /// pass the current value of the other, or that value is overwritten.
        /// </summary>
        private const string UpdateTemporaryOrderCommitmentBudgetStatement = @"
         update TemporaryOrderCommitment set
                BudgetInternalId = @budgetInternalId,
                TerritoryInternalId = @territoryInternalId
         where TemporaryOrderCommitment.OrderInternalId = @orderInternalId";

        /// <summary>
        /// Like the other commitment updates, this one changes every commitment row of the working
        /// order.
        /// </summary>
        private const string UpdateTemporaryOrderCommitmentAmountStatement = @"
         update TemporaryOrderCommitment set
                Amount = @amount
         where TemporaryOrderCommitment.OrderInternalId = @orderInternalId";

        /// <summary>
        /// Writes the note alone; amount, budget, territory and commitment id stay as they are.
        /// </summary>
        private const string UpdateTemporaryOrderCommitmentNoteStatement = @"
         update TemporaryOrderCommitment set
                Note = @note
         where TemporaryOrderCommitment.OrderInternalId = @orderInternalId";

        /// <summary>
        /// Copies every stored mail recipient of the order. Unlike the commitment copy, an order
        /// without recipients produces no row here.
        /// </summary>
        private const string InsertTemporaryOrderMailNotificationRecipientsStatement = @"
         insert into TemporaryOrderMailNotificationRecipient(
            OrderInternalId,
            Email,
            Name)
         select @orderInternalId,
                OrderRecipient.OR_Mail as Email,
                OrderRecipient.OR_RecipientName as Name
         from OrderRecipient
         where OrderRecipient.ORD_TID = @orderInternalId";

        /// <summary>
        /// Adds one recipient from parameters. The statement itself performs no duplicate check on
        /// the email.
        /// </summary>
        private const string InsertTemporaryOrderMailNotificationRecipientStatement = @"
         insert into TemporaryOrderMailNotificationRecipient(
            OrderInternalId,
            Email,
            Name)
         values(
            @orderInternalId,
            @email,
            @name)";

        private const string RemoveTemporaryOrderMailNotificationRecipientStatement = @"
         delete from TemporaryOrderMailNotificationRecipient 
         where OrderInternalId = @orderInternalId
           and Email = @email";

        private const string UpdateTemporaryOneTimeCustomerInfoStatement = @"
         update TemporaryOneTimeCustomerInfo set
                OneTimeCustomerName1 = @oneTimeCustomerName1,
                OneTimeCustomerName2 = @oneTimeCustomerName2,
                OneTimeCustomerName3 = @oneTimeCustomerName3,
                OneTimeCustomerName4 = @oneTimeCustomerName4,
                OneTimeCustomerAddress1 = @oneTimeCustomerAddress1,
                OneTimeCustomerAddress2 = @oneTimeCustomerAddress2,
                OneTimeCustomerCity = @oneTimeCustomerCity,
                OneTimeCustomerZIP = @oneTimeCustomerZIP,
                OneTimeCustomerDistrict = @oneTimeCustomerDistrict,
                OneTimeCustomerState = @oneTimeCustomerState,
                OneTimeCustomerCountry = @oneTimeCustomerCountry
         where OrderInternalId = @orderInternalId
           and OneTimeCustomerType = @oneTimeCustomerTypeName";

        /// <summary>
        /// Removes the block of one type only, while DeleteOneTimeCustomerStatement clears every
        /// block of the order.
        /// </summary>
        private const string RemoveTemporaryOneTimeCustomerInfoStatement = @"
         delete from TemporaryOneTimeCustomerInfo 
         where OrderInternalId = @orderInternalId
           and OneTimeCustomerType = @oneTimeCustomerTypeName";

        private const string PriceListRowWithDateStatement = @"
         (select case when @deliveryDateMode then 
                   case when @quickOrder then coalesce(TemporaryOrderItemDeliverySchedule.DeliveryDate, TemporaryOrder.DeliveryDate)
                        else TemporaryOrder.DeliveryDate
                   end
                   else @currentDate
                end
           from TemporaryOrder
                left outer join TemporaryOrderItemDeliverySchedule
                  on TemporaryOrderItemDeliverySchedule.OrderInternalId = TemporaryOrderItem.OrderInternalId
                 and TemporaryOrderItemDeliverySchedule.OrderItemInternalId = TemporaryOrderItem.OrderItemInternalId
          where TemporaryOrder.OrderInternalId = @orderInternalId)";

        private const string UpdateBasePriceOrderItemsStatement = @"
         update TemporaryOrderItem
            set PriceOfEach = (select coalesce((
         select PriceListRow.PLR_PRICE
           from PriceListRow  
                left outer join Customer as Distributor 
                  on Distributor.CUS_ID = @wholesalerInternalId                
                left outer join CustomerST as DistributorST 
                  on DistributorST.CUS_ID = @wholesalerInternalId   
                 and DistributorST.ST_ID = @salesTeamId
                left outer join Customer as Customer 
                  on Customer.CUS_ID = @customerInternalId 
                left outer join CustomerST as CustomerST 
                  on CustomerST.CUS_ID = @customerInternalId 
                 and CustomerST.ST_ID = @salesTeamId
          where PriceListRow.PL_ID in (Customer.PL_ID, Distributor.PL_IDDIST, CustomerST.PL_ID, DistributorST.PL_IDDIST)
            and PriceListRow.PLR_PRICE is not null
            and PriceListRow.PRD_ID = PriceListProduct.PRD_ID  
            and (date(PriceListRow.PLR_ValidFrom) <= date(@deliveryDate) or PriceListRow.PLR_ValidFrom is Null) 
            and (date(PriceListRow.PLR_ValidTill) >= date(@deliveryDate) or PriceListRow.PLR_ValidTill is Null)
          order by case
                     when (PriceListRow.PL_ID = CustomerST.PL_ID) then 1
                     when (PriceListRow.PL_ID = Customer.PL_ID) then 2
                     when (PriceListRow.PL_ID = DistributorST.PL_IDDIST) then 3
                     when (PriceListRow.PL_ID = Distributor.PL_IDDIST) then 4
                     else 5                
                   end asc, 
                   (PriceListRow.PLR_ValidFrom is null and PriceListRow.PLR_ValidTill is null) asc, 
                   PriceListRow.PLR_ValidFrom desc, 
                   PriceListRow.PLR_Price asc limit 1), PriceListProduct.PRD_PRICE)
                                 from Product as PriceListProduct
                                where PriceListProduct.PRD_ID = TemporaryOrderItem.ProductInternalId)
          where TemporaryOrderItem.OrderInternalId = @orderInternalId
            and exists(select 1
                         from Product
                        where Product.PRD_ID = TemporaryOrderItem.ProductInternalId
                          and Product.PRD_ComboProduct == 0)";

        /// <summary>
        /// Sets a combo item's PriceOfEach to the sum over its members of PriceOfEach ×
        /// EachesPerUoM × UnitsInCombo, or to 0 when it has no members. Example: member A at 2,
        /// with 6 eaches per unit and 1 unit in the combo, gives 12; member B at 1.5, with 1 each
        /// and 4 units, gives 6; the combo price is 18. It reads member prices as they stand, so
        /// the member price update has to run first for the sum to use freshly looked-up prices.
        /// </summary>
        private const string UpdateBasePriceOrderItemsComboProductStatement = @"
         update TemporaryOrderItem
            set PriceOfEach = coalesce((select sum(TemporaryOrderItemComboMember.PriceOfEach * TemporaryOrderItemComboMember.EachesPerUoM * TemporaryOrderItemComboMember.UnitsInCombo)
                                          from TemporaryOrderItemComboMember
                                         where TemporaryOrderItemComboMember.OrderInternalId = TemporaryOrderItem.OrderInternalId
                                           and TemporaryOrderItemComboMember.OrderItemInternalId = TemporaryOrderItem.OrderItemInternalId), 0)
          where TemporaryOrderItem.OrderInternalId = @orderInternalId
            and exists(select 1
                         from Product
                        where Product.PRD_ID = TemporaryOrderItem.ProductInternalId
                          and Product.PRD_ComboProduct == 1)";

        /// <summary>
        /// Prices each combo member with the same list ranking and PRD_PRICE fallback as
        /// UpdateBasePriceOrderItemsStatement, looked up for the member's own product. If that
        /// product is absent from Product, the outer select yields no row and PriceOfEach becomes
        /// null. The where clause ends open so a member filter can narrow it.
        /// </summary>
        private const string UpdateBasePriceOrderItemsComboMembersStatement = @"
         update TemporaryOrderItemComboMember
            set PriceOfEach = (select coalesce((
         select PriceListRow.PLR_PRICE
           from PriceListRow  
                left outer join Customer as Distributor 
                  on Distributor.CUS_ID = @wholesalerInternalId                
                left outer join CustomerST as DistributorST 
                  on DistributorST.CUS_ID = @wholesalerInternalId   
                 and DistributorST.ST_ID = @salesTeamId
                left outer join Customer as Customer 
                  on Customer.CUS_ID = @customerInternalId 
                left outer join CustomerST as CustomerST 
                  on CustomerST.CUS_ID = @customerInternalId 
                 and CustomerST.ST_ID = @salesTeamId
          where PriceListRow.PL_ID in (Customer.PL_ID, Distributor.PL_IDDIST, CustomerST.PL_ID, DistributorST.PL_IDDIST)
            and PriceListRow.PLR_PRICE is not null
            and PriceListRow.PRD_ID = PriceListProduct.PRD_ID  
            and (date(PriceListRow.PLR_ValidFrom) <= date(@deliveryDate) or PriceListRow.PLR_ValidFrom is Null) 
            and (date(PriceListRow.PLR_ValidTill) >= date(@deliveryDate) or PriceListRow.PLR_ValidTill is Null)
          order by case
                     when (PriceListRow.PL_ID = CustomerST.PL_ID) then 1
                     when (PriceListRow.PL_ID = Customer.PL_ID) then 2
                     when (PriceListRow.PL_ID = DistributorST.PL_IDDIST) then 3
                     when (PriceListRow.PL_ID = Distributor.PL_IDDIST) then 4
                     else 5                
                   end asc, 
                   (PriceListRow.PLR_ValidFrom is null and PriceListRow.PLR_ValidTill is null) asc, 
                   PriceListRow.PLR_ValidFrom desc, 
                   PriceListRow.PLR_Price asc limit 1), PriceListProduct.PRD_PRICE)
                                 from Product as PriceListProduct
                                      left outer join TemporaryOrderItem
                                        on TemporaryOrderItem.OrderInternalId = TemporaryOrderItemComboMember.OrderInternalId
                                       and TemporaryOrderItem.OrderItemInternalId = TemporaryOrderItemComboMember.OrderItemInternalId
                                where PriceListProduct.PRD_ID = TemporaryOrderItemComboMember.ProductInternalId)
          where TemporaryOrderItemComboMember.OrderInternalId = @orderInternalId";

        /// <summary>
        /// Appended to UpdateBasePriceOrderItemsStatement to reprice a single item, whatever its
        /// quantity.
        /// </summary>
        private const string OnlyOrderItemStatement = @"
         and TemporaryOrderItem.OrderItemInternalId = @orderItemInternalId";

        /// <summary>
        /// Appended instead of OnlyOrderItemStatement to reprice every item with a positive
        /// quantity; zero-quantity items keep their old price.
        /// </summary>
        private const string AllOrderItemsStatement = @"
         and TemporaryOrderItem.Quantity > 0";

        /// <summary>
        /// Combo-member counterpart of OnlyOrderItemStatement, limiting the member price update to
        /// the members of one item.
        /// </summary>
        private const string OnlyOrderItemComboMembersStatement = @"
         and TemporaryOrderItemComboMember.OrderItemInternalId = @orderItemInternalId";

        /// <summary>
        /// Combo-member counterpart of AllOrderItemsStatement: members are repriced only while
        /// their owning item has a positive quantity.
        /// </summary>
        private const string AllOrderItemsComboMembersStatement = @"
         and exists(select 1
                      from TemporaryOrderItem
                     where TemporaryOrderItem.OrderInternalId = TemporaryOrderItemComboMember.OrderInternalId
                       and TemporaryOrderItem.OrderItemInternalId = TemporaryOrderItemComboMember.OrderItemInternalId
                       and TemporaryOrderItem.Quantity > 0)";

        /// <summary>
        /// Totals eaches per product over the visible items, meaning lines with a positive quantity
        /// or a reason set. Example: product P on two lines, 2 units of 12 and 5 units of 1, gives
        /// 29. A zero-quantity line with a reason is counted but adds 0.
        /// </summary>
        private const string TemporaryOrderProductsStatement = @"
         select
            TemporaryOrderItem.ProductInternalId as PRD_ID, 
            sum(TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM) as ProductAmount
         from TemporaryOrderItem
        where TemporaryOrderItem.OrderInternalId = @orderInternalId
          and (   TemporaryOrderItem.Quantity > 0 
               or TemporaryOrderItem.ReasonCodelistId is not null)
        group by TemporaryOrderItem.ProductInternalId";

        /// <summary>
        /// Reads the working items back under the stored OrderRow column names, ordered by
        /// SequenceNumber. Zero-quantity lines are hidden unless they carry a reason codelist id.
        /// MA_ID comes from the MarkAct join, so it is null whenever CampaignInternalId points to a
        /// campaign that no longer exists, even though CampaignItemType can still yield
        /// ORDR_CampaignProduct = 1.
        /// </summary>
        private const string TemporaryOrderItemStatement = @"
         select
            TemporaryOrderItem.OrderInternalId as ORD_TID, 
            TemporaryOrderItem.OrderItemInternalId as ORDR_ID,
            TemporaryOrderItem.SequenceNumber as ORDR_SeqNo,  
            TemporaryOrderItem.ProductInternalId as PRD_ID, 
            TemporaryOrderItem.Quantity as ORDR_QTY, 
            TemporaryOrderItem.UoM as ORDR_Unit,
            TemporaryOrderItem.EachesPerUoM as ORDR_UnitQTY, 
            TemporaryOrderItem.PriceOfEach as ORDR_UnitPrice, 
            TemporaryOrderItem.VATRate as ORDR_TaxP, 
            TemporaryOrderItem.VATValue as ORDR_TaxS, 
            TemporaryOrderItem.VAT2Rate as ORDR_TaxP2, 
            TemporaryOrderItem.VAT2Value as ORDR_TaxS2,
            TemporaryOrderItem.VAT3Rate as ORDR_TaxP3, 
            TemporaryOrderItem.VAT3Value as ORDR_TaxS3,
            TemporaryOrderItem.TotalValueWithoutVAT as ORDR_Total, 
            TemporaryOrderItem.TotalValueWithoutDiscountsAndVAT as ORDR_TotalR, 
            TemporaryOrderItem.UoMWeight as ORDR_Weight, 
            TemporaryOrderItem.UoMVolume as ORDR_Volume, 
            TemporaryOrderItem.OrderItemType as ORDR_Type,
            TemporaryOrderItem.DiscountDesc as ORDR_DisDesc, 
            TemporaryOrderItem.Subtotal1 as ORDR_Subtotal1,
            TemporaryOrderItem.Subtotal2 as ORDR_Subtotal2,
            TemporaryOrderItem.Subtotal3 as ORDR_Subtotal3,
            TemporaryOrderItem.Subtotal4 as ORDR_Subtotal4,
            TemporaryOrderItem.Subtotal5 as ORDR_Subtotal5,
            TemporaryOrderItem.Codelist1 as ORDR_CL1,
            TemporaryOrderItem.Codelist2 as ORDR_CL2,
            TemporaryOrderItem.Codelist3 as ORDR_CL3,
            TemporaryOrderItem.Codelist4 as ORDR_CL4,
            TemporaryOrderItem.Codelist5 as ORDR_CL5,
            TemporaryOrderItem.Codelist6 as ORDR_CL6,
            TemporaryOrderItem.ReservedText as ORDR_TReserved, 
            TemporaryOrderItem.ReservedInteger as ORDR_LReserved, 
            TemporaryOrderItem.ReservedDecimal as ORDR_NReserved,
            TemporaryOrderItem.Note as ORDR_Note,
            case when TemporaryOrderItem.CampaignItemType = 'CampaignProduct' 
              then 1
              else 0
            end as ORDR_CampaignProduct,
            MarkAct.MA_ID as MA_ID,
            MarkAct.MA_Name as ORDR_MarkActName,
            Product.PRD_Name as ORDR_ProductName,
            Product.PRD_LongName as ORDR_ProductLongName,
            Product.PRD_EUClass as ORDR_EUClass,
            Product.PRD_ComboProduct as PRD_ComboProduct,
            TemporaryOrderItem.ReasonCodelistKey as CL_Key_Reason,
            TemporaryOrderItem.ReasonCodelistId as CL_Id_Reason
         from TemporaryOrderItem
            left outer join Product
                    on Product.PRD_ID = TemporaryOrderItem.ProductInternalId
            left outer join MarkAct
                    on MarkAct.MA_ID = TemporaryOrderItem.CampaignInternalId
        where TemporaryOrderItem.OrderInternalId = @orderInternalId
          and (   TemporaryOrderItem.Quantity > 0 
               or TemporaryOrderItem.ReasonCodelistId is not null)
           order by TemporaryOrderItem.SequenceNumber";

        /// <summary>
        /// Reads the members of one combo item under stored column names, in member-id order. There
        /// is no quantity filter, so zero-quantity members are returned as well.
        /// </summary>
        private const string TemporaryOrderItemComboMembersStatement = @"
         select
            TemporaryOrderItemComboMember.OrderInternalId as ORD_TID, 
            TemporaryOrderItemComboMember.OrderItemInternalId as ORDR_ID,
            TemporaryOrderItemComboMember.OrderItemComboMemberInternalId as ORCM_ID ,  
            TemporaryOrderItemComboMember.ProductInternalId as PRD_ID, 
            TemporaryOrderItemComboMember.Quantity as ORCM_Qty, 
            TemporaryOrderItemComboMember.UoM as ORCM_Unit,
            TemporaryOrderItemComboMember.EachesPerUoM as ORCM_UnitQTY, 
            TemporaryOrderItemComboMember.PriceOfEach as ORCM_UnitPrice, 
            TemporaryOrderItemComboMember.VATRate as ORCM_TaxP, 
            TemporaryOrderItemComboMember.VATValue as ORCM_TaxS, 
            TemporaryOrderItemComboMember.VAT2Rate as ORCM_TaxP2, 
            TemporaryOrderItemComboMember.VAT2Value as ORCM_TaxS2,
            TemporaryOrderItemComboMember.VAT3Rate as ORCM_TaxP3, 
            TemporaryOrderItemComboMember.VAT3Value as ORCM_TaxS3,
            TemporaryOrderItemComboMember.TotalValueWithoutVAT as ORCM_Total, 
            TemporaryOrderItemComboMember.TotalValueWithoutDiscountsAndVAT as ORCM_TotalR, 
            TemporaryOrderItemComboMember.DiscountDesc as ORCM_DisDesc, 
            TemporaryOrderItemComboMember.Subtotal1 as ORCM_Subtotal1,
            TemporaryOrderItemComboMember.Subtotal2 as ORCM_Subtotal2,
            TemporaryOrderItemComboMember.Subtotal3 as ORCM_Subtotal3,
            TemporaryOrderItemComboMember.Subtotal4 as ORCM_Subtotal4,
            TemporaryOrderItemComboMember.Subtotal5 as ORCM_Subtotal5,
            Product.PRD_Name as ORCM_ProductName,
            Product.PRD_LongName as ORCM_ProductLongName
         from TemporaryOrderItemComboMember
            left outer join Product
                    on Product.PRD_ID = TemporaryOrderItemComboMember.ProductInternalId
        where TemporaryOrderItemComboMember.OrderInternalId = @orderInternalId
          and TemporaryOrderItemComboMember.OrderItemInternalId = @orderItemInternalId
           order by TemporaryOrderItemComboMember.OrderItemComboMemberInternalId";

        /// <summary>
        /// Reads one item's schedule, leaving out zero quantities and putting the earliest date
        /// first.
        /// </summary>
        private const string TemporaryOrderItemDeliverySchedulesStatement = @"
         select
            TemporaryOrderItemDeliverySchedule.OrderInternalId as ORD_TID, 
            TemporaryOrderItemDeliverySchedule.OrderItemInternalId as ORDR_ID,
            TemporaryOrderItemDeliverySchedule.DeliveryDate as DeliveryDate,  
            TemporaryOrderItemDeliverySchedule.Quantity as Quantity
         from TemporaryOrderItemDeliverySchedule
        where TemporaryOrderItemDeliverySchedule.OrderInternalId = @orderInternalId
          and TemporaryOrderItemDeliverySchedule.OrderItemInternalId = @orderItemInternalId
          and TemporaryOrderItemDeliverySchedule.Quantity > 0
           order by TemporaryOrderItemDeliverySchedule.DeliveryDate";

        /// <summary>
        /// Adds up every schedule quantity of one item, zeros included. With no schedule rows the
        /// sum is null rather than 0, so a caller has to treat null as an empty schedule.
        /// </summary>
        private const string SumQuantityTemporaryOrderItemDeliverySchedulesStatement = @"
         select
            sum(TemporaryOrderItemDeliverySchedule.Quantity) as SumQuantity
         from TemporaryOrderItemDeliverySchedule
        where TemporaryOrderItemDeliverySchedule.OrderInternalId = @orderInternalId
          and TemporaryOrderItemDeliverySchedule.OrderItemInternalId = @orderItemInternalId";

        /// <summary>
        /// Each delete from here through DeleteTemporaryOrderProductInventoryStatement clears one
        /// working table for an order. Nothing cascades between them, so discarding a working order
        /// means running every one; the available-product list is cleared separately by
        /// DeleteAvailableProductsStatement.
        /// </summary>
        private const string DeleteTemporaryOrderStatement = @"
         delete from TemporaryOrder
         where OrderInternalId = @orderInternalId";

        private const string DeleteTemporaryOrderItemStatement = @"
         delete from TemporaryOrderItem
         where OrderInternalId = @orderInternalId";

        private const string DeleteTemporaryOrderItemComboMembersStatement = @"
         delete from TemporaryOrderItemComboMember
         where OrderInternalId = @orderInternalId";

        private const string DeleteTemporaryOrderRemovedManualDiscountStatement = @"
         delete from TemporaryOrderRemovedManualDiscount
         where OrderInternalId = @orderInternalId";

        private const string DeleteTemporaryOrderManualDiscountStatement = @"
         delete from TemporaryOrderManualDiscount
         where OrderInternalId = @orderInternalId";

        /// <summary>
        /// Removes all one-time-customer blocks of the order, whatever their type.
        /// </summary>
        private const string DeleteOneTimeCustomerStatement = @"
         delete from TemporaryOneTimeCustomerInfo
         where OrderInternalId = @orderInternalId";

        private const string DeleteTemporaryOrderCommitmentStatement = @"
         delete from TemporaryOrderCommitment
         where OrderInternalId = @orderInternalId";

        private const string DeleteTemporaryOrderMailNotificationRecipientStatement = @"
         delete from TemporaryOrderMailNotificationRecipient
         where OrderInternalId = @orderInternalId";

        private const string DeleteTemporaryOrderItemDeliveryScheduleStatement = @"
         delete from TemporaryOrderItemDeliverySchedule
         where OrderInternalId = @orderInternalId";

        private const string DeleteTemporaryOrderProductInventoryStatement = @"
         delete from TemporaryOrderCustomerInventory
         where OrderInternalId = @orderInternalId";

        /// <summary>
        /// Totals the working order in one row. Gross weight and volume come from the UoMWeight and
        /// UoMVolume stored on each item, and eaches from EachesPerUoM. Net weight comes from the
        /// current ProdPackU row for the item's unit, counted as 0 when that unit is missing.
        /// Example: 3 units netting 2 each plus 4 units of an unknown unit give a net weight of 6.
        /// Zero-quantity items add nothing, and an order without items yields null sums.
        /// </summary>
        private const string GetSumOrderItemValuesStatement = @"
         select sum(TemporaryOrderItem.Quantity * TemporaryOrderItem.UoMWeight) as SumOrderItemWeight,
                sum(TemporaryOrderItem.Quantity * TemporaryOrderItem.UoMVolume) as SumOrderItemVolume,
                sum(TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM) as SumNumberOfEaches,
                sum(TemporaryOrderItem.Quantity * coalesce(ProdPackU.PPU_NWeight,0)) as SumOrderItemNettoWeight
           from TemporaryOrderItem
                left outer join ProdPackU
                  on ProdPackU.PRD_ID = TemporaryOrderItem.ProductInternalId
                 and ProdPackU.PPU_Name = TemporaryOrderItem.UoM
          where TemporaryOrderItem.OrderInternalId = @orderInternalId";

        private const string InsertNewDiscount = @"
         insert into TemporaryOrderManualDiscount(
            OrderInternalId,
            OrderItemInternalId,
            DiscountInternalId,
            Value)
         select 
            @orderInternalId,
            (case when (ProdDiscount.PRDD_IntType = 4) 
                  then null
                  else @orderItemInternalId 
            end),
            @discountInternalId,
            @value            
         from ProdDiscount
         where ProdDiscount.PRDD_ID =  @discountInternalId
           and not exists(
                    select 1 
                      from TemporaryOrderManualDiscount 
                     where TemporaryOrderManualDiscount.OrderInternalId =  @orderInternalId
                       AND TemporaryOrderManualDiscount.OrderItemInternalId is (case when (ProdDiscount.PRDD_IntType = 4) 
                                                                                  then null 
                                                                                  else @orderItemInternalId 
                                                                                end)
                      AND TemporaryOrderManualDiscount.DiscountInternalId = ProdDiscount.PRDD_ID)";

        private const string InsertDiscountFromLastDiscountStatementValue = @"
         INSERT INTO TemporaryOrderManualDiscount(
            OrderInternalId,
            OrderItemInternalId,
            DiscountInternalId,
            Value)
         select distinct @orderInternalId,
                @orderItemInternalId,
                ProdDiscountLastRowValue.PRDD_ID,
                ProdDiscountLastRowValue.PDLRV_Value as Value                 
           from ProdDiscountLastRowValue
                
                join ProdDiscount as CheckProdDiscount
                  on CheckProdDiscount.PRDD_ID = @checkProdDiscountId                   
                 and (   (exists(select 1
                                   from ManualProdDiscountValue
                                  where ManualProdDiscountValue.PRDD_ID = @checkProdDiscountId
                                    and ManualProdDiscountValue.MPDV_Value = @checkProdDiscountValue))
                      or (    (not exists(select 1
                                            from ManualProdDiscountValue
                                           where ManualProdDiscountValue.PRDD_ID = @checkProdDiscountId))
                          and (    (   CheckProdDiscount.PRDD_Disc is null 
                                    or CheckProdDiscount.PRDD_Disc >= @checkProdDiscountValue)
                               and (   CheckProdDiscount.PRDD_Price is null 
                                    or case when ((CheckProdDiscount.PRDD_FLAGS & 4) = 4) 
                                         then CheckProdDiscount.PRDD_Price >= @checkProdDiscountValue
                                         else CheckProdDiscount.PRDD_Price <= @checkProdDiscountValue
                                       end)
                              )
                         )
                     )
                left outer join TemporaryOrderManualDiscount
                  on TemporaryOrderManualDiscount.OrderInternalId = @orderInternalId
                 and TemporaryOrderManualDiscount.OrderItemInternalId = @orderItemInternalId
                 and TemporaryOrderManualDiscount.DiscountInternalId = ProdDiscountLastRowValue.PRDD_ID
          where ProdDiscountLastRowValue.CUS_ID = @customerId
            and ProdDiscountLastRowValue.ST_ID = @salesTeamId
            and ProdDiscountLastRowValue.PRD_ID = @productId
            and ProdDiscountLastRowValue.ORD_Type_CL_ID = @OrderTypeClId
            and ProdDiscountLastRowValue.ORD_Type_CL_Key = @OrderTypeClKey
            and ProdDiscountLastRowValue.ORDR_Type_CL_ID = @OrderRowTypeClId
            and ProdDiscountLastRowValue.ORDR_Type_CL_Key = @OrderRowTypeClKey
            and TemporaryOrderManualDiscount.DiscountInternalId is null";


        /// <summary>
        /// Used inside in (...) in the four init-discount statements, so its replacement has to be
        /// a comma list or a select of discount ids. All four need the same list for their results
        /// to agree.
        /// </summary>
        private const string MacroInitManualDiscounts = "%MACRO_INIT_DISCOUNT%";

        /// <summary>
        /// Inserts, for one item, every discount in the init list that is not yet present;
        /// discounts with PRDD_IntType 4 are inserted with a null item. Value comes from
        /// TemporaryOrderRemovedManualDiscount, where InsertNotInitManualDiscountsStatement parked
        /// it, or is null when nothing was parked. Run it before
        /// DeleteInitManualDiscountsStatement, which erases the parked values it reads.
        /// </summary>
        private const string InsertNewInitManualDiscountStatement = @"
         insert into TemporaryOrderManualDiscount(
            OrderInternalId,
            OrderItemInternalId,
            DiscountInternalId,
            Value)
         select 
            @orderInternalId,
            (case when (ProdDiscount.PRDD_IntType = 4) 
                  then null
                  else @orderItemInternalId 
            end),
            ProdDiscount.PRDD_ID,
            (select TemporaryOrderRemovedManualDiscount.Value
               from TemporaryOrderRemovedManualDiscount
              where TemporaryOrderRemovedManualDiscount.OrderInternalId = @orderInternalId 
                and TemporaryOrderRemovedManualDiscount.OrderItemInternalId is (case when (ProdDiscount.PRDD_IntType = 4) 
                                                                                  then null 
                                                                                  else @orderItemInternalId 
                                                                                end)
                and TemporaryOrderRemovedManualDiscount.DiscountInternalId = ProdDiscount.PRDD_ID)
         from ProdDiscount
         where ProdDiscount.PRDD_ID in (" + MacroInitManualDiscounts + @")
           and not exists(
                    select 1 
                      from TemporaryOrderManualDiscount 
                     where TemporaryOrderManualDiscount.OrderInternalId =  @orderInternalId
                       AND TemporaryOrderManualDiscount.OrderItemInternalId is (case when (ProdDiscount.PRDD_IntType = 4) 
                                                                                  then null 
                                                                                  else @orderItemInternalId 
                                                                                end)
                      AND TemporaryOrderManualDiscount.DiscountInternalId = ProdDiscount.PRDD_ID)";

        private const string InsertNotInitManualDiscountsStatement = @"
         insert into TemporaryOrderRemovedManualDiscount(
            OrderInternalId,
            OrderItemInternalId,
            DiscountInternalId,
            Value)
         select TemporaryOrderManualDiscount.OrderInternalId,
                TemporaryOrderManualDiscount.OrderItemInternalId,
                TemporaryOrderManualDiscount.DiscountInternalId,
                TemporaryOrderManualDiscount.Value
           from TemporaryOrderManualDiscount
          where TemporaryOrderManualDiscount.OrderInternalId = @orderInternalId
            and TemporaryOrderManualDiscount.OrderItemInternalId is @orderItemInternalId
            and TemporaryOrderManualDiscount.DiscountInternalId not in (" + MacroInitManualDiscounts + @")
            and TemporaryOrderManualDiscount.Value is not null";

        /// <summary>
        /// Drops parked values for discounts that are back in the init list, once
        /// InsertNewInitManualDiscountStatement has restored them. Example: discount D with value 5
        /// on item 3 leaves the list, so it is parked and removed; when D returns, it is reinserted
        /// with 5 and its parked copy is deleted here.
        /// </summary>
        private const string DeleteInitManualDiscountsStatement = @"
         delete from TemporaryOrderRemovedManualDiscount
         where TemporaryOrderRemovedManualDiscount.OrderInternalId = @orderInternalId
           and TemporaryOrderRemovedManualDiscount.OrderItemInternalId is @orderItemInternalId
           and TemporaryOrderRemovedManualDiscount.DiscountInternalId in (" + MacroInitManualDiscounts + @")";

        /// <summary>
        /// Removes the item's discounts outside the init list whatever their Value. A discount with
        /// a null Value was not parked, so if it is restored later it comes back with null.
        /// </summary>
        private const string DeleteNotInitManualDiscountStatement = @"
         delete from TemporaryOrderManualDiscount
         where TemporaryOrderManualDiscount.OrderInternalId = @orderInternalId
           and TemporaryOrderManualDiscount.OrderItemInternalId is @orderItemInternalId
           and TemporaryOrderManualDiscount.DiscountInternalId not in (" +
                                                 MacroInitManualDiscounts + @")";

        /// <summary>
        /// Creates a new working order from parameters with all six total and measure columns set
        /// to 0. Columns it does not list, such as OrderNumber, signature, identifier and PO
        /// number, are left to the table's defaults.
        /// </summary>
        private const string InsertNewOrderStatement = @"
         insert into TemporaryOrder(
            OrderInternalId,
            OrderType,       
            OrderStatus,
            TotalValueWithoutVAT,
            TotalValue,
            TotalValueWithoutDiscountsAndVAT,
            RoundTotalValue,
            TotalWeight,
            TotalVolume,
            CustomerInternalId,
            SalesTeamInternalId,
            PaymentTermInternalId,
            DeliveryDate,
            BillToInternalId,
            ShipToInternalId,
            PayerInternalId,
            WholesalerInternalId,
            DeliveryRemark,
            Codelist1,
            Codelist2,
            Codelist3,
            Codelist4,
            Codelist5,
            Codelist6,
            ReservedText,
            ReservedInteger,
            ReservedDecimal,
            Note)
         values(
            @orderInternalId,
            @orderType,
            @orderStatus,
            0,
            0,
            0,
            0,
            0,
            0,
            @customerId,
            @salesTeamId,
            @paymentTermId,
            @deliveryDate,
            @billToId,
            @shipToId,
            @payerId,
            @wholesalerId,
            @deliveryRemark,
            @codelist1Id,
            @codelist2Id,
            @codelist3Id,
            @codelist4Id,
            @codelist5Id,
            @codelist6Id,
            @reservedText,
            @reservedInteger,
            @reservedDecimal,
            @note)";

        /// <summary>
        /// Adds an all-null commitment row for a new order, giving the commitment updates a row to
        /// change; without it they would update nothing.
        /// </summary>
        private const string InsertNewOrderCommitmentStatement = @"
         insert into TemporaryOrderCommitment(
            OrderInternalId,
            CommitmentInternalId,
            BudgetInternalId,
            TerritoryInternalId,
            Amount,
            Note)
         values(
            @orderInternalId,
            null,
            null,
            null,
            null,
            null)";

        /// <summary>
        /// The next item id is one above the highest in use, or 1 for an empty order. Example: ids
        /// 3 and 7 give 8, and ids freed below the maximum are not reused.
        /// </summary>
        private const string GetNextOrderRowIdStatement = @"
         select coalesce(max(TemporaryOrderItem.OrderItemInternalId), 0) + 1 as NextId
           from TemporaryOrderItem
          where TemporaryOrderItem.OrderInternalId = @orderInternalId";

        private const string InsertNewOrderRowStatement = @"
         insert into TemporaryOrderItem(
            OrderInternalId, 
            OrderItemInternalId,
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
            TotalValueWithoutDiscountsAndVAT, 
            ReservedInteger,
            ReservedDecimal,
            CampaignInternalId,
            CampaignItemType,
            OrderItemType)
         select 
            @orderInternalId,
            @ordrId,
            (select coalesce(max(TemporaryOrderItem.SequenceNumber), 0) + 1
               from TemporaryOrderItem
              where TemporaryOrderItem.OrderInternalId = @orderInternalId),
            Product.PRD_ID,
            0,
            Coalesce(DefPPU.PPU_NAME,
                     MinPPU.PPU_NAME,
                     (select ProdPackU.PPU_NAME
                        from ProdPackU
                       where ProdPackU.PRD_ID= Product.PRD_ID
                      order by ProdPackU.PPU_QTY asc limit 1)
                     ),
            Coalesce(DefPPU.PPU_QTY,
                     MinPPU.PPU_QTY,
                     (select ProdPackU.PPU_QTY
                        from ProdPackU
                       where ProdPackU.PRD_ID= Product.PRD_ID
                      order by ProdPackU.PPU_QTY asc limit 1)
                     ),
            Coalesce(DefPPU.PPU_GWeight,
                     MinPPU.PPU_GWeight,
                     (select ProdPackU.PPU_GWeight
                        from ProdPackU
                       where ProdPackU.PRD_ID= Product.PRD_ID
                      order by ProdPackU.PPU_QTY asc limit 1)
                     ), 
            Coalesce(DefPPU.PPU_Volume,
                     MinPPU.PPU_Volume,
                     (select ProdPackU.PPU_Volume
                        from ProdPackU
                       where ProdPackU.PRD_ID= Product.PRD_ID
                      order by ProdPackU.PPU_QTY asc limit 1)
                     ),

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
            0,
            @reservedInteger,
            @reservedDecimal,
            @campaignId,
            @campaignProductType,
            @ordrType
         from Product
              left outer join ProdPackU as MinPPU
                on     Product.PRD_ID = MinPPU.PRD_ID
                   and Product.PRD_MinimalPackagingUnit = MinPPU.PPU_NAME
              left outer join ProdPackU as DefPPU
                on     Product.PRD_ID = DefPPU.PRD_ID
                   and Product.PRD_DefaultPackagingUnit = DefPPU.PPU_NAME
                   and DefPPU.PPU_QTY >= MinPPU.PPU_QTY
              left outer join Customer
                on Customer.CUS_ID = @customerId
		        left join VATException 
                on VATException.CUS_ID = Customer.CUS_ID
               and VATException.PRD_ID = Product.PRD_ID
              left join VatExceptionDocumentRowType 
                on VatExceptionDocumentRowType.ORD_IntType = @orderIntType
               and VatExceptionDocumentRowType.ORDR_Type =  @ordrType
         where Product.PRD_ID = @prdId limit 1";

        private const string InsertNewOrderItemComboMemberStatement = @"
         insert into TemporaryOrderItemComboMember(
            OrderInternalId, 
            OrderItemInternalId,
            OrderItemComboMemberInternalId,  
            ProductInternalId, 
            Quantity, 
            UoM,
            UnitsInCombo,
            EachesPerUoM, 
            PriceOfEach, 
            VATRate, 
            VATValue, 
            VAT2Rate, 
            VAT2Value, 
            VAT3Rate, 
            VAT3Value, 
            TotalValueWithoutVAT, 
            TotalValueWithoutDiscountsAndVAT)
        select 
            @orderInternalId,
            @ordrId,
            @comboMemberId,
            Product.PRD_ID,
            (@quantity * ComboProductMember.CPRD_QTY),
            ComboUnit.PPU_NAME,
            ComboProductMember.CPRD_QTY,
            ComboUnit.PPU_QTY,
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
            0
          from Product
          join ComboProductMember
            on ComboProductMember.CPRD_ParentProductID = @prdId
           and ComboProductMember.CPRD_MemberProductID = Product.PRD_ID
          join ProdPackU as ComboUnit
            on Product.PRD_ID = ComboUnit.PRD_ID
               and ComboProductMember.CPRD_Unit = ComboUnit.PPU_NAME
          left outer join Customer
            on Customer.CUS_ID = @customerId
          left join VATException 
            on VATException.CUS_ID = Customer.CUS_ID
           and VATException.PRD_ID = Product.PRD_ID
          left join VatExceptionDocumentRowType 
            on VatExceptionDocumentRowType.ORD_IntType = @orderIntType
           and VatExceptionDocumentRowType.ORDR_Type = @orderRowType
         where Product.PRD_ID = @memberPrdId
         limit 1";

        /// <summary>
        /// Sets only the item's quantity. Member quantities follow only when
        /// UpdateOrderRowComboMembersQuantityStatement runs for each member, and totals only
        /// through UpdateDocumentItemTotalsStatement.
        /// </summary>
        private const string UpdateOrderRowQuantityStatement = @"
         update TemporaryOrderItem set 
            Quantity = @Quantity
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        private const string UpdateOrderRowComboMembersQuantityStatement =
            @"
         update TemporaryOrderItemComboMember 
            set Quantity = (select ComboProductMember.CPRD_Qty * TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM
                              from TemporaryOrderItemComboMember
                              join TemporaryOrderItem
                                on TemporaryOrderItem.OrderInternalId = TemporaryOrderItemComboMember.OrderInternalId
                               and TemporaryOrderItem.OrderItemInternalId = TemporaryOrderItemComboMember.OrderItemInternalId  
                              join ComboProductMember
                                on ComboProductMember.CPRD_ParentProductID = TemporaryOrderItem.ProductInternalId
                               and ComboProductMember.CPRD_MemberProductID = TemporaryOrderItemComboMember.ProductInternalId  
                             where TemporaryOrderItemComboMember.OrderInternalId = @orderInternalId
                               and TemporaryOrderItemComboMember.OrderItemInternalId = @ordrId
                               and TemporaryOrderItemComboMember.ProductInternalId = @comboMemberId
                             limit 1)
          where OrderInternalId = @orderInternalId
            and OrderItemInternalId = @ordrId
            and ProductInternalId = @comboMemberId";

        private const string UpdateOrderRowUoMStatement = @"
         update TemporaryOrderItem set 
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
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        /// <summary>
        /// Stores totals and VAT values computed outside this SQL for one item, leaving
        /// PriceOfEach, quantity and rates untouched. Every listed column is overwritten, null
        /// included.
        /// </summary>
        private const string UpdateDocumentItemTotalsStatement = @"
         update TemporaryOrderItem set 
            VATValue = @VAT, 
            VAT2Value = @VAT2,
            VAT3Value = @VAT3,
            TotalValueWithoutVAT = @ValueWithoutVAT, 
            TotalValueWithoutDiscountsAndVAT = @ValueWithoutDiscountsAndVAT,
            InitialValueWithoutVAT = @InitialValue,
            DiscountDesc = @disDesc,
            Subtotal1 = @subtotal1,
            Subtotal2 = @subtotal2,
            Subtotal3 = @subtotal3,
            Subtotal4 = @subtotal4,
            Subtotal5 = @subtotal5
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        /// <summary>
        /// Member-level counterpart of UpdateDocumentItemTotalsStatement, addressed by item id plus
        /// OrderItemComboMemberInternalId.
        /// </summary>
        private const string UpdateDocumentItemComboMembersTotalsStatement = @"
         update TemporaryOrderItemComboMember set 
            VATValue = @VAT, 
            VAT2Value = @VAT2,
            VAT3Value = @VAT3,
            TotalValueWithoutVAT = @ValueWithoutVAT, 
            TotalValueWithoutDiscountsAndVAT = @ValueWithoutDiscountsAndVAT,
            InitialValueWithoutVAT = @InitialValue,
            DiscountDesc = @disDesc,
            Subtotal1 = @subtotal1,
            Subtotal2 = @subtotal2,
            Subtotal3 = @subtotal3,
            Subtotal4 = @subtotal4,
            Subtotal5 = @subtotal5
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId
           and OrderItemComboMemberInternalId = @comboMemberId";

        /// <summary>
        /// Returns 0 for an item with a null price but no row at all for an item that does not
        /// exist, so an empty result means a missing item rather than a zero price.
        /// </summary>
        private const string BasePriceStatement = @"
         select coalesce(TemporaryOrderItem.PriceOfEach, 0) as PriceOfEach
           from TemporaryOrderItem
          where TemporaryOrderItem.OrderInternalId = @orderInternalId
            and TemporaryOrderItem.OrderItemInternalId = @orderItemInternalId";

        /// <summary>
        /// Each UpdateOrderRowCodelistN statement overwrites one codelist column of one item; a
        /// null value clears it.
        /// </summary>
        private const string UpdateOrderRowCodelist1Statement = @"
         update TemporaryOrderItem set 
            Codelist1 = @Codelist1Value
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        /// <summary>
        /// Changes only the reason key and leaves ReasonCodelistId as it was. A non-null
        /// ReasonCodelistId is what keeps a zero-quantity line visible in
        /// TemporaryOrderItemStatement and TemporaryOrderProductsStatement.
        /// </summary>
        private const string UpdateOrderRowChangeReasonValueStatement = @"
         update TemporaryOrderItem set 
            ReasonCodelistKey = @changeReasonCodelistKey
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        /// <summary>
        /// Sets id and key together; setting ReasonCodelistId to null here hides a zero-quantity
        /// line from the item and product reads again.
        /// </summary>
        private const string UpdateOrderRowChangeReasonTypeStatement = @"
         update TemporaryOrderItem set 
            ReasonCodelistId = @changeReasonCodelistId,
            ReasonCodelistKey = @changeReasonCodelistKey
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        private const string UpdateOrderRowCodelist2Statement = @"
         update TemporaryOrderItem set 
            Codelist2 = @Codelist2Value
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        private const string UpdateOrderRowCodelist3Statement = @"
         update TemporaryOrderItem set 
            Codelist3 = @Codelist3Value
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        private const string UpdateOrderRowCodelist4Statement = @"
         update TemporaryOrderItem set 
            Codelist4 = @Codelist4Value
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        private const string UpdateOrderRowCodelist5Statement = @"
         update TemporaryOrderItem set 
            Codelist5 = @Codelist5Value
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        private const string UpdateOrderRowCodelist6Statement = @"
         update TemporaryOrderItem set 
            Codelist6 = @Codelist6Value
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        /// <summary>
        /// The reserved text, integer, decimal and note updates each overwrite one free field of
        /// one item.
        /// </summary>
        private const string UpdateOrderRowTextFieldStatement = @"
         update TemporaryOrderItem set
            ReservedText = @TextField
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        private const string UpdateOrderRowIntegerFieldStatement = @"
         update TemporaryOrderItem set
            ReservedInteger = @IntegerField
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        private const string UpdateOrderRowDecimalFieldStatement = @"
         update TemporaryOrderItem set
            ReservedDecimal = @DecimalField
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        private const string UpdateOrderRowNoteStatement = @"
         update TemporaryOrderItem set
            Note = @Note
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        /// <summary>
        /// Deletes only the item row. Its combo members, schedule and manual discounts stay until
        /// their own deletes run, for example a whole-order delete narrowed with
        /// DeleteSpecificRowCondition.
        /// </summary>
        private const string DeleteOrderRowStatement = @"
         delete from TemporaryOrderItem
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        /// <summary>
        /// Condition that fits after the where clause of statements keyed only by OrderInternalId,
        /// such as the combo-member and delivery-schedule deletes, to restrict them to one item.
        /// </summary>
        private const string DeleteSpecificRowCondition = @"
           and OrderItemInternalId = @ordrId";

        private const string
            DeleteTemporaryOrderRemovedManualDiscountOrderItemStatement = @"
         delete from TemporaryOrderRemovedManualDiscount
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId";

        private const string DeleteTemporaryOrderManualDiscountsStatement = @"
         delete from TemporaryOrderManualDiscount
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId is @ordrId";

        /// <summary>
        /// Each header update from here through UpdateOrderPaymentTermStatement overwrites one
        /// TemporaryOrder column for the order; a null parameter clears it.
        /// </summary>
        private const string UpdateOrderDeliveryDateStatement = @"
         update TemporaryOrder set
           DeliveryDate = @deliveryDate
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderDeliveryRemarkStatement = @"
         update TemporaryOrder set
           DeliveryRemark = @deliveryRemark
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderCodelist1Statement = @"
         update TemporaryOrder set
            Codelist1 = @Codelist1Value
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderCodelist2Statement = @"
         update TemporaryOrder set
            Codelist2 = @Codelist2Value
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderCodelist3Statement = @"
         update TemporaryOrder set
            Codelist3 = @Codelist3Value
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderCodelist4Statement = @"
         update TemporaryOrder set
            Codelist4 = @Codelist4Value
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderCodelist5Statement = @"
         update TemporaryOrder set
            Codelist5 = @Codelist5Value
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderCodelist6Statement = @"
         update TemporaryOrder set
            Codelist6 = @Codelist6Value
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderIdentifierStatement = @"
         update TemporaryOrder set
            Identifier = @identifier
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderPoNumberStatement = @"
         update TemporaryOrder set
            PONumber = @orderPONumber
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderTextFieldStatement = @"
         update TemporaryOrder set
            ReservedText = @TextField
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderIntegerFieldStatement = @"
         update TemporaryOrder set
            ReservedInteger = @IntegerField
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderDecimalFieldStatement = @"
         update TemporaryOrder set
            ReservedDecimal = @DecimalField
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderNoteStatement = @"
         update TemporaryOrder set
            Note = @note
         where OrderInternalId = @orderInternalId";

        /// <summary>
        /// Writes only CustomerSignature; CustomerSignatureText, as copied by InitOrderStatement,
        /// is left as it is.
        /// </summary>
        private const string UpdateOrderSignatureStatement = @"
         update TemporaryOrder set
            CustomerSignature = @signature
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderBillToStatement = @"
         update TemporaryOrder set
            BillToInternalId = @billTo
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderShipToStatement = @"
         update TemporaryOrder set
            ShipToInternalId = @shipTo
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderPayerStatement = @"
         update TemporaryOrder set
            PayerInternalId = @payer
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderWholesalerStatement = @"
         update TemporaryOrder set
            WholesalerInternalId = @wholesaler
         where OrderInternalId = @orderInternalId";

        private const string UpdateOrderPaymentTermStatement = @"
         update TemporaryOrder set
            PaymentTermInternalId = @ptId
         where OrderInternalId = @orderInternalId";

        /// <summary>
        /// Stores four order totals computed outside this SQL in one step.
        /// </summary>
        private const string UpdateOrderTotalValueStatement = @"
         update TemporaryOrder set
           TotalValueWithoutVAT = @totalValueWithoutVAT,
           TotalValue = @totalValue,
           TotalValueWithoutDiscountsAndVAT = @totalValueWithoutDiscountsAndVAT,
           RoundTotalValue = @roundTotalValue
          where OrderInternalId = @orderInternalId";

        /// <summary>
        /// Stores the order's weight and volume totals, computed outside this SQL.
        /// </summary>
        private const string UpdateOrderTotalUoMsStatement = @"
         update TemporaryOrder set
           TotalWeight = @totalWeight,
           TotalVolume = @totalVolume
          where OrderInternalId = @orderInternalId";

        /// <summary>
        /// Clears one order's available-product list. It has to run before the list is rebuilt,
        /// since the inserts below add rows without looking for existing ones.
        /// </summary>
        private const string DeleteAvailableProductsStatement = @"
         delete from TemporaryOrderAvailableProducts
          where TemporaryOrderAvailableProducts.OrderInternalId = @orderInternalId";

        /// <summary>
        /// Alias under which the available-product inserts select from Product, and its key column.
        /// SQL built with these names fits those statements only because they use the same alias.
        /// </summary>
        private const string AvailableProductTable = "AvailableProduct";
        private const string AvailableProductPrimaryKey = "AvailableProduct.PRD_ID";
        /// <summary>
        /// Each excluding clause drops products whose PRD_Flags has the given bit set. They begin
        /// with ' and' so that one or more can stand in place of ExcludingProductMacro. In
        /// InsertAvailableProductsListedAtCustomerStatement that place is inside an inner join's
        /// condition instead of the where clause, with the same effect.
        /// </summary>
        private const string ExcludingTradeAssetsStatement = " and ((AvailableProduct.PRD_Flags & @flagPosMaterial) = 0) ";
        private const string ExcludingServiceStatement = " and ((AvailableProduct.PRD_Flags & @flagService) = 0) ";
        private const string ExcludingVirtualStatement = " and ((AvailableProduct.PRD_Flags & @flagVirtual) = 0) ";
        /// <summary>
        /// Replaced with zero or more excluding clauses; it appears once in each available-product
        /// insert.
        /// </summary>
        private const string ExcludingProductMacro = "%EXCLUDING_PRODUCTS_MACRO%";

        private const string InsertAvailableProductsAllStatement = @"
         insert into TemporaryOrderAvailableProducts(
            OrderInternalId,
            ProductInternalId)
         select 
           @insertTmpOrderInternalId,
           AvailableProduct.PRD_ID 
         from Product as AvailableProduct
              join ProductST 
                on ProductST.PRD_ID = AvailableProduct.PRD_ID 
               and ProductST.ST_ID = @SalesTeamInternalId
         where ((AvailableProduct.PRD_Flags & @flagCompetetive) = 0)
             " + ExcludingProductMacro + @"
           and (   (   (AvailableProduct.PRD_ComboProduct = 0) 
                    or (AvailableProduct.PRD_ValidTill is NULL))
                or 
                   (date(AvailableProduct.PRD_ValidTill) >= date(@validDeliveryDate)))
           and (   (   (AvailableProduct.PRD_ComboProduct = 0) 
                    or (AvailableProduct.PRD_ValidFrom is NULL))
                or 
                   (date(AvailableProduct.PRD_ValidFrom) <= date(@validDeliveryDate)))                         
           and exists (select ProdPackU.PPU_ID
                         from ProdPackU
                        where ProdPackU.PRD_ID = AvailableProduct.PRD_ID )
           and exists (" + MacroAvailableOrderItemTypesStatement + @")";

        /// <summary>
        /// Limits candidates to ListedProducts for the customer and sales team. This is an inner
        /// join, so a product listed twice there would be inserted twice.
        /// </summary>
        private const string InsertAvailableProductsListedAtCustomerStatement = @"
         insert into TemporaryOrderAvailableProducts(
            OrderInternalId,
            ProductInternalId)
         select 
            @insertTmpOrderInternalId,
            AvailableProduct.PRD_ID
         from ListedProducts
            join Product as AvailableProduct
              on AvailableProduct.PRD_ID = ListedProducts.ProductId
             and ((AvailableProduct.PRD_Flags & @flagCompetetive) = 0) 
             " + ExcludingProductMacro + @"
            join ProductST 
              on ProductST.PRD_ID = AvailableProduct.PRD_ID 
             and ProductST.ST_ID = @SalesTeamInternalId 
         where ListedProducts.CustomerId = @CustomerInternalId
           and ListedProducts.SalesTeamId = @SalesTeamInternalId
           and (   (   (AvailableProduct.PRD_ComboProduct = 0) 
                    or (AvailableProduct.PRD_ValidTill is NULL))
                or 
                   (date(AvailableProduct.PRD_ValidTill) >= date(@validDeliveryDate)))
           and (   (   (AvailableProduct.PRD_ComboProduct = 0) 
                    or (AvailableProduct.PRD_ValidFrom is NULL))
                or 
                   (date(AvailableProduct.PRD_ValidFrom) <= date(@validDeliveryDate)))   
           and exists (select ProdPackU.PPU_ID
                         from ProdPackU
                        where ProdPackU.PRD_ID = AvailableProduct.PRD_ID )
           and exists (" + MacroAvailableOrderItemTypesStatement + @")";

        /// <summary>
        /// Keeps every sales-team product except those in RestrictedProducts for the customer and
        /// team; the left join combined with the is null test drops them.
        /// </summary>
        private const string InsertAvailableProductsAllExceptRestrictedStatement = @"
         insert into TemporaryOrderAvailableProducts(
            OrderInternalId,
            ProductInternalId)
         select 
            @insertTmpOrderInternalId,
            AvailableProduct.PRD_ID 
         from Product as AvailableProduct
            join ProductST 
              on ProductST.PRD_ID = AvailableProduct.PRD_ID 
             and ProductST.ST_ID = @SalesTeamInternalId 
            left outer join RestrictedProducts
              on RestrictedProducts.CustomerId = @CustomerInternalId
             and RestrictedProducts.SalesTeamId = @SalesTeamInternalId
             and RestrictedProducts.ProductId = AvailableProduct.PRD_ID
         where ((AvailableProduct.PRD_Flags & @flagCompetetive) = 0)
             " + ExcludingProductMacro + @"
           and (   (   (AvailableProduct.PRD_ComboProduct = 0) 
                    or (AvailableProduct.PRD_ValidTill is NULL))
                or 
                   (date(AvailableProduct.PRD_ValidTill) >= date(@validDeliveryDate)))
           and (   (   (AvailableProduct.PRD_ComboProduct = 0) 
                    or (AvailableProduct.PRD_ValidFrom is NULL))
                or 
                   (date(AvailableProduct.PRD_ValidFrom) <= date(@validDeliveryDate)))   
           and RestrictedProducts.ProductId is null
           and exists (select ProdPackU.PPU_ID
                         from ProdPackU
                        where ProdPackU.PRD_ID = AvailableProduct.PRD_ID )
           and exists (" + MacroAvailableOrderItemTypesStatement + @")";

        private const string InsertAvailableProductsFromProductGroupStatement = @"
         insert into TemporaryOrderAvailableProducts(
            OrderInternalId,
            ProductInternalId)
         select 
            @insertTmpOrderInternalId,
            AvailableProduct.PRD_ID
         from Product as AvailableProduct
              join ProductST 
                on ProductST.PRD_ID = AvailableProduct.PRD_ID 
               and ProductST.ST_ID = @SalesTeamInternalId
         where ((AvailableProduct.PRD_Flags & @flagCompetetive) = 0)
               " + ExcludingProductMacro + @"
           and AvailableProduct.PRD_ID  in (select ProdGroup.PRD_ID
                                                        from ProdGroup 
                                                        join GroupDefinition
                                                          on GroupDefinition.GRP_ID = ProdGroup.GRP_ID
                                                        join GroupDefinitionST
                                                          on GroupDefinitionST.GRP_ID = GroupDefinition.GRP_ID
                                                         and GroupDefinitionST.ST_ID = @SalesTeamInternalId
                                                        where ProdGroup.GRP_ID = @grpId
                                                          and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeBs)) <= date(@currentDateTimeBs) 
                                                          and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeBs)) >= date(@currentDateTimeBs))
           and (   (   (AvailableProduct.PRD_ComboProduct = 0) 
                    or (AvailableProduct.PRD_ValidTill is NULL))
                or 
                   (date(AvailableProduct.PRD_ValidTill) >= date(@validDeliveryDate)))
           and (   (   (AvailableProduct.PRD_ComboProduct = 0) 
                    or (AvailableProduct.PRD_ValidFrom is NULL))
                or 
                   (date(AvailableProduct.PRD_ValidFrom) <= date(@validDeliveryDate)))   
           and exists (select ProdPackU.PPU_ID
                         from ProdPackU
                        where ProdPackU.PRD_ID = AvailableProduct.PRD_ID )
           and exists (" + MacroAvailableOrderItemTypesStatement + @")";

        /// <summary>
        /// Takes candidates from %CUSTOM_SQL_STATEMENT%, which sits inside in (...) and must be
        /// replaced with a select or list of product ids.
        /// </summary>
        private const string InsertAvailableProductsStatement = @"
         insert into TemporaryOrderAvailableProducts(
            OrderInternalId,
            ProductInternalId)
         select 
            @insertTmpOrderInternalId,
            AvailableProduct.PRD_ID 
         from Product as AvailableProduct
            join ProductST 
              on ProductST.PRD_ID = AvailableProduct.PRD_ID 
             and ProductST.ST_ID = @SalesTeamInternalId 
         where ((AvailableProduct.PRD_Flags & @flagCompetetive) = 0)
             " + ExcludingProductMacro + @"
           and (   (   (AvailableProduct.PRD_ComboProduct = 0) 
                    or (AvailableProduct.PRD_ValidTill is NULL))
                or 
                   (date(AvailableProduct.PRD_ValidTill) >= date(@validDeliveryDate)))
           and (   (   (AvailableProduct.PRD_ComboProduct = 0) 
                    or (AvailableProduct.PRD_ValidFrom is NULL))
                or 
                   (date(AvailableProduct.PRD_ValidFrom) <= date(@validDeliveryDate)))   
           and AvailableProduct.PRD_ID in (%CUSTOM_SQL_STATEMENT%)
           and exists (select ProdPackU.PPU_ID
                         from ProdPackU
                        where ProdPackU.PRD_ID = AvailableProduct.PRD_ID )
           and exists (" + MacroAvailableOrderItemTypesStatement + @")";
        
        /// <summary>
        /// Lists the order-item type keys enabled for the sales team, ordered by CL_SeqNo with
        /// missing numbers sorted as 32768, then by key. Example: keys with sequence 2, none and 1
        /// come out as 1, 2, then the unnumbered key.
        /// </summary>
        private const string DefaultAvailableOrderTypeStatement = @"
         select Codelist.CL_KEY as OrderItemTypeInternalId
           from Codelist
          where Codelist.CL_ID = @codelistOrderItemType
            and Exists (select 1 
                          from CodelistST 
                         where CodelistST.CL_ID = Codelist.CL_ID
                           and CodelistST.CL_KEY = Codelist.CL_KEY
                           and CodelistST.ST_ID = @SalesTeamInternalId)
         order by coalesce(Codelist.CL_SeqNo, 32768), Codelist.CL_KEY";

        /// <summary>
        /// Returns the discount description of every item of the order, zero-quantity lines
        /// included, together with item and product ids.
        /// </summary>
        private const string GetDisDescsForOrder = @"
         SELECT OrderItemInternalId, 
                DiscountDesc,
                ProductInternalId  
         FROM TemporaryOrderItem 
         WHERE OrderInternalId = @orderInternalId";

        /// <summary>
        /// Yields one row when the product is on the order's available list and no row otherwise;
        /// the result is tested for presence, not read as a value.
        /// </summary>
        private const string CheckProductIfAvailableStatement = @"
         select 1 
           from TemporaryOrderAvailableProducts 
          where TemporaryOrderAvailableProducts.OrderInternalId = @orderInternalId 
            and TemporaryOrderAvailableProducts.ProductInternalId = @productId";

        /// <summary>
        /// The four statements from here prune a working order after its available list changed.
        /// They remove items whose product left the list, members whose owning item is gone or
        /// unavailable, and manual discounts and parked values whose item no longer exists. The
        /// discount deletes look for the item row, so they only catch removed items when run after
        /// this delete.
        /// </summary>
        private const string DeleteOrderItemNotExistAvailableProductsStatement =
            @"
         delete from TemporaryOrderItem
          where TemporaryOrderItem.OrderInternalId = @orderInternalId 
            and not exists (select 1 
                              from TemporaryOrderAvailableProducts
                             where TemporaryOrderAvailableProducts.OrderInternalId = TemporaryOrderItem.OrderInternalId
                               and TemporaryOrderAvailableProducts.ProductInternalId = TemporaryOrderItem.ProductInternalId)";

        /// <summary>
        /// Tests the owning item's product, not the member's, so a member whose own product is
        /// unavailable stays as long as its combo is available.
        /// </summary>
        private const string
            DeleteOrderItemComboMembersWhereNotExistAvailableProductsStatement = @"
         delete from TemporaryOrderItemComboMember
          where TemporaryOrderItemComboMember.OrderInternalId = @orderInternalId 
            and not exists (select 1 
                              from TemporaryOrderAvailableProducts
                              join TemporaryOrderItem
                                on TemporaryOrderAvailableProducts.OrderInternalId = TemporaryOrderItem.OrderInternalId
                               and TemporaryOrderAvailableProducts.ProductInternalId = TemporaryOrderItem.ProductInternalId
                             where TemporaryOrderItem.OrderInternalId = TemporaryOrderItemComboMember.OrderInternalId
                               and TemporaryOrderItem.OrderItemInternalId = TemporaryOrderItemComboMember.OrderItemInternalId)";

        private const string
            DeleteTemporaryOrderRemovedManualDiscountNotExistAvailableProductsStatement = @"
         delete from TemporaryOrderRemovedManualDiscount
         where OrderInternalId = @orderInternalId
           and not exists (select 1 
                             from TemporaryOrderItem
                            where TemporaryOrderItem.OrderInternalId = TemporaryOrderRemovedManualDiscount.OrderInternalId
                              and TemporaryOrderItem.OrderItemInternalId = TemporaryOrderRemovedManualDiscount.OrderItemInternalId)";
        
        private const string DeleteTemporaryOrderManualDiscountNotExistAvailableProductsStatement = @"
         delete from TemporaryOrderManualDiscount
         where OrderInternalId = @orderInternalId
           and not exists (select 1 
                             from TemporaryOrderItem
                            where TemporaryOrderItem.OrderInternalId = TemporaryOrderManualDiscount.OrderInternalId
                              and TemporaryOrderItem.OrderItemInternalId = TemporaryOrderManualDiscount.OrderItemInternalId)";

        private const string NewAvailableProductsStatement = @"
         select TmpTemporaryAvailableProducts.ProductInternalId
           from TemporaryOrderAvailableProducts as TmpTemporaryAvailableProducts
                left outer join TemporaryOrderAvailableProducts as OriginalTemporaryAvailableProducts
                  on OriginalTemporaryAvailableProducts.OrderInternalId = @originalOrderInternalId
                 and OriginalTemporaryAvailableProducts.ProductInternalId = TmpTemporaryAvailableProducts.ProductInternalId
          where TmpTemporaryAvailableProducts.OrderInternalId = @tmpOrderInternalId
            and OriginalTemporaryAvailableProducts.ProductInternalId is null";

        /// <summary>
        /// Reverse of NewAvailableProductsStatement: for the same lists it gives A.
        /// </summary>
        private const string RemoveAvailableProductsStatement = @"
         select OriginalTemporaryAvailableProducts.ProductInternalId as ProductInternalId
           from TemporaryOrderAvailableProducts as OriginalTemporaryAvailableProducts
                left outer join TemporaryOrderAvailableProducts as TmpTemporaryAvailableProducts
                  on TmpTemporaryAvailableProducts.OrderInternalId = @tmpOrderInternalId
                 and TmpTemporaryAvailableProducts.ProductInternalId = OriginalTemporaryAvailableProducts.ProductInternalId
          where OriginalTemporaryAvailableProducts.OrderInternalId = @originalOrderInternalId
            and TmpTemporaryAvailableProducts.ProductInternalId is null";

        /// <summary>
        /// Lists products ordered with a positive quantity on the original order that the new list
        /// lacks, for example A when A has quantity 2. A product on two lines appears twice.
        /// </summary>
        private const string RemoveOrderedProductsStatement = @"
         select TemporaryOrderItem.ProductInternalId
           from TemporaryOrderItem
                left outer join TemporaryOrderAvailableProducts 
                  on TemporaryOrderAvailableProducts.OrderInternalId = @tmpOrderInternalId
                 and TemporaryOrderAvailableProducts.ProductInternalId = TemporaryOrderItem.ProductInternalId
          where TemporaryOrderItem.OrderInternalId = @originalOrderInternalId
            and TemporaryOrderItem.Quantity > 0
            and TemporaryOrderAvailableProducts.ProductInternalId is null";

        /// <summary>
        /// Moves the whole available list from the old id to the new one. Rows already under the
        /// new id stay, so the two sets merge unless DeleteAvailableProductsStatement cleared the
        /// new id first.
        /// </summary>
        private const string UpdateOrderIdTemporaryAvailableProductsStatement = @"
         update TemporaryOrderAvailableProducts
            set OrderInternalId = @newOrderInternalId   
          where OrderInternalId = @oldOrderInternalId";

        /// <summary>
        /// Adds a schedule entry without looking for an entry on the same date; the update and
        /// delete below address entries by item and date.
        /// </summary>
        private const string InsertNewOrderItemDeliveryScheduleStatement = @"
         insert into TemporaryOrderItemDeliverySchedule(
            OrderInternalId, 
            OrderItemInternalId,
            DeliveryDate,  
            Quantity)
        values ( 
            @orderInternalId,
            @orderItemId,
            @deliveryDate,
            @quantity)";

        /// <summary>
        /// Matches DeliveryDate by plain equality, unlike the date(...) comparisons elsewhere, so
        /// the parameter must equal the stored value exactly.
        /// </summary>
        private const string UpdateOrderItemDeliveryScheduleQuantityStatement = @"
         update TemporaryOrderItemDeliverySchedule set 
            Quantity = @quantity
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @orderItemId
           and DeliveryDate = @deliveryDate";

        /// <summary>
        /// Removes one dated entry, matched exactly as in the update above.
        /// </summary>
        private const string DeleteOrderItemDeliveryScheduleStatement = @"
         delete from TemporaryOrderItemDeliverySchedule
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @orderItemId
           and DeliveryDate = @deliveryDate";

        /// <summary>
        /// Removes every schedule entry of one item.
        /// </summary>
        private const string DeleteOrderItemAllDeliveryScheduleStatement = @"
         delete from TemporaryOrderItemDeliverySchedule
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @orderItemId";

        private const string CountOfTemporaryOrderItemsExceedingMaxAllowedValueStatement =
            @"
        select *
          from TemporaryOrderItem
         where TemporaryOrderItem.OrderInternalId = @orderInternalId
           and TemporaryOrderItem.TotalValueWithoutVAT > @maxAllowedValue";

        private const string SelectOrderRowInternalIdStatement = @"
         select TemporaryOrderItem.OrderItemInternalId
           from TemporaryOrderItem
          where TemporaryOrderItem.OrderInternalId = @orderInternalId
            and TemporaryOrderItem.OrderItemType = @ordrType
            and TemporaryOrderItem.ProductInternalId = @prdId";

        /// <summary>
        /// Overwrites the item type of one item.
        /// </summary>
        private const string UpdateOrderItemTypeStatement = @"
         update TemporaryOrderItem set 
            OrderItemType = @typeId
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @orderItemInternalId";

        /// <summary>
        /// Inserts inventory under an id chosen by the caller. An id not found in CustomerInventory
        /// makes the row count as new (GenerateTabId 1) in
        /// TemporaryOrderCustomProductInventoryStatement.
        /// </summary>
        private const string InsertOrderCustomerProductInventoryStatement = @"
         insert into TemporaryOrderCustomerInventory(
            CustomerInventoryInternalId,
            OrderInternalId, 
            CustomerInternalId,
            ProductInternalId,  
            Quantity,
            UnitName,
            UnitQuantity)
         values(
            @customerOrderProductInventoryInternalId,
            @orderInternalId, 
            @customerInternalId,
            @productInternalId, 
            @quantity,
            @unitName,
            @unitQuantity)";

        /// <summary>
        /// Addressed by inventory id alone, without the order id, so the id must be unique across
        /// working orders for this to touch a single row.
        /// </summary>
        private const string UpdateOrderCustomerProductInventoryStatement = @"
         update TemporaryOrderCustomerInventory
            set Quantity = @quantity, 
                UnitName = @unitName,
                UnitQuantity = @unitQuantity
          where CustomerInventoryInternalId = @customerOrderProductInventoryInternalId";

        /// <summary>
        /// Removes the inventory row by id alone, like the update above.
        /// </summary>
        private const string DeleteOrderCustomerProductInventoryStatement = @"
         delete from TemporaryOrderCustomerInventory
          where CustomerInventoryInternalId = @customerOrderProductInventoryInternalId";

        /// <summary>
        /// Reads the order's inventory rows, skipping any with a null quantity, unit name or unit
        /// quantity. GenerateTabId is 0 when the id exists in CustomerInventory and 1 when it does
        /// not.
        /// </summary>
        private const string TemporaryOrderCustomProductInventoryStatement = @"
         select
            TemporaryOrderCustomerInventory.CustomerInventoryInternalId as CustomerInventoryInternalId, 
            TemporaryOrderCustomerInventory.OrderInternalId as OrderInternalId,
            TemporaryOrderCustomerInventory.CustomerInternalId as CustomerInternalId,  
            TemporaryOrderCustomerInventory.ProductInternalId as ProductInternalId, 
            TemporaryOrderCustomerInventory.Quantity as Quantity, 
            TemporaryOrderCustomerInventory.UnitName as UnitName,
            TemporaryOrderCustomerInventory.UnitQuantity as UnitQuantity,
            case when (CustomerInventory.CI_ID is not null)
                 then 0
                 else 1
             end as GenerateTabId
         from TemporaryOrderCustomerInventory
            left outer join CustomerInventory
                    on CustomerInventory.CI_ID = TemporaryOrderCustomerInventory.CustomerInventoryInternalId
        where TemporaryOrderCustomerInventory.OrderInternalId = @orderInternalId
          and TemporaryOrderCustomerInventory.Quantity is not null
          and TemporaryOrderCustomerInventory.UnitName is not null
          and TemporaryOrderCustomerInventory.UnitQuantity is not null";

        /// <summary>
        /// Returns a row when any working order holds this inventory id, since the order id is not
        /// part of the test.
        /// </summary>
        private const string CheckOrderCustomerProductInventoryStatement = @"
         select 1 from TemporaryOrderCustomerInventory
          where CustomerInventoryInternalId = @customerOrderProductInventoryInternalId";

        #endregion
    }
}
