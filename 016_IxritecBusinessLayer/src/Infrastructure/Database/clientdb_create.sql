-- Client database: one table per table the business and application layers read or write (plainest form, no data).
CREATE TABLE "CodeList" (
  "CL_Color" nvarchar,
  "CL_Flags" integer,
  "CL_ID" integer,
  "CL_KEY" integer,
  "CL_LParam" integer,
  "CL_LReserved" integer,
  "CL_NParam" decimal,
  "CL_NReserved" decimal,
  "CL_SeqNo" integer,
  "CL_TParam" nvarchar,
  "CL_TReserved" nvarchar,
  "CL_Other" nvarchar,
  PRIMARY KEY ("CL_ID", "CL_KEY")
)
;
CREATE TABLE "TemporaryMonitoringAnswerRows" (
  "answer" nvarchar,
  "automaticanswer" nvarchar,
  "facingorientations" nvarchar,
  "guid" uniqueidentifier,
  "haserrors" integer,
  "haswarnings" integer,
  "photocreatedat" datetime,
  "photouploaded" integer,
  "productid" integer,
  "questionid" integer,
  "targetdescription" nvarchar,
  "targetvalue" integer,
  "useractionid" integer
)
;
CREATE TABLE "ProdCat" (
  "PRC_ID" integer PRIMARY KEY,
  "PRC_IDPath" nvarchar,
  "PRC_NAME" nvarchar,
  "PRC_Super_ID" integer,
  "PRC_SeqNo" integer
)
;
CREATE TABLE "Product" (
  "PRC_ID" integer,
  "PRD_CL1" integer,
  "PRD_CL10" integer,
  "PRD_CL11" integer,
  "PRD_CL12" integer,
  "PRD_CL2" integer,
  "PRD_CL3" integer,
  "PRD_CL4" integer,
  "PRD_CL5" integer,
  "PRD_CL6" integer,
  "PRD_CL7" integer,
  "PRD_CL8" integer,
  "PRD_CL9" integer,
  "PRD_ComboProduct" integer,
  "PRD_DefaultPackagingUnit" nvarchar,
  "PRD_EUClass" nvarchar,
  "PRD_FacingWidth" decimal,
  "PRD_Flags" integer,
  "PRD_ID" integer PRIMARY KEY,
  "PRD_LongName" nvarchar,
  "PRD_MinimalPackagingUnit" nvarchar,
  "PRD_Name" nvarchar,
  "PRD_PRICE" decimal,
  "PRD_Price2" decimal,
  "PRD_REALID" nvarchar,
  "PRD_TradeAssetType" integer,
  "PRD_ValidFrom" datetime,
  "PRD_ValidTill" datetime,
  "PRD_VAT" integer,
  "PRD_SeqNo" integer,
  "PRD_CL" nvarchar,
  "PRD_LReserved2" integer,
  "PRD_PLU" nvarchar,
  "PRD_NReserved" decimal,
  "PRD_TReserved" nvarchar,
  "PRD_TReserved2" nvarchar,
  "PRD_LReserved" integer,
  "PRD_NReserved2" decimal,
  "PRD_Returnable" integer,
  "PRD_ReportingUnit" nvarchar,
  "PRD_BarcodeDefault" nvarchar,
  "PRD_FacingDepth" decimal,
  "PRD_FacingHeight" decimal,
  "PRD_Image_StorageFileName" nvarchar,
  "PRD_NOTE" nvarchar
)
;
CREATE TABLE "CustomerST" (
  "CST_CL1" integer,
  "CST_CL10" integer,
  "CST_CL11" integer,
  "CST_CL12" integer,
  "CST_CL2" integer,
  "CST_CL3" integer,
  "CST_CL4" integer,
  "CST_CL5" integer,
  "CST_CL6" integer,
  "CST_CL7" integer,
  "CST_CL8" integer,
  "CST_CL9" integer,
  "CST_CustomerHQ" integer,
  "CST_DocumentPONumberIsMandatory" integer,
  "CST_DocumentSignatureIsMandatory" integer,
  "CST_FLAGS" integer,
  "CST_Frequency" integer,
  "CST_HardListing" integer,
  "CST_IDPath" nvarchar,
  "CST_LimOrdSum" decimal,
  "CST_LReserved" integer,
  "CST_LReserved2" integer,
  "CST_MinOrdSum" decimal,
  "CST_Note" nvarchar,
  "CST_NoteRO" nvarchar,
  "CST_NReserved" decimal,
  "CST_NReserved2" decimal,
  "CST_TReserved" nvarchar,
  "CST_TReserved2" nvarchar,
  "CUS_ID" integer,
  "HIE_ID_AssortmentBanner" integer,
  "HIN_ID_AssortmentBanner" integer,
  "PL_ID" integer,
  "PL_IDDIST" integer,
  "PT_ID" integer,
  "ST_ID" integer,
  PRIMARY KEY ("CUS_ID", "ST_ID")
)
;
CREATE TABLE "MonitoringDefRow" (
  "CL_ID" integer,
  "MTD_ID" integer,
  "MTDR_AnsType" integer,
  "MTDR_AnswerByScanner" integer,
  "MTDR_CL1" integer,
  "MTDR_CL2" integer,
  "MTDR_CL3" integer,
  "MTDR_CL4" integer,
  "MTDR_CL5" integer,
  "MTDR_CL6" integer,
  "MTDR_Condition" nvarchar,
  "MTDR_Flags" integer,
  "MTDR_ID" integer,
  "MTDR_InitParam" nvarchar,
  "MTDR_InitType" integer,
  "MTDR_LReserved" integer,
  "MTDR_Name" nvarchar,
  "MTDR_Note" nvarchar,
  "MTDR_NReserved" decimal,
  "MTDR_OCRPosition" integer,
  "MTDR_RealID" nvarchar,
  "MTDR_RelatedQuestion" integer,
  "MTDR_SeqNo" integer,
  "MTDR_StopAnswer" nvarchar,
  "MTDR_SuperID" integer,
  "MTDR_TReserved" nvarchar,
  "MTDR_Validations" nvarchar,
  "MTDR_InitType2" nvarchar,
  PRIMARY KEY ("MTD_ID", "MTDR_ID")
)
;
CREATE TABLE "Territory" (
  "ST_ID" integer,
  "TER_ID" integer PRIMARY KEY,
  "TER_IDPath" nvarchar,
  "TER_NAME" nvarchar,
  "TER_Super_ID" integer
)
;
CREATE TABLE "ProdPackU" (
  "PPU_Depth" decimal,
  "PPU_GWeight" decimal,
  "PPU_Height" decimal,
  "PPU_ID" integer,
  "PPU_Name" nvarchar,
  "PPU_NWeight" decimal,
  "PPU_Qty" decimal,
  "PPU_Volume" decimal,
  "PPU_Width" decimal,
  "PRD_ID" integer,
  PRIMARY KEY ("PRD_ID", "PPU_ID")
)
;
CREATE TABLE "GroupDefinition" (
  "GRP_From" datetime,
  "GRP_ID" integer PRIMARY KEY,
  "GRP_INTTYPE" integer,
  "GRP_Till" datetime
)
;
CREATE TABLE "TemporaryMonitoringAvailableProducts" (
  "brandidpath" nvarchar,
  "categoryidpath" nvarchar,
  "guid" uniqueidentifier,
  "initializedproduct" integer,
  "inproductlist" integer,
  "productid" integer
)
;
CREATE TABLE "TemporaryOrderItem" (
  "campaigninternalid" integer,
  "campaignitemtype" nvarchar,
  "codelist1" integer,
  "codelist2" integer,
  "codelist3" integer,
  "codelist4" integer,
  "codelist5" integer,
  "codelist6" integer,
  "discountdesc" nvarchar,
  "eachesperuom" decimal,
  "initialvaluewithoutvat" decimal,
  "note" nvarchar,
  "orderinternalid" integer,
  "orderiteminternalid" integer,
  "orderitemtype" integer,
  "priceofeach" decimal,
  "productinternalid" integer,
  "quantity" decimal,
  "reasoncodelistid" integer,
  "reasoncodelistkey" integer,
  "reserveddecimal" decimal,
  "reservedinteger" integer,
  "reservedtext" nvarchar,
  "sequencenumber" integer,
  "subtotal1" decimal,
  "subtotal2" decimal,
  "subtotal3" decimal,
  "subtotal4" decimal,
  "subtotal5" decimal,
  "totalvaluewithoutdiscountsandvat" decimal,
  "totalvaluewithoutvat" decimal,
  "uom" nvarchar,
  "uomvolume" decimal,
  "uomweight" decimal,
  "vat2rate" decimal,
  "vat2value" decimal,
  "vat3rate" decimal,
  "vat3value" decimal,
  "vatrate" decimal,
  "vatvalue" decimal
)
;
CREATE TABLE "OrderRow" (
  "BudgetTerritory_BUD_ID" integer,
  "BudgetTerritory_TER_ID" integer,
  "MA_ID" integer,
  "ORD_TID" integer,
  "orderinternalid" integer,
  "ORDR_CampaignProduct" integer,
  "ORDR_CL1" integer,
  "ORDR_CL2" integer,
  "ORDR_CL3" integer,
  "ORDR_CL4" integer,
  "ORDR_CL5" integer,
  "ORDR_CL6" integer,
  "ORDR_DisDesc" nvarchar,
  "ORDR_EUClass" nvarchar,
  "ORDR_Flags" integer,
  "ORDR_ID" integer,
  "ORDR_IntType" integer,
  "ORDR_LReserved" integer,
  "ORDR_MarkActName" nvarchar,
  "ORDR_Note" nvarchar,
  "ORDR_NReserved" decimal,
  "ORDR_Photo_StorageFileName" nvarchar,
  "ORDR_ProductLongName" nvarchar,
  "ORDR_ProductName" nvarchar,
  "ORDR_Qty" decimal,
  "ORDR_SeqNo" integer,
  "ORDR_ShippingCarrier" nvarchar,
  "ORDR_Subtotal1" decimal,
  "ORDR_Subtotal2" decimal,
  "ORDR_Subtotal3" decimal,
  "ORDR_Subtotal4" decimal,
  "ORDR_Subtotal5" decimal,
  "ORDR_TaxP" decimal,
  "ORDR_TaxP2" decimal,
  "ORDR_TaxP3" decimal,
  "ORDR_TaxS" decimal,
  "ORDR_TaxS2" decimal,
  "ORDR_TaxS3" decimal,
  "ORDR_Total" decimal,
  "ORDR_TotalR" decimal,
  "ORDR_TrackingCode" nvarchar,
  "ORDR_TrackingLink" nvarchar,
  "ORDR_TReserved" nvarchar,
  "ORDR_Type" integer,
  "ORDR_Unit" nvarchar,
  "ORDR_UnitPrice" decimal,
  "ORDR_UnitQTY" integer,
  "ORDR_Volume" decimal,
  "ORDR_Weight" integer,
  "PRD_ID" integer,
  "ORCM_ProductName" nvarchar,
  "ORCM_ProductLongName" nvarchar,
  "ORCM_ID" integer,
  PRIMARY KEY ("ORD_TID", "ORDR_ID")
)
;
CREATE TABLE "Order_tab" (
  "APP_ID" integer,
  "CUS_ID" integer,
  "DST_ID" integer,
  "GRP_IDCus" integer,
  "GRP_IDUsr" integer,
  "ORD_BillTo_ID" integer,
  "ORD_CL1" integer,
  "ORD_CL2" integer,
  "ORD_CL3" integer,
  "ORD_CL4" integer,
  "ORD_CL5" integer,
  "ORD_CL6" integer,
  "ORD_CompensationID" nvarchar,
  "ORD_CostCenter" integer,
  "ORD_Delivery" nvarchar,
  "ORD_DeliveryDate" datetime,
  "ORD_DeliveryRoute" nvarchar,
  "ORD_ExternalyPriced" integer,
  "ORD_Flags" integer,
  "ORD_IntType" integer,
  "ORD_InvoiceID" nvarchar,
  "ORD_LastChange" datetime,
  "ORD_MarkedForSettlement" integer,
  "ORD_OrderID" nvarchar,
  "ORD_Payer_ID" integer,
  "ORD_Printed" integer,
  "ORD_RealID" nvarchar,
  "ORD_RoundSum" decimal,
  "ORD_ShipTo_ID" integer,
  "ORD_Status" nvarchar,
  "ORD_StornoID" nvarchar,
  "ORD_TemplateInternalID" integer,
  "ORD_TemplateName" nvarchar,
  "ORD_TID" integer PRIMARY KEY,
  "ORD_Total" decimal,
  "ORD_TotalD" decimal,
  "ORD_TotalR" decimal,
  "ORD_TotalVolume" decimal,
  "ORD_TotalWeight" decimal,
  "ORD_Type" integer,
  "ORD_ValidFrom" datetime,
  "ORD_ValidTill" datetime,
  "PT_ID" integer,
  "ROU_ID" integer,
  "ST_ID" integer,
  "TRIP_ID" integer,
  "USR_ID" integer,
  "GRP_IDRoute" integer
)
;
CREATE TABLE "HierarchyNode" (
  "GRP_IDCus" integer,
  "HIE_ID" integer,
  "HIN_CustomerHQ" integer,
  "HIN_FLAGS" integer,
  "HIN_ID" integer PRIMARY KEY,
  "HIN_IDPath" nvarchar,
  "HIN_LReserved" integer,
  "HIN_LReserved2" integer,
  "HIN_Name" nvarchar,
  "HIN_Note" nvarchar,
  "HIN_NReserved" decimal,
  "HIN_NReserved2" decimal,
  "HIN_REALID" nvarchar,
  "HIN_SuperID" integer,
  "HIN_TReserved" nvarchar,
  "HIN_TReserved2" nvarchar,
  "HIN_VALIDFROM" datetime,
  "HIN_VALIDTILL" datetime,
  "HIN_SeqNo" integer
)
;
CREATE TABLE "BookingSheetOrderRow" (
  "BSOH_ID" integer,
  "BSOR_CL1" integer,
  "BSOR_CL2" integer,
  "BSOR_CL3" integer,
  "BSOR_CL4" integer,
  "BSOR_CL5" integer,
  "BSOR_CL6" integer,
  "BSOR_FinalDiscountValue" decimal,
  "BSOR_FinalQty" decimal,
  "BSOR_FinalTotal" decimal,
  "BSOR_LReserved" integer,
  "BSOR_LReserved2" integer,
  "BSOR_NReserved" decimal,
  "BSOR_NReserved2" decimal,
  "BSOR_PackagingUnit" nvarchar,
  "BSOR_Paid" datetime,
  "BSOR_ProductLongName" nvarchar,
  "BSOR_ProductName" nvarchar,
  "BSOR_SuggestedDiscountValue" decimal,
  "BSOR_SuggestedQty" decimal,
  "BSOR_SuggestedTotal" decimal,
  "BSOR_TReserved" nvarchar,
  "BSOR_TReserved2" nvarchar,
  "BSOR_UnitPrice" decimal,
  "BSPG_ID" integer,
  "PRD_ID" integer,
  PRIMARY KEY ("BSOH_ID", "BSPG_ID", "PRD_ID")
)
;
CREATE TABLE "CusTerr" (
  "CTR_From" datetime,
  "CTR_Till" datetime,
  "CUS_ID" integer,
  "TER_ID" integer
)
;
CREATE TABLE "MonitoringAns" (
  "AD_ID" integer,
  "APP_ID" integer,
  "CON_ID" integer,
  "CUS_ID" integer,
  "MTA_AnsweredByUser" integer,
  "MTA_DateTime" datetime,
  "MTA_DigitallyProcessed" nvarchar,
  "MTA_Flags" integer,
  "MTA_ID" integer PRIMARY KEY,
  "MTD_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "Order_tabLog" (
  "ORD_TID" integer,
  "ORDL_Date" datetime,
  "ORDL_Flags" integer,
  "ORDL_GUID" uniqueidentifier,
  "ORDL_LReserved" integer,
  "ORDL_NReserved" decimal,
  "ORDL_Photo_StorageFileName" nvarchar,
  "ORDL_Reason" nvarchar,
  "ORDL_Signature" nvarchar,
  "ORDL_SignatureText" nvarchar,
  "ORDL_Status" integer,
  "ORDL_TReserved" nvarchar
)
;
CREATE TABLE "MonitoringAnsRow" (
  "MTA_ID" integer,
  "MTAR_Answer" nvarchar,
  "MTAR_AutomaticAnswer" nvarchar,
  "MTAR_Flags" integer,
  "MTAR_Note" nvarchar,
  "MTAR_PhotoCreatedAt" datetime,
  "MTAR_PhotoUploaded" integer,
  "MTAR_StorageFileName" nvarchar,
  "MTAR_TargetDescription" nvarchar,
  "MTAR_TargetValue" decimal,
  "MTAR_UserAction" nvarchar,
  "MTDR_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "TemporaryMonitoringAnswerProductCategoryRows" (
  "answer" nvarchar,
  "automaticanswer" nvarchar,
  "guid" uniqueidentifier,
  "haserrors" integer,
  "haswarnings" integer,
  "productcategoryid" integer,
  "questionid" integer,
  "targetdescription" nvarchar,
  "targetvalue" integer,
  "useractionid" integer
)
;
CREATE TABLE "UserPrimaryTerritoriesView" (
  "TER_ID" integer,
  "TER_IDPath" nvarchar,
  "USR_ID" integer
)
;
CREATE TABLE "CusGroup" (
  "CUS_ID" integer,
  "GRP_ID" integer
)
;
CREATE TABLE "Customer" (
  "CUS_Account" nvarchar,
  "CUS_CL1" integer,
  "CUS_CL10" integer,
  "CUS_CL11" integer,
  "CUS_CL12" integer,
  "CUS_CL2" integer,
  "CUS_CL3" integer,
  "CUS_CL4" integer,
  "CUS_CL5" integer,
  "CUS_CL6" integer,
  "CUS_CL7" integer,
  "CUS_CL8" integer,
  "CUS_CL9" integer,
  "CUS_Credit" decimal,
  "CUS_Crlimit" decimal,
  "CUS_DefaultDistributor" integer,
  "CUS_Distrib" integer,
  "CUS_Email" nvarchar,
  "CUS_EuRegCode" nvarchar,
  "CUS_Fax" nvarchar,
  "CUS_Flags" integer,
  "CUS_IBAN" nvarchar,
  "CUS_ID" integer PRIMARY KEY,
  "CUS_ILN" integer,
  "CUS_INTTYPE" integer,
  "CUS_Lat" float,
  "CUS_Long" float,
  "CUS_LReserved" integer,
  "CUS_LReserved2" integer,
  "CUS_Mobile" nvarchar,
  "CUS_Name" nvarchar,
  "CUS_Name2" nvarchar,
  "CUS_Name3" nvarchar,
  "CUS_Name4" nvarchar,
  "CUS_Note" nvarchar,
  "CUS_NReserved" decimal,
  "CUS_NReserved2" decimal,
  "CUS_PaymentLimit" decimal,
  "CUS_Phone" nvarchar,
  "CUS_REALID" nvarchar,
  "CUS_RegCode" nvarchar,
  "CUS_SafetyRadius" decimal,
  "CUS_TReserved" nvarchar,
  "CUS_TReserved2" nvarchar,
  "CUS_VAT" decimal,
  "CUS_VAT2" decimal,
  "CUS_VAT3" decimal,
  "CUS_VATCode" nvarchar,
  "CUS_WWW" nvarchar,
  "PL_ID" integer,
  "PL_IDDIST" integer,
  "CUS_City" nvarchar,
  "CUS_ZIP" nvarchar
)
;
CREATE TABLE "User_TabST" (
  "ST_ID" integer,
  "USR_ID" integer,
  "UST_SEQNO" integer
)
;
CREATE TABLE "TerritoryUserSecondary" (
  "TER_ID" integer,
  "TUS_From" datetime,
  "TUS_Till" datetime,
  "USR_ID" integer
)
;
CREATE TABLE "BookingSheetProductAssignment" (
  "BSPA_CL1" integer,
  "BSPA_CL2" integer,
  "BSPA_CL3" integer,
  "BSPA_CL4" integer,
  "BSPA_CL5" integer,
  "BSPA_CL6" integer,
  "BSPA_LReserved" integer,
  "BSPA_LReserved2" integer,
  "BSPA_NReserved" decimal,
  "BSPA_NReserved2" decimal,
  "BSPA_PackagingUnit" nvarchar,
  "BSPA_SeqNo" integer,
  "BSPA_TReserved" nvarchar,
  "BSPA_TReserved2" nvarchar,
  "BSPG_ID" integer,
  "BUD_ID" integer,
  "MA_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "Hierarchy" (
  "HIE_ID" integer PRIMARY KEY,
  "HIE_IntType" integer,
  "ST_ID" integer
)
;
CREATE TABLE "Commitment" (
  "BookingSheetOrder_BSOH_ID" integer,
  "BookingSheetOrder_BSPG_ID" integer,
  "BookingSheetOrder_PRD_ID" integer,
  "BUD_ID" integer,
  "COM_CommitedAt" datetime,
  "COM_CommitedBy" integer,
  "COM_CommitmentAmount" decimal,
  "COM_ID" integer PRIMARY KEY,
  "COM_Note" nvarchar,
  "COM_SettledAt" datetime,
  "COM_SettledBy" integer,
  "COM_SettlementAmount" decimal,
  "COM_SettlementReceipt_StorageFileName" nvarchar,
  "COM_Status" integer,
  "Compensation_ORD_TID" integer,
  "Compensation_ORDR_ID" integer,
  "CUS_ID" integer,
  "Order_ORD_TID" integer,
  "TER_ID" integer
)
;
CREATE TABLE "TemporaryOrder" (
  "billtointernalid" integer,
  "codelist1" integer,
  "codelist2" integer,
  "codelist3" integer,
  "codelist4" integer,
  "codelist5" integer,
  "codelist6" integer,
  "customerinternalid" integer,
  "customersignature" blob,
  "customersignaturetext" nvarchar,
  "deliverydate" datetime,
  "deliveryremark" nvarchar,
  "identifier" nvarchar,
  "note" nvarchar,
  "orderinternalid" integer,
  "ordernumber" nvarchar,
  "orderstatus" integer,
  "ordertype" integer,
  "payerinternalid" integer,
  "paymentterminternalid" integer,
  "ponumber" nvarchar,
  "reserveddecimal" decimal,
  "reservedinteger" integer,
  "reservedtext" nvarchar,
  "roundtotalvalue" decimal,
  "salesteaminternalid" integer,
  "shiptointernalid" integer,
  "templateinternalid" integer,
  "totalvalue" decimal,
  "totalvaluewithoutdiscountsandvat" decimal,
  "totalvaluewithoutvat" decimal,
  "totalvolume" decimal,
  "totalweight" decimal,
  "wholesalerinternalid" integer
)
;
CREATE TABLE "Prod2Hierarchy" (
  "HIE_ID" integer,
  "HIN_ID" integer,
  "p2h_seqno" integer,
  "p2h_validfrom" datetime,
  "p2h_validtill" datetime,
  "PRD_ID" integer
)
;
CREATE TABLE "MonitoringDef" (
  "GRP_IDCus" integer,
  "GRP_IDPrd" integer,
  "HIE_ID" integer,
  "HIN_ID" integer,
  "MA_ID" integer,
  "MTD_CL1" integer,
  "MTD_CL2" integer,
  "MTD_CL3" integer,
  "MTD_CL4" integer,
  "MTD_CL5" integer,
  "MTD_CL6" integer,
  "MTD_CostCenter" integer,
  "MTD_DigitalMerchandising" integer,
  "MTD_DisabledMessage" nvarchar,
  "MTD_Enabled" integer,
  "MTD_Flags" integer,
  "MTD_FROM" datetime,
  "MTD_HIDDENINLIST" integer,
  "MTD_ID" integer PRIMARY KEY,
  "MTD_LReserved" integer,
  "MTD_Mandatory" integer,
  "MTD_Name" nvarchar,
  "MTD_Note" nvarchar,
  "MTD_NReserved" decimal,
  "MTD_RealID" nvarchar,
  "MTD_SLAPriority" nvarchar,
  "MTD_TILL" datetime,
  "MTD_TReserved" nvarchar,
  "ST_ID" integer,
  "MTD_AvailableAt" nvarchar,
  "ROU_ID" integer,
  "GRP_IDRoute" integer,
  "MTD_AssignableOnFE" integer
)
;
CREATE TABLE "TemporaryCompensationItem" (
  "budgetinternalid" integer,
  "budgetterritoryinternalid" integer,
  "codelist1" integer,
  "codelist2" integer,
  "codelist3" integer,
  "codelist4" integer,
  "codelist5" integer,
  "codelist6" integer,
  "compensationinternalid" integer,
  "compensationiteminternalid" integer,
  "compensationitemtype" integer,
  "eachesperuom" decimal,
  "note" nvarchar,
  "photoname" nvarchar,
  "priceofeach" decimal,
  "productinternalid" integer,
  "quantity" decimal,
  "reasontype" integer,
  "reserveddecimal" decimal,
  "reservedinteger" integer,
  "reservedtext" nvarchar,
  "sequencenumber" integer,
  "totalvaluewithoutvat" decimal,
  "uom" nvarchar,
  "uomvolume" decimal,
  "uomweight" decimal,
  "vat2rate" decimal,
  "vat2value" decimal,
  "vat3rate" decimal,
  "vat3value" decimal,
  "vatrate" decimal,
  "vatvalue" decimal
)
;
CREATE TABLE "VatLevel" (
  "CUS_VAT" decimal,
  "CUS_VAT2" decimal,
  "CUS_VAT3" decimal,
  "PRD_VAT" integer,
  "VT_ID" integer,
  "VT_ValidFrom" datetime,
  "VT_ValidTill" datetime,
  "VT_Value" decimal
)
;
CREATE TABLE "TemporaryMonitoringAnswerProductBrandRows" (
  "answer" nvarchar,
  "automaticanswer" nvarchar,
  "guid" uniqueidentifier,
  "haserrors" integer,
  "haswarnings" integer,
  "productbrandhierarchyid" integer,
  "productbrandid" integer,
  "questionid" integer
)
;
CREATE TABLE "ProductST" (
  "PRD_ID" integer,
  "PST_CL1" integer,
  "PST_CL10" integer,
  "PST_CL11" integer,
  "PST_CL12" integer,
  "PST_CL2" integer,
  "PST_CL3" integer,
  "PST_CL4" integer,
  "PST_CL5" integer,
  "PST_CL6" integer,
  "PST_CL7" integer,
  "PST_CL8" integer,
  "PST_CL9" integer,
  "PST_Flags" integer,
  "ST_ID" integer,
  "PST_ReferenceProduct" integer,
  "PST_Note" nvarchar,
  "PST_TReserved" nvarchar,
  "PST_TReserved2" nvarchar,
  "PST_NReserved" decimal,
  "PST_NReserved2" decimal,
  "PST_LReserved" integer,
  "PST_LReserved2" integer,
  PRIMARY KEY ("PRD_ID", "ST_ID")
)
;
CREATE TABLE "BudgetSpending" (
  "BS_Amount" decimal,
  "BS_ID" integer PRIMARY KEY,
  "BUD_ID" integer,
  "COM_ID" integer,
  "Compensation_ORD_TID" integer,
  "Compensation_ORDR_ID" integer,
  "Order_ORD_TID" integer,
  "PaymentItemBSO_PMT_ID" integer,
  "PaymentItemBSO_PMTI_ID" integer,
  "PaymentItemORD_PMT_ID" integer,
  "PaymentItemORD_PMTI_ID" integer,
  "TER_ID" integer,
  "UC_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "TemporaryMonitoringAnswer" (
  "activityid" integer,
  "customerid" integer,
  "guid" uniqueidentifier,
  "monitoringanswerid" integer,
  "monitoringid" integer
)
;
CREATE TABLE "Assortment" (
  "ASS_ID" integer,
  "ASS_ValidFrom" datetime,
  "ASS_ValidTill" datetime,
  "ST_ID" integer,
  "ARD_ID" integer
)
;
CREATE TABLE "AssortmentHeader" (
  "ASS_ID" integer,
  "ASSH_ID" integer,
  "ASSH_Status" integer
)
;
CREATE TABLE "ListedProducts" (
  "customerid" integer,
  "lreserved" integer,
  "lreserved2" integer,
  "mustlist" integer,
  "newinlisting" integer,
  "note" nvarchar,
  "nreserved" decimal,
  "nreserved2" decimal,
  "productid" integer,
  "recommendedprice" decimal,
  "recommendedpricemax" decimal,
  "recommendedpricemin" decimal,
  "salesteamid" integer,
  "seqno" integer,
  "treserved" nvarchar,
  "treserved2" nvarchar,
  "validfrom" datetime,
  "validtill" datetime
)
;
CREATE TABLE "TemporaryCompensation" (
  "billtointernalid" integer,
  "codelist1" integer,
  "codelist2" integer,
  "codelist3" integer,
  "codelist4" integer,
  "codelist5" integer,
  "codelist6" integer,
  "compensationinternalid" integer,
  "compensationnumber" nvarchar,
  "compensationstatus" integer,
  "compensationtype" integer,
  "customerinternalid" integer,
  "customersignature" blob,
  "customersignaturetext" nvarchar,
  "deliverydate" datetime,
  "deliveryremark" nvarchar,
  "identifier" nvarchar,
  "note" nvarchar,
  "payerinternalid" integer,
  "paymentterminternalid" integer,
  "photoname" nvarchar,
  "ponumber" nvarchar,
  "reserveddecimal" decimal,
  "reservedinteger" integer,
  "reservedtext" nvarchar,
  "roundtotalvalue" decimal,
  "salesteaminternalid" integer,
  "shiptointernalid" integer,
  "totalvalue" decimal,
  "totalvaluewithoutvat" decimal,
  "totalvolume" decimal,
  "totalweight" decimal,
  "wholesalerinternalid" integer
)
;
CREATE TABLE "ProdDiscount" (
  "BUD_ID" integer,
  "ComboPRD_ID" integer,
  "CUS_CL1" integer,
  "CUS_CL10" integer,
  "CUS_CL11" integer,
  "CUS_CL12" integer,
  "CUS_CL2" integer,
  "CUS_CL3" integer,
  "CUS_CL4" integer,
  "CUS_CL5" integer,
  "CUS_CL6" integer,
  "CUS_CL7" integer,
  "CUS_CL8" integer,
  "CUS_CL9" integer,
  "CUS_ID" integer,
  "GRP_IDCus" integer,
  "GRP_IDPrd" integer,
  "MA_ID" integer,
  "PRC_ID" integer,
  "PRD_CL1" integer,
  "PRD_CL10" integer,
  "PRD_CL11" integer,
  "PRD_CL12" integer,
  "PRD_CL2" integer,
  "PRD_CL3" integer,
  "PRD_CL4" integer,
  "PRD_CL5" integer,
  "PRD_CL6" integer,
  "PRD_CL7" integer,
  "PRD_CL8" integer,
  "PRD_CL9" integer,
  "PRD_ID" integer,
  "PRDD_ApplySkipLabel" integer,
  "PRDD_BudgetAssignment" nvarchar,
  "PRDD_Desc" nvarchar,
  "PRDD_Disc" decimal,
  "PRDD_FLAGS" integer,
  "PRDD_FROM" datetime,
  "PRDD_FromPriority" bigint,
  "PRDD_GoToPriority" bigint,
  "PRDD_ID" integer PRIMARY KEY,
  "PRDD_Initialized" integer,
  "PRDD_INTTYPE" integer,
  "PRDD_MaxPrice" decimal,
  "PRDD_MaxQty" decimal,
  "PRDD_MinPrice" decimal,
  "PRDD_MinQty" decimal,
  "PRDD_OtherLimitation" decimal,
  "PRDD_Price" decimal,
  "PRDD_PriceQty" decimal,
  "PRDD_PriceQtyUnit" nvarchar,
  "PRDD_PRIORITY" bigint,
  "PRDD_ProductAssignment" nvarchar,
  "PRDD_QtyUnit" nvarchar,
  "PRDD_SetSkipLabel" integer,
  "PRDD_Subtotal" integer,
  "PRDD_TILL" datetime,
  "PRDD_ToPriority" bigint,
  "PT_ID" integer
)
;
CREATE TABLE "Appointment" (
  "app_cancelreason" integer,
  "APP_CancelReasonProof_StorageFileName" nvarchar,
  "app_changedByUser" integer,
  "app_cl1" integer,
  "app_cl2" integer,
  "app_cl3" integer,
  "app_cl4" integer,
  "app_cl5" integer,
  "app_cl6" integer,
  "app_desc" nvarchar,
  "APP_End" datetime,
  "app_flags" integer,
  "APP_ID" integer PRIMARY KEY,
  "app_lreserved" integer,
  "app_noorderreason" integer,
  "app_note" nvarchar,
  "app_nreserved" decimal,
  "APP_OutOfGPSPositionAtEndReason" integer,
  "APP_OutOfGPSPositionAtStartReason" integer,
  "app_priority" integer,
  "app_purpose" integer,
  "app_realid" nvarchar,
  "APP_Start" datetime,
  "APP_Status" integer,
  "APP_TmplName" nvarchar,
  "app_treserved" nvarchar,
  "APP_Type" integer,
  "CUS_ID" integer,
  "RT_ID" integer,
  "TRIP_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "TemporaryMonitoringAnswerProductClassificationRows" (
  "answer" nvarchar,
  "automaticanswer" nvarchar,
  "codelistid" integer,
  "codelistkey" integer,
  "guid" uniqueidentifier,
  "haserrors" integer,
  "haswarnings" integer,
  "questionid" integer
)
;
CREATE TABLE "CusRelationShip" (
  "CUS_ID1" integer,
  "CUS_ID2" integer,
  "CUSR_Default" integer,
  "CUSR_Flags" integer,
  "CUSR_ID" integer PRIMARY KEY,
  "CUSR_IntType" integer,
  "CUSR_Type" integer,
  "CUSR_ValidFrom" datetime,
  "CUSR_ValidTill" datetime
)
;
CREATE TABLE "MarkAct" (
  "GRP_IDCus" integer,
  "MA_AssignedToSubterritories" integer,
  "MA_CampaignProductsMaxQty" integer,
  "MA_CampaignProductsMaxQtyUnit" nvarchar,
  "MA_CL1" integer,
  "MA_CL2" integer,
  "MA_CL3" integer,
  "MA_CL4" integer,
  "MA_CL5" integer,
  "MA_CL6" integer,
  "MA_ConditionProductsMinQty" decimal,
  "MA_ConditionProductsMinQtyUnit" nvarchar,
  "MA_ConditionsMetBy" nvarchar,
  "MA_Flags" integer,
  "MA_FulfillmentUsage" nvarchar,
  "MA_ID" integer PRIMARY KEY,
  "MA_InstorePeriodEnd" datetime,
  "MA_InstorePeriodStart" datetime,
  "MA_LReserved" integer,
  "MA_LReserved2" integer,
  "MA_MaxUsagePerCustomer" integer,
  "MA_Name" nvarchar,
  "MA_Note" nvarchar,
  "MA_NReserved" decimal,
  "MA_NReserved2" decimal,
  "MA_PlanningPeriodEnd" datetime,
  "MA_PlanningPeriodStart" datetime,
  "MA_ScaledCampaign" integer,
  "MA_TReserved" nvarchar,
  "MA_TReserved2" nvarchar,
  "MA_Type" integer,
  "MA_WholesalerBuyingPeriodEnd" datetime,
  "MA_WholesalerBuyingPeriodStart" datetime,
  "TER_ID" integer
)
;
CREATE TABLE "AppointmentStepFulfillment" (
  "APP_ID" integer,
  "AS_ID" integer,
  "ASF_Created" datetime,
  "ASF_ID" integer PRIMARY KEY,
  "BS_ID" integer,
  "BSOH_ID" integer,
  "FRM_ID" integer,
  "MTD_ID" integer,
  "ORD_TID" integer,
  "PLG_ID" integer,
  "SFD_ID" integer,
  "TD_ID" integer
)
;
CREATE TABLE "TaskLog" (
  "AD_ID" integer,
  "APP_ID" integer,
  "CUS_ID" integer,
  "TD_ID" integer,
  "TL_Datetime" datetime,
  "TL_Flags" integer,
  "TL_ID" integer PRIMARY KEY,
  "TL_Postponed" integer DEFAULT 0,
  "TL_RefValue" integer,
  "TL_Status" integer,
  "TRIP_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "AssortmentRankingRow" (
  "ARD_ID" integer,
  "ARR_LReserved" integer,
  "ARR_LReserved2" integer,
  "ARR_NReserved" integer,
  "ARR_NReserved2" integer,
  "ARR_Number" integer,
  "ARR_TReserved" integer,
  "ARR_TReserved2" integer,
  "PRD_ID" integer,
  "ARR_CL6" integer,
  "ARR_CL3" integer,
  "ARR_CL1" integer,
  "ARR_CL4" integer,
  "ARR_CL2" integer,
  "ARR_CL5" integer
)
;
CREATE TABLE "AssortmentRanking" (
  "ARD_ID" integer,
  "ARD_Status" integer,
  "ARD_ValidFrom" datetime,
  "ARD_ValidTill" datetime
)
;
CREATE TABLE "TemporaryOrderManualDiscount" (
  "discountinternalid" integer,
  "orderinternalid" integer,
  "orderiteminternalid" integer,
  "value" decimal
)
;
CREATE TABLE "GenInfoT" (
  "GIT_Position" integer,
  "GIT_OrderPosition" integer,
  "GIT_ModuleType" integer,
  "GIT_Ans" nvarchar,
  "GIT_Desc" nvarchar,
  "GIT_Group" nvarchar,
  "GIT_ID" integer PRIMARY KEY,
  "GIT_RealID" nvarchar,
  "GIT_RefTab" nvarchar,
  "GIT_TYP" nvarchar
)
;
CREATE TABLE "TemporaryOrderAvailableProducts" (
  "orderinternalid" integer,
  "productinternalid" integer
)
;
CREATE TABLE "TemporaryOrderItemComboMember" (
  "discountdesc" nvarchar,
  "eachesperuom" decimal,
  "initialvaluewithoutvat" decimal,
  "orderinternalid" integer,
  "orderitemcombomemberinternalid" integer,
  "orderiteminternalid" integer,
  "priceofeach" decimal,
  "productinternalid" integer,
  "quantity" decimal,
  "subtotal1" decimal,
  "subtotal2" decimal,
  "subtotal3" decimal,
  "subtotal4" decimal,
  "subtotal5" decimal,
  "totalvaluewithoutdiscountsandvat" decimal,
  "totalvaluewithoutvat" decimal,
  "unitsincombo" decimal,
  "uom" nvarchar,
  "vat2rate" decimal,
  "vat2value" decimal,
  "vat3rate" decimal,
  "vat3value" decimal,
  "vatrate" decimal,
  "vatvalue" decimal
)
;
CREATE TABLE "BudgetTerritoryAssignment" (
  "BTA_SpendableOnSubterritories" integer,
  "BTA_TerritoryAmount" decimal,
  "BTA_TotalCommitment" decimal,
  "BTA_TotalSpending" decimal,
  "BUD_ID" integer,
  "TER_ID" integer,
  "BTA_TotalAmount" decimal,
  PRIMARY KEY ("BUD_ID", "TER_ID")
)
;
CREATE TABLE "GenInfo" (
  "GI_ID" integer PRIMARY KEY,
  "GI_Info" nvarchar,
  "GI_Ref" nvarchar,
  "GI_Ref2" nvarchar,
  "GIT_ID" integer
)
;
CREATE TABLE "MarkActRow" (
  "MA_ID" integer,
  "MAG_ID" integer,
  "MAR_LReserved" integer,
  "MAR_LReserved2" integer,
  "MAR_Note" nvarchar,
  "MAR_NReserved" decimal,
  "MAR_NReserved2" decimal,
  "MAR_RecommendedPrice" decimal,
  "MAR_TReserved" nvarchar,
  "MAR_TReserved2" nvarchar,
  "PRD_ID" integer
)
;
CREATE TABLE "Payment" (
  "APP_ID" integer,
  "CUS_ID" integer,
  "PMT_ContactName" nvarchar,
  "PMT_ContactSignature" blob,
  "PMT_Creator" integer,
  "PMT_DateCancelled" datetime,
  "PMT_DateCreated" datetime,
  "PMT_ID" integer PRIMARY KEY,
  "PMT_PaymentNumber" nvarchar,
  "PMT_PayToCustomer" integer,
  "PMT_RealID" nvarchar,
  "PMTT_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "Budget" (
  "BUD_AllowOverspending" integer,
  "BUD_AllowSecodaryUser" integer,
  "BUD_CL1" integer,
  "BUD_CL2" integer,
  "BUD_CL3" integer,
  "BUD_CL4" integer,
  "BUD_CL5" integer,
  "BUD_CL6" integer,
  "BUD_ID" integer PRIMARY KEY,
  "BUD_LReserved" integer,
  "BUD_Name" nvarchar,
  "BUD_Note" nvarchar,
  "BUD_NReserved" decimal,
  "BUD_RealID" nvarchar,
  "BUD_TReserved" nvarchar,
  "BUD_ValidFrom" datetime,
  "BUD_ValidTill" datetime,
  "GRP_IDPrd" integer,
  "PRC_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "TemporaryOrderItemDeliverySchedule" (
  "deliverydate" datetime,
  "orderinternalid" integer,
  "orderiteminternalid" integer,
  "quantity" decimal
)
;
CREATE TABLE "DocumentTypeConfiguration" (
  "CL_ID" integer,
  "CL_KEY" integer,
  "DTC_InTransitRelated" integer,
  "GRP_IDCus_AllowCreate" integer,
  "DTC_Configuration" nvarchar,
  "DTC_Customization" nvarchar,
  "GRP_IDCus_AllowChange" integer,
  PRIMARY KEY ("CL_ID", "CL_KEY")
)
;
CREATE TABLE "MonitoringLastAnswer" (
  "CUS_ID" integer,
  "MLA_2ndLastAnswer" nvarchar,
  "MLA_2ndLastAnswerDate" datetime,
  "MLA_3rdLastAnswer" nvarchar,
  "MLA_3rdLastAnswerDate" datetime,
  "MLA_LastAnswer" nvarchar,
  "MLA_LastAnswerDate" datetime,
  "MTD_ID" integer,
  "MTDR_ID" integer,
  "PRD_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "MonitoringAnsRowProdCat" (
  "MTA_ID" integer,
  "MTARPRC_Answer" nvarchar,
  "MTARPRC_AutomaticAnswer" nvarchar,
  "MTARPRC_TargetDescription" nvarchar,
  "MTARPRC_TargetValue" decimal,
  "MTARPRC_UserAction" nvarchar,
  "MTDR_ID" integer,
  "PRC_ID" integer
)
;
CREATE TABLE "UserGroup" (
  "GRP_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "Order_tabExt" (
  "ORD_TID" integer,
  "ORDE_Identifier" nvarchar,
  "ORDE_LReserved" integer,
  "ORDE_Note" nvarchar,
  "ORDE_NReserved" decimal,
  "ORDE_PONumber" nvarchar,
  "ORDE_ShippingCarrier" nvarchar,
  "ORDE_TrackingCode" nvarchar,
  "ORDE_TrackingLink" nvarchar,
  "ORDE_TReserved" nvarchar
)
;
CREATE TABLE "OrderRowQty" (
  "CL_Id_Reason" integer,
  "CL_Key_Reason" integer,
  "ORD_TID" integer,
  "ORDR_ID" integer,
  "ORDRQ_ID" integer,
  "ORDRQ_Qty" decimal,
  "ORDRQ_Unit" nvarchar,
  "ORDRQ_UnitQty" decimal,
  PRIMARY KEY ("ORD_TID", "ORDR_ID", "ORDRQ_ID")
)
;
CREATE TABLE "ProdGroup" (
  "GRP_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "FormAnswer" (
  "AD_ID" integer,
  "APP_ID" integer,
  "CNT_ID" integer,
  "CUS_ID" integer,
  "FA_ID" integer PRIMARY KEY,
  "FA_LastChanged" datetime,
  "FA_Posted" datetime,
  "FA_Signature" blob,
  "FA_Status" nvarchar,
  "FRM_ID" integer,
  "REC_ID" integer,
  "TRIP_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "CodelistST" (
  "CL_ID" integer,
  "CL_KEY" integer,
  "ST_ID" integer
)
;
CREATE TABLE "PaymentItemORD" (
  "ORD_TID" integer,
  "ORDR_ID" integer,
  "PMT_ID" integer,
  "PMTI_CL1" integer,
  "PMTI_CL2" integer,
  "PMTI_CL3" integer,
  "PMTI_CL4" integer,
  "PMTI_CL5" integer,
  "PMTI_CL6" integer,
  "PMTI_ID" integer,
  "PMTI_LReserved" integer,
  "PMTI_NReserved" decimal,
  "PMTI_TaxP" decimal,
  "PMTI_TaxP2" decimal,
  "PMTI_TaxP3" decimal,
  "PMTI_TaxS" decimal,
  "PMTI_TaxS2" decimal,
  "PMTI_TaxS3" decimal,
  "PMTI_TReserved" nvarchar,
  "PMTI_Value" decimal,
  PRIMARY KEY ("PMT_ID", "PMTI_ID")
)
;
CREATE TABLE "Config" (
  "CFG_DATACD" nvarchar,
  "CFG_DATASD" nvarchar,
  "CFG_DATAVD" nvarchar,
  "CFG_DbVer" nvarchar,
  "CFG_ID" integer PRIMARY KEY,
  "CFG_Kind" nvarchar,
  "CFG_Name" nvarchar,
  "CFG_Sync2FE" integer,
  "USR_ID" integer
)
;
CREATE TABLE "GroupDefinitionST" (
  "GRP_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "ActiveDeployment" (
  "AD_ID" integer,
  "AD_ValidFrom" datetime,
  "AD_ValidTill" datetime,
  "BS_ID" integer,
  "CUS_ID" integer,
  "FRM_ID" integer,
  "MTD_ID" integer,
  "REC_ID" integer,
  "TD_ID" integer
)
;
CREATE TABLE "SalesFolderDocumentST" (
  "SFD_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "TaskDefinition" (
  "APP_ID" integer,
  "CUS_ID" integer,
  "GRP_IDCus" integer,
  "GRP_IDRoute" integer,
  "GRP_IDUsr" integer,
  "MA_ID" integer,
  "ROU_ID" integer,
  "ST_ID" integer,
  "TD_Cmd" integer,
  "TD_CmdParam" nvarchar,
  "TD_CostCenter" integer,
  "TD_Creator" integer,
  "TD_Deadline" datetime,
  "TD_Flags" integer,
  "TD_ID" integer PRIMARY KEY,
  "TD_INTTYPE" integer,
  "TD_LReserved" integer,
  "TD_Mandatory" integer,
  "TD_Notice" nvarchar,
  "TD_NReserved" decimal,
  "TD_Priority" bigint,
  "TD_RealID" nvarchar,
  "TD_RecurAfterCompletion" integer,
  "TD_RecurDefinition" nvarchar,
  "TD_RecurID" integer,
  "TD_Subject" nvarchar,
  "TD_ToBeDoneBy" nvarchar,
  "TD_TReserved" nvarchar,
  "TD_Type" integer,
  "TD_ValidFrom" datetime,
  "TD_ValidTill" datetime,
  "TD_Value" decimal,
  "USR_ID" integer,
  "TD_HiddenInList" integer DEFAULT 0
)
;
CREATE TABLE "POSDetail" (
  "CUS_ID" integer,
  "PD_CL1" integer,
  "PD_CL2" integer,
  "PD_CL3" integer,
  "PD_CL4" integer,
  "PD_CL5" integer,
  "PD_CL6" integer,
  "PD_ID" integer PRIMARY KEY,
  "PD_LastDelivered" datetime,
  "PD_LReserved" integer,
  "PD_LReserved2" integer,
  "PD_NReserved" decimal,
  "PD_NReserved2" decimal,
  "PD_Quantity" decimal,
  "PD_RealID" nvarchar,
  "PD_SerialNumber" nvarchar,
  "PD_TagNumber" nvarchar,
  "PD_TReserved" nvarchar,
  "PD_TReserved2" nvarchar,
  "PRD_ID" integer
)
;
CREATE TABLE "ProdBarCode" (
  "PRD_ID" integer,
  "PRDBC_ID" integer,
  "PRDBC_Unit" nvarchar,
  PRIMARY KEY ("PRD_ID", "PRDBC_ID")
)
;
CREATE TABLE "BookingSheet" (
  "BS_CL1" integer,
  "BS_CL2" integer,
  "BS_CL3" integer,
  "BS_CL4" integer,
  "BS_CL5" integer,
  "BS_CL6" integer,
  "BS_CostCenter" integer,
  "BS_CustomerHQ" nvarchar,
  "BS_Deactivated" integer,
  "BS_Deadline" datetime,
  "BS_DisabledMessage" nvarchar,
  "BS_Enabled" integer,
  "BS_ID" integer PRIMARY KEY,
  "BS_IntType" integer,
  "BS_LReserved" integer,
  "BS_LReserved2" integer,
  "BS_Name" nvarchar,
  "BS_Note" nvarchar,
  "BS_NReserved" decimal,
  "BS_NReserved2" decimal,
  "BS_SignatureRequired" integer,
  "BS_Status" nvarchar,
  "BS_TReserved" nvarchar,
  "BS_TReserved2" nvarchar,
  "BS_ValidFrom" datetime,
  "BS_ValidTill" datetime,
  "CUS_ID" integer,
  "GRP_IDCus" integer,
  "ST_ID" integer
)
;
CREATE TABLE "BookingSheetOrderHeader" (
  "AD_ID" integer,
  "APP_ID" integer,
  "BS_ID" integer,
  "BSOH_CancelledBy" integer,
  "BSOH_CL1" integer,
  "BSOH_CL2" integer,
  "BSOH_CL3" integer,
  "BSOH_CL4" integer,
  "BSOH_CL5" integer,
  "BSOH_CL6" integer,
  "BSOH_ConfirmedBy" integer,
  "BSOH_ContactName" nvarchar,
  "BSOH_ContactSignature" blob,
  "BSOH_DateCancelled" datetime,
  "BSOH_DateConfirmed" datetime,
  "BSOH_DateSuggested" datetime,
  "BSOH_FinalTotal" decimal,
  "BSOH_ID" integer PRIMARY KEY,
  "BSOH_LReserved" integer,
  "BSOH_LReserved2" integer,
  "BSOH_Note" nvarchar,
  "BSOH_NReserved" decimal,
  "BSOH_NReserved2" decimal,
  "BSOH_PONumber" nvarchar,
  "BSOH_Status" nvarchar,
  "BSOH_SuggestedBy" integer,
  "BSOH_SuggestedTotal" decimal,
  "BSOH_TReserved" nvarchar,
  "BSOH_TReserved2" nvarchar,
  "CUS_ID" integer
)
;
CREATE TABLE "Form" (
  "FRM_ActiveSystemForm" integer,
  "FRM_AllowCopyHistoricalAnswer" integer,
  "FRM_AllowUseHistoricalAnswer" integer,
  "FRM_AvailableAt" nvarchar,
  "FRM_CL1" integer,
  "FRM_CL2" integer,
  "FRM_CL3" integer,
  "FRM_CL4" integer,
  "FRM_CL5" integer,
  "FRM_CL6" integer,
  "FRM_CostCenter" integer,
  "FRM_DisabledMessage" nvarchar,
  "FRM_Enabled" integer,
  "FRM_EXPIRES" datetime,
  "FRM_HIDDENINLIST" integer,
  "FRM_ID" integer PRIMARY KEY,
  "FRM_LReserved" integer,
  "FRM_Mandatory" integer,
  "FRM_NAME" nvarchar,
  "FRM_Note" nvarchar,
  "FRM_NReserved" decimal,
  "FRM_Placed" datetime,
  "FRM_RealID" nvarchar,
  "FRM_SignatureRequired" integer,
  "FRM_START" datetime,
  "FRM_TReserved" nvarchar,
  "GRP_IDCus" integer,
  "ST_ID" integer,
  "ROU_ID" integer,
  "GRP_IDRoute" integer,
  "FRM_AssignableOnFE" integer
)
;
CREATE TABLE "ProdAvail" (
  "PRA_Quantity" decimal,
  "PRD_ID" integer,
  "STO_ID" integer,
  PRIMARY KEY ("PRD_ID", "STO_ID")
)
;
CREATE TABLE "TemporaryCompensationItemBatch" (
  "batchinternalid" integer,
  "batchnumber" nvarchar,
  "bestbefore" datetime,
  "compensationinternalid" integer,
  "compensationiteminternalid" integer,
  "quantity" decimal
)
;
CREATE TABLE "ProductQuotaSpending" (
  "APP_ID" integer,
  "CUS_ID" integer,
  "ORD_TID" integer,
  "PQ_ID" integer,
  "PQS_Adjusted" integer,
  "PQS_Amount" decimal,
  "PQS_ID" integer PRIMARY KEY,
  "PQS_SpentAt" datetime,
  "ST_ID" integer,
  "TER_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "TemporaryMonitoringActions" (
  "actionid" integer,
  "guid" uniqueidentifier,
  "marked" integer,
  "productid" integer
)
;
CREATE TABLE "CustomerExt" (
  "CUE_FLAGS" integer,
  "CUE_LASTORD" datetime,
  "CUE_LastVisit" datetime,
  "CUS_ID" integer,
  "USR_ID" integer,
  PRIMARY KEY ("CUS_ID", "USR_ID")
)
;
CREATE TABLE "ComboProductMember" (
  "CPRD_MemberProductID" integer,
  "CPRD_ParentProductID" integer,
  "CPRD_QTY" decimal,
  "CPRD_Unit" nvarchar
)
;
CREATE TABLE "TemporaryCashMovement" (
  "amount" decimal,
  "cashdeskinternalid" integer,
  "cashmovementinternalid" integer,
  "description" nvarchar,
  "documentdate" datetime,
  "documentnumber" nvarchar,
  "documentphotoname" nvarchar,
  "emittingentity" nvarchar,
  "note" nvarchar,
  "receivablepaymentinternalid" integer,
  "reserveddecimal" decimal,
  "reservedinteger" integer,
  "reservedtext" nvarchar
)
;
CREATE TABLE "AssortmentToCustomerChangeRequest" (
  "ACCH_Created" datetime,
  "ACCH_CreatedBy" nvarchar,
  "ACCH_ID" integer PRIMARY KEY,
  "ACCH_ReqNote" nvarchar,
  "CUS_ID" integer,
  "HIE_ID_Category" integer,
  "HIE_ID_Typology" integer,
  "HIN_ID_Category" integer,
  "HIN_ID_Typology_New" integer,
  "HIN_ID_Typology_Old" integer,
  "PRC_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "TemporaryGenInfo" (
  "answer" nvarchar,
  "answerid" integer,
  "geninfoid" integer,
  "referenceid" integer,
  "referenceid2" nvarchar
)
;
CREATE TABLE "TemporaryOrderRemovedManualDiscount" (
  "discountinternalid" integer,
  "orderinternalid" integer,
  "orderiteminternalid" integer,
  "value" decimal
)
;
CREATE TABLE "ApprovalItem" (
  "AI_ApprovalStatus" nvarchar,
  "AI_ID" integer,
  "AI_RejectionReason" integer,
  "FA_ID" integer,
  "ORD_TID" integer,
  "PMT_ID" integer,
  "AI_ObjectType" integer
)
;
CREATE TABLE "TemporaryMonitoringTargets" (
  "description" nvarchar,
  "guid" uniqueidentifier,
  "monitoringtargetid" integer,
  "type" integer
)
;
CREATE TABLE "FormRows" (
  "FQ_ID" integer,
  "FR_Condition" nvarchar,
  "FR_InitFunction" nvarchar,
  "FR_Mandatory" integer,
  "FR_Readonly" integer,
  "FR_SeqNo" integer,
  "FR_StopAnswer" nvarchar,
  "FR_SuperID" integer,
  "FRM_ID" integer
)
;
CREATE TABLE "ManualProdDiscountValue" (
  "MPDV_Value" decimal,
  "PRDD_ID" integer,
  "MPDV_ID" integer,
  "MPDV_Desc" nvarchar,
  PRIMARY KEY ("PRDD_ID", "MPDV_ID")
)
;
CREATE TABLE "CashRegisterItem" (
  "CR_ID" integer,
  "CRI_Date" datetime,
  "CRI_Desc" nvarchar,
  "CRI_DocumentDate" datetime,
  "CRI_DocumentNumber" nvarchar,
  "CRI_DocumentPhoto_StorageFileName" nvarchar,
  "CRI_EmittingEntity" nvarchar,
  "CRI_ID" integer,
  "CRI_LReserved" integer,
  "CRI_Note" nvarchar,
  "CRI_NReserved" decimal,
  "CRI_Status" integer,
  "CRI_Sum" decimal,
  "CRI_SumSys" decimal,
  "CRI_TReserved" nvarchar,
  "DEP_ID" integer,
  "ORD_TID" integer,
  "RP_TID" integer,
  "TRIP_ID" integer,
  PRIMARY KEY ("CR_ID", "CRI_ID")
)
;
CREATE TABLE "User_tab" (
  "Active" integer,
  "SR_ID" integer,
  "USR_BranchRelated" integer,
  "USR_Email" nvarchar,
  "USR_Fax" nvarchar,
  "USR_FirstName" nvarchar,
  "USR_ID" integer PRIMARY KEY,
  "USR_LastName" nvarchar,
  "USR_LNAME" nvarchar,
  "USR_Mobile" nvarchar,
  "usr_occupation" integer,
  "USR_Phone" nvarchar,
  "USR_ProfilePicture_StorageFileName" nvarchar,
  "USR_RealID" nvarchar,
  "USR_SelectedRoute" integer
)
;
CREATE TABLE "MarkActConditionGroupProduct" (
  "MA_ID" integer,
  "MACG_ID" integer,
  "MACGP_MinQty" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "LocationData" (
  "APP_ID" integer,
  "CUS_ID" integer,
  "LD_ID" integer PRIMARY KEY,
  "LD_IssuedAt" datetime,
  "LD_IssuedBy" nvarchar,
  "LD_LocationArea" integer,
  "LD_Photo_StorageFileName" nvarchar,
  "ST_ID" integer
)
;
CREATE TABLE "Recommendation" (
  "CUS_ID" integer,
  "PRD_ID" integer,
  "REC_CostCenter" integer,
  "REC_DocumentUrl" nvarchar,
  "REC_HighPriority" integer,
  "REC_ID" integer PRIMARY KEY,
  "REC_Name" nvarchar,
  "REC_PackagingUnit" nvarchar,
  "REC_Quantity" decimal,
  "REC_ReportUrl" nvarchar,
  "REC_Status" integer,
  "REC_ValidFrom" datetime,
  "REC_ValidTill" datetime,
  "REC_Value" decimal,
  "RECC_ID" integer,
  "RECT_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "TemporaryOrderCustomerInventory" (
  "customerinternalid" integer,
  "customerinventoryinternalid" integer,
  "orderinternalid" integer,
  "productinternalid" integer,
  "quantity" decimal,
  "unitname" nvarchar,
  "unitquantity" integer
)
;
CREATE TABLE "ProdDiscountDocumentST" (
  "PDDST_ID" integer,
  "PRDD_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "ProdDiscountDocumentType" (
  "PDDST_ID" integer,
  "PDDT_DocumentIntType" integer,
  "PDDT_DocumentType" integer,
  "PDDT_DocumentRowType" integer
)
;
CREATE TABLE "Contract" (
  "CNT_Creator" integer,
  "CNT_Description" nvarchar,
  "CNT_Document_StorageFileName" nvarchar,
  "CNT_DocumentName" nvarchar,
  "CNT_ID" integer PRIMARY KEY,
  "CNT_MainCustomer" integer,
  "CNT_Note" nvarchar,
  "CNT_RealID" nvarchar,
  "CNT_Status" nvarchar,
  "CNT_ValidFrom" datetime,
  "CNT_ValidTill" datetime,
  "CT_ID" integer,
  "CTL_ID" integer
)
;
CREATE TABLE "StoreRatingHistory" (
  "APP_ID" integer,
  "SRH_AchievementData" nvarchar,
  "SRH_StoreRating" decimal,
  "ST_ID" integer
)
;
CREATE TABLE "Order_tabPaymentTerm" (
  "ORD_TID" integer,
  "ORDPT_Desc" nvarchar,
  "ORDPT_Due" integer,
  "ORDPT_EOM" integer,
  "ORDPT_GenerateReceivable" integer,
  "ORDPT_IntType" integer,
  "ORDPT_LReserved" integer,
  "ORDPT_NReserved" decimal,
  "ORDPT_RealID" nvarchar,
  "ORDPT_TReserved" nvarchar
)
;
CREATE TABLE "RestrictedProducts" (
  "customerid" integer,
  "productid" integer,
  "salesteamid" integer
)
;
CREATE TABLE "ReceivablePayment" (
  "APP_ID" integer,
  "CUS_ID" integer,
  "RP_Date" datetime,
  "RP_ID" nvarchar,
  "RP_Printed" integer,
  "RP_Status" nvarchar,
  "RP_StornoDate" datetime,
  "RP_StornoID" nvarchar,
  "RP_Sum" decimal,
  "RP_TID" integer PRIMARY KEY,
  "TRIP_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "EditableFormAnswers" (
  "ANS_ID" integer,
  "APP_ID" integer,
  "FRM_ID" integer
)
;
CREATE TABLE "FormAnswerRows" (
  "FA_ID" integer,
  "FAR_Ans" nvarchar,
  "FAR_PhotoCreatedAt" datetime,
  "FAR_PhotoUploaded" integer,
  "FAR_StorageFileName" nvarchar,
  "FQ_ID" integer
)
;
CREATE TABLE "CusContact" (
  "CUS_ID" integer,
  "CUSC_Default" integer,
  "CUSC_Email" nvarchar,
  "CUSC_Fax" nvarchar,
  "CUSC_Flags" integer,
  "CUSC_ID" integer PRIMARY KEY,
  "CUSC_Mobile" nvarchar,
  "CUSC_Phone" nvarchar
)
;
CREATE TABLE "SalesTeam" (
  "ST_ID" integer PRIMARY KEY,
  "ST_Name" nvarchar,
  "ST_REALID" nvarchar
)
;
CREATE TABLE "TemporaryOrderCommitment" (
  "amount" decimal,
  "budgetinternalid" integer,
  "commitmentinternalid" integer,
  "note" nvarchar,
  "orderinternalid" integer,
  "territoryinternalid" integer
)
;
CREATE TABLE "GamificationEvent" (
  "GE_Guid" uniqueidentifier PRIMARY KEY,
  "GE_ID" integer,
  "GE_RefValue1" integer,
  "GE_RefValue2" nvarchar,
  "GE_RefValue3" integer,
  "GE_Timestamp" datetime,
  "GE_Type" integer,
  "GE_Uploaded" integer
)
;
CREATE TABLE "CarBook" (
  "CAR_ID" integer,
  "CB_Date" datetime,
  "CB_EndCUSAddr1" nvarchar,
  "CB_EndCUSAddr2" nvarchar,
  "CB_EndCUSCity" nvarchar,
  "CB_EndCUSId" integer,
  "CB_EndCUSName" nvarchar,
  "CB_EndCUSState" nvarchar,
  "CB_EndCUSZip" nvarchar,
  "CB_EndLocation" nvarchar,
  "CB_ID" integer PRIMARY KEY,
  "CB_MileageAtEnd" integer,
  "CB_MileageAtStart" integer,
  "CB_Note" nvarchar,
  "CB_StartCUSAddr1" nvarchar,
  "CB_StartCUSAddr2" nvarchar,
  "CB_StartCUSCity" nvarchar,
  "CB_StartCUSId" integer,
  "CB_StartCUSName" nvarchar,
  "CB_StartCUSState" nvarchar,
  "CB_StartCUSZip" nvarchar,
  "CB_StartLocation" nvarchar,
  "CB_Type" integer,
  "USR_ID" integer
)
;
CREATE TABLE "BookingSheetOrderIncentiveProduct" (
  "BSOH_ID" integer,
  "BSOIP_PackagingUnit" nvarchar,
  "BSOIP_ProductLongName" nvarchar,
  "BSOIP_ProductName" nvarchar,
  "BSOIP_Quantity" decimal,
  "PRD_ID" integer
)
;
CREATE TABLE "BookingSheetLog" (
  "APP_ID" integer,
  "BS_ID" integer,
  "BSL_CreatedBy" integer,
  "BSL_ID" integer PRIMARY KEY,
  "BSL_NoSaleReason" integer,
  "BSL_NotSoldAt" datetime,
  "CUS_ID" integer
)
;
CREATE TABLE "Order_tabCusInfo" (
  "ORD_TID" integer,
  "ORDCI_Addr1" nvarchar,
  "ORDCI_Addr2" nvarchar,
  "ORDCI_City" nvarchar,
  "ORDCI_Country" nvarchar,
  "ORDCI_District" nvarchar,
  "ORDCI_ID" integer,
  "ORDCI_Name1" nvarchar,
  "ORDCI_Name2" nvarchar,
  "ORDCI_Name3" nvarchar,
  "ORDCI_Name4" nvarchar,
  "ORDCI_State" nvarchar,
  "ORDCI_ZIP" nvarchar,
  PRIMARY KEY ("ORD_TID", "ORDCI_ID")
)
;
CREATE TABLE "ContractCustomer" (
  "CNT_ID" integer,
  "CUS_ID" integer
)
;
CREATE TABLE "ReceivablePaymentItem" (
  "RCV_ID" integer,
  "RP_TID" integer,
  "RPI_Sum" decimal
)
;
CREATE TABLE "MonitoringTargetValuePRD" (
  "MT_ID" integer,
  "PRD_ID" integer,
  "MTTVPRD_TargetValue" decimal
)
;
CREATE TABLE "BrandsHierarchyNode" (
  "HIE_ID" integer,
  "HIN_ID" integer,
  "HIN_IDPath" nvarchar
)
;
CREATE TABLE "MonitoringAnsRowBrandHierarchy" (
  "HIE_ID" integer,
  "HIN_ID" integer,
  "MTA_ID" integer,
  "MTARBH_Answer" nvarchar,
  "MTARBH_AutomaticAnswer" nvarchar,
  "MTDR_ID" integer
)
;
CREATE TABLE "MonitoringAnsRowProductClassification" (
  "CL_ID" integer,
  "CL_KEY" integer,
  "MTA_ID" integer,
  "MTARPC_Answer" nvarchar,
  "MTARPC_AutomaticAnswer" nvarchar,
  "MTDR_ID" integer
)
;
CREATE TABLE "MarkActConditionGroup" (
  "MA_ID" integer,
  "MACG_ID" integer,
  "MACG_MinQty" integer,
  "MACG_MinQtyUnit" nvarchar,
  "MACG_Name" nvarchar,
  "MAG_ID" integer,
  PRIMARY KEY ("MA_ID", "MACG_ID")
)
;
CREATE TABLE "TemporaryFormAnswerItemAttachmentTag" (
  "answerinternalid" integer,
  "attachmentinternalid" integer,
  "questionid" integer,
  "questiontagid" integer
)
;
CREATE TABLE "RecommendationType" (
  "GRP_IDUsr" integer,
  "RECT_ID" integer
)
;
CREATE TABLE "CustomerModificationRequestData" (
  "CMR_ID" integer,
  "CMRD_ApprovalRequired" integer,
  "CMRD_FieldID" nvarchar,
  "CMRD_ID" integer,
  "CMRD_NewValue" nvarchar,
  "CMRD_OldValue" nvarchar,
  "ST_ID" integer,
  PRIMARY KEY ("CMR_ID", "CMRD_ID")
)
;
CREATE TABLE "OrderBatch" (
  "OB_Batch" nvarchar,
  "OB_BestBefore" datetime,
  "OB_ID" nvarchar,
  "OB_Quantity" decimal,
  "ORD_TID" integer,
  "ORDR_ID" integer,
  PRIMARY KEY ("ORD_TID", "ORDR_ID", "OB_ID")
)
;
CREATE TABLE "OrderRecipient" (
  "OR_Mail" nvarchar,
  "OR_RecipientName" nvarchar,
  "ORD_TID" integer
)
;
CREATE TABLE "TemporaryBookingSheetOrders" (
  "TBSOH_ID" integer
)
;
CREATE TABLE "BookingSheetUsage" (
  "BS_ID" integer,
  "BSU_ID" integer PRIMARY KEY,
  "BSU_Seen" integer,
  "CUS_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "CustomerInventory" (
  "CI_ID" integer PRIMARY KEY,
  "CI_Quantity" decimal,
  "CI_Unit" nvarchar,
  "CI_UnitQty" decimal,
  "CUS_ID" integer,
  "ORD_TID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "TemporaryOneTimeCustomerInfo" (
  "onetimecustomeraddress1" nvarchar,
  "onetimecustomeraddress2" nvarchar,
  "onetimecustomercity" nvarchar,
  "onetimecustomercountry" nvarchar,
  "onetimecustomerdistrict" nvarchar,
  "onetimecustomername1" nvarchar,
  "onetimecustomername2" nvarchar,
  "onetimecustomername3" nvarchar,
  "onetimecustomername4" nvarchar,
  "onetimecustomerstate" nvarchar,
  "onetimecustomertype" integer,
  "onetimecustomerzip" nvarchar,
  "orderinternalid" integer
)
;
CREATE TABLE "ProdDiscountST" (
  "CST_CL1" integer,
  "CST_CL10" integer,
  "CST_CL11" integer,
  "CST_CL12" integer,
  "CST_CL2" integer,
  "CST_CL3" integer,
  "CST_CL4" integer,
  "CST_CL5" integer,
  "CST_CL6" integer,
  "CST_CL7" integer,
  "CST_CL8" integer,
  "CST_CL9" integer,
  "PRDD_ID" integer,
  "PRDDST_ApplyToTerSubhierarchy" integer,
  "PST_CL1" integer,
  "PST_CL10" integer,
  "PST_CL11" integer,
  "PST_CL12" integer,
  "PST_CL2" integer,
  "PST_CL3" integer,
  "PST_CL4" integer,
  "PST_CL5" integer,
  "PST_CL6" integer,
  "PST_CL7" integer,
  "PST_CL8" integer,
  "PST_CL9" integer,
  "ST_ID" integer,
  "TER_ID" integer
)
;
CREATE TABLE "OrderVat" (
  "ORD_TID" integer,
  "OV_Total" decimal,
  "OV_VATP" decimal,
  "OV_VATS" decimal,
  "OV_VATType" nvarchar
)
;
CREATE TABLE "MonitoringExtendedProductList" (
  "CUS_ID" integer,
  "MTA_ID" integer,
  "MTD_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "PaymentItemBSO" (
  "BSOH_ID" integer,
  "BSPG_ID" integer,
  "PMT_ID" integer,
  "PMTI_CL1" integer,
  "PMTI_CL2" integer,
  "PMTI_CL3" integer,
  "PMTI_CL4" integer,
  "PMTI_CL5" integer,
  "PMTI_CL6" integer,
  "PMTI_ID" integer,
  "PMTI_LReserved" integer,
  "PMTI_NReserved" decimal,
  "PMTI_TReserved" nvarchar,
  "PMTI_Value" decimal,
  "PRD_ID" integer,
  PRIMARY KEY ("PMT_ID", "PMTI_ID")
)
;
CREATE TABLE "NoticeReadStatus" (
  "CUS_ID" integer,
  "NS_Read" integer,
  "NTC_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "TemporaryFormAnswer" (
  "activityinternalid" integer,
  "answerinternalid" integer,
  "customerinternalid" integer,
  "forminternalid" integer,
  "signature" blob,
  "userinternalid" integer
)
;
CREATE TABLE "TemporaryFormAnswerItemAttachment" (
  "answerinternalid" integer,
  "attachmentinternalid" integer,
  "photocreatedat" datetime,
  "photouploaded" integer,
  "questionid" integer,
  "sequenceno" integer,
  "storagefilename" nvarchar
)
;
CREATE TABLE "DistributionList" (
  "DISTL_ID" integer PRIMARY KEY,
  "DISTL_Name" nvarchar,
  "DISTL_Owner" nvarchar,
  "DISTL_Private" integer,
  "DISTL_RealID" nvarchar
)
;
CREATE TABLE "CustomerModificationRequest" (
  "CMR_ApprovalStatus" nvarchar,
  "CMR_ApprovedAt" datetime,
  "CMR_ApprovedBy" integer,
  "CMR_ID" integer PRIMARY KEY,
  "CMR_IssuedAt" datetime,
  "CMR_IssuedBy" integer,
  "CMR_ModifiedCustomer" integer,
  "CMR_ProcessedAt" datetime,
  "CMR_ProcessingStatus" nvarchar,
  "FA_ID" integer
)
;
CREATE TABLE "ProdMoveRow" (
  "CL_Id_Reason" integer,
  "CL_Key_Reason" integer,
  "PM_TID" integer,
  "PMR_CL1" integer,
  "PMR_CL2" integer,
  "PMR_CL3" integer,
  "PMR_CL4" integer,
  "PMR_CL5" integer,
  "PMR_CL6" integer,
  "PMR_LReserved" integer,
  "PMR_Note" nvarchar,
  "PMR_NReserved" decimal,
  "PMR_Photo_StorageFileName" nvarchar,
  "PMR_Quantity" decimal,
  "PMR_Row" integer,
  "PMR_SerialNumber" nvarchar,
  "PMR_TagNumber" nvarchar,
  "PMR_TakeAwayReason" integer,
  "PMR_TReserved" nvarchar,
  "PRD_ID" integer
)
;
CREATE TABLE "Devices" (
  "DEV_Desc" nvarchar,
  "DEV_FEVersion" nvarchar,
  "DEV_FLAGS" integer,
  "DEV_ID" integer PRIMARY KEY,
  "DEV_Model" nvarchar,
  "DEV_OperatingSystem" nvarchar,
  "DEV_RealID" nvarchar,
  "DEV_Type" integer,
  "USR_ID" integer
)
;
CREATE TABLE "CustomerProductCode" (
  "CPC_VALUE" decimal,
  "CUS_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "Route" (
  "ROU_ID" integer PRIMARY KEY,
  "ROU_Name" nvarchar,
  "ROU_Number" nvarchar,
  "ST_ID" integer
)
;
CREATE TABLE "RecommendationActivityLog" (
  "AD_ID" integer,
  "APP_ID" integer,
  "RAL_Addressed" integer,
  "RAL_DateTime" datetime,
  "RAL_Successful" integer,
  "REC_ID" integer
)
;
CREATE TABLE "AppointmentItem" (
  "APP_ID" integer,
  "appi_end" datetime,
  "appi_flags" integer,
  "APPI_ID" integer,
  "appi_start" datetime,
  PRIMARY KEY ("APP_ID", "APPI_ID")
)
;
CREATE TABLE "AppointmentCostCenter" (
  "ACC_CostCenter" integer,
  "ACC_Duration" integer,
  "APP_ID" integer
)
;
CREATE TABLE "OrderRowComboMember" (
  "ORCM_DisDesc" nvarchar,
  "ORCM_ID" integer,
  "ORCM_ProductLongName" nvarchar,
  "ORCM_ProductName" nvarchar,
  "ORCM_Qty" decimal,
  "ORCM_RealId" integer,
  "ORCM_Subtotal1" decimal,
  "ORCM_Subtotal2" decimal,
  "ORCM_Subtotal3" decimal,
  "ORCM_Subtotal4" decimal,
  "ORCM_Subtotal5" decimal,
  "ORCM_TaxP" decimal,
  "ORCM_TaxP2" decimal,
  "ORCM_TaxP3" decimal,
  "ORCM_TaxS" decimal,
  "ORCM_TaxS2" decimal,
  "ORCM_TaxS3" decimal,
  "ORCM_Total" decimal,
  "ORCM_TotalR" decimal,
  "ORCM_Unit" nvarchar,
  "ORCM_UnitPrice" decimal,
  "ORCM_UnitQTY" decimal,
  "ORD_TID" integer,
  "ORDR_ID" integer,
  "PRD_ID" integer,
  PRIMARY KEY ("ORD_TID", "ORDR_ID", "ORCM_ID")
)
;
CREATE TABLE "TemporaryOrderMailNotificationRecipient" (
  "email" nvarchar,
  "name" nvarchar,
  "orderinternalid" integer
)
;
CREATE TABLE "AssortmentToCustomer" (
  "CUS_ID" integer,
  "HIE_ID_Category" integer,
  "HIE_ID_Typology" integer,
  "HIN_ID_Category" integer,
  "HIN_ID_Typology" integer,
  "PRC_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "AssortmentRow" (
  "ASS_ID" integer,
  "ASSH_ID" integer,
  "ASSR_AssortmentStatus" integer,
  "ASSR_CL1" integer,
  "ASSR_CL2" integer,
  "ASSR_CL3" integer,
  "ASSR_CL4" integer,
  "ASSR_CL5" integer,
  "ASSR_CL6" integer,
  "ASSR_ID" integer,
  "ASSR_LReserved" integer,
  "ASSR_LReserved2" integer,
  "ASSR_NReserved" decimal,
  "ASSR_NReserved2" decimal,
  "ASSR_TReserved" nvarchar,
  "ASSR_TReserved2" nvarchar,
  "ASSR_ValidFrom" datetime,
  "ASSR_ValidTill" datetime,
  "HIE_ID_Typology" integer,
  "HIN_ID_Typology" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "LocationDataProductAnswer" (
  "LD_ID" integer,
  "LDE_ID" integer,
  "LDPA_DecimalNumber1" decimal,
  "LDPA_DecimalNumber2" decimal,
  "LDPA_DecimalNumber3" decimal,
  "LDPA_DecimalNumber4" decimal,
  "LDPA_ID" integer,
  "LDPA_Number1" integer,
  "LDPA_Number2" integer,
  "LDPA_Number3" integer,
  "LDPA_Number4" integer,
  "LDPA_OneFromMany1" nvarchar,
  "LDPA_OneFromMany2" nvarchar,
  "LDPA_OneFromMany3" nvarchar,
  "LDPA_OneFromMany4" nvarchar,
  "PRD_ID" integer,
  PRIMARY KEY ("LD_ID", "LDE_ID", "LDPA_ID")
)
;
CREATE TABLE "ContractAttachment" (
  "CA_FileName" nvarchar,
  "CA_ID" integer PRIMARY KEY,
  "CA_StorageFileName" nvarchar,
  "CNT_ID" integer
)
;
CREATE TABLE "VATException" (
  "CUS_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "VatExceptionDocumentRowType" (
  "ORD_IntType" integer,
  "ORDR_Type" integer
)
;
CREATE TABLE "UserCosts" (
  "APP_ID" integer,
  "BUD_ID" integer,
  "CB_ID" integer,
  "ST_ID" integer,
  "TRIP_ID" integer,
  "UC_Cost" decimal,
  "UC_Date" datetime,
  "UC_ID" integer PRIMARY KEY,
  "UC_Note" nvarchar,
  "UC_ReceiptPhoto_StorageFileName" nvarchar,
  "UC_Type" integer,
  "USR_ID" integer
)
;
CREATE TABLE "CashRegister" (
  "CR_CashBal" decimal,
  "CR_ID" integer PRIMARY KEY,
  "CR_Name" nvarchar,
  "CR_NextCRIID" integer,
  "CR_PAY" nvarchar,
  "USR_ID" integer
)
;
CREATE TABLE "Receivables" (
  "RCV_CL1" integer,
  "RCV_CL2" integer,
  "RCV_CL3" integer,
  "RCV_CL4" integer,
  "RCV_CL5" integer,
  "RCV_CL6" integer,
  "RCV_CusID" integer,
  "RCV_DeliveryID" integer,
  "RCV_Due" datetime,
  "RCV_Flags" integer,
  "RCV_ID" integer PRIMARY KEY,
  "RCV_InvoiceID" nvarchar,
  "RCV_Issued" datetime,
  "RCV_LReserved" integer,
  "RCV_Note" nvarchar,
  "RCV_NReserved" decimal,
  "RCV_OrdBillDate" datetime,
  "RCV_OrdDelDate" datetime,
  "RCV_OrderID" nvarchar,
  "RCV_OrdUsrName" nvarchar,
  "RCV_Paid" datetime,
  "RCV_PayerID" integer,
  "RCV_RealID" nvarchar,
  "RCV_ReturnID" integer,
  "RCV_Sum" decimal,
  "RCV_SumP" decimal,
  "RCV_TransactionID" nvarchar,
  "RCV_TReserved" nvarchar
)
;
CREATE TABLE "AppointmentStepAssignment" (
  "AS_ID" integer,
  "ASA_ID" integer PRIMARY KEY,
  "ASA_SeqNo" integer,
  "BS_ID" integer,
  "FRM_ID" integer,
  "MTD_ID" integer,
  "ORD_TID" integer,
  "PLG_ID" integer,
  "SFD_ID" integer,
  "TD_ID" integer
)
;
CREATE TABLE "MonitoringRestrictedProduct" (
  "CUS_ID" integer,
  "MTA_ID" integer,
  "MTD_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "MonitoringAnsCheckedRow" (
  "MACR_Answer" nvarchar,
  "MTA_ID" integer,
  "MTDR_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "TemporaryFormAnswerItemTag" (
  "answerinternalid" integer,
  "questionid" integer,
  "questiontagid" integer
)
;
CREATE TABLE "FormLastAnswer" (
  "CUS_ID" integer,
  "FLA_Answer" nvarchar,
  "FLA_AnswerDate" datetime,
  "FQ_ID" integer,
  "FRM_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "FormQuestion" (
  "FQ_ID" integer PRIMARY KEY,
  "FQ_RealID" nvarchar,
  "FQ_Text" nvarchar,
  "FQ_TReserved" nvarchar,
  "FQ_LReserved" integer,
  "FQ_NReserved" decimal,
  "FQ_CL1" integer,
  "FQ_CL2" integer,
  "FQ_CL3" integer,
  "FQ_CL4" integer,
  "FQ_CL5" integer,
  "FQ_CL6" integer,
  "FQ_Note" nvarchar,
  "FQ_Ans" nvarchar,
  "FQ_AllowMultipleAttachment" integer
)
;
CREATE TABLE "TemporaryFormAnswerItem" (
  "answer" nvarchar,
  "answerinternalid" integer,
  "photocreatedat" datetime,
  "photouploaded" integer,
  "questionid" integer
)
;
CREATE TABLE "ProdMove" (
  "APP_ID" integer,
  "CUS_ID" integer,
  "PM_CL1" integer,
  "PM_CL2" integer,
  "PM_CL3" integer,
  "PM_CL4" integer,
  "PM_CL5" integer,
  "PM_CL6" integer,
  "PM_CompensationID" integer,
  "PM_Date" datetime,
  "PM_Desc" nvarchar,
  "PM_HiddenInList" integer,
  "PM_ID" nvarchar,
  "PM_IntType" integer,
  "PM_LReserved" integer,
  "PM_Note" nvarchar,
  "PM_NReserved" decimal,
  "PM_ProdMoveLinkID" integer,
  "PM_ProposedDate" datetime,
  "PM_ReplenishmentID" integer,
  "PM_Signature" nvarchar,
  "PM_SignatureText" nvarchar,
  "PM_Status" integer,
  "PM_TID" integer PRIMARY KEY,
  "PM_TReserved" nvarchar,
  "ROU_ID" integer,
  "STO_ID" integer,
  "TRIP_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "POSAuditRow" (
  "FA_ID" integer,
  "PA_ID" integer,
  "PAR_ExpectedQuantity" decimal,
  "PAR_ID" integer,
  "PAR_MissingReason" integer,
  "PAR_Photo_StorageFileName" nvarchar,
  "PAR_Quantity" decimal,
  "PAR_SerialNumber" nvarchar,
  "PAR_TagNumber" nvarchar,
  "PRD_ID" integer,
  PRIMARY KEY ("PA_ID", "PAR_ID")
)
;
CREATE TABLE "ProductReturnable" (
  "PR_ProductID" integer,
  "PR_ProductQty" decimal,
  "PR_ReturnableID" integer
)
;
CREATE TABLE "PlanogramFulFillment" (
  "APP_ID" integer,
  "CUS_ID" integer,
  "FA_ID" integer,
  "PLG_ID" integer,
  "PLGF_Created" datetime,
  "PLGF_ID" integer PRIMARY KEY,
  "PLGF_Status" nvarchar,
  "USR_ID" integer
)
;
CREATE TABLE "ShoppingListItem" (
  "CUS_ID" integer,
  "PRD_ID" integer,
  "SLI_ProdPack" nvarchar,
  "SLI_Quantity" decimal
)
;
CREATE TABLE "RouteTemplate" (
  "RT_Creator" integer,
  "RT_ID" integer PRIMARY KEY,
  "RT_LReserved" integer,
  "RT_Name" nvarchar,
  "RT_NReserved" decimal,
  "RT_RealID" nvarchar,
  "RT_TReserved" nvarchar,
  "USR_ID" integer
)
;
CREATE TABLE "RouteTemplateItem" (
  "CUS_ID" integer,
  "RT_ID" integer,
  "RTI_AppType" integer,
  "RTI_Day" integer,
  "RTI_Duration" integer,
  "RTI_ID" integer,
  "RTI_SeqNo" integer,
  "RTI_Time" integer,
  PRIMARY KEY ("RT_ID", "RTI_ID")
)
;
CREATE TABLE "EditableOrderMailNotificationRecipients" (
  "EOMNR_Email" nvarchar,
  "ORD_TID" integer
)
;
CREATE TABLE "EditableDocuments" (
  "ORD_TID" integer
)
;
CREATE TABLE "Trip" (
  "TRIP_End" datetime,
  "TRIP_ID" integer PRIMARY KEY,
  "trip_lreserved" integer,
  "trip_nreserved" decimal,
  "trip_number" nvarchar,
  "trip_realid" nvarchar,
  "TRIP_Start" datetime,
  "trip_treserved" nvarchar,
  "USR_ID" integer
)
;
CREATE TABLE "CustomerPayer" (
  "CP_Default" integer,
  "CP_Payer" nvarchar,
  "CUS_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "MonitoringAppointmentTypeAssignment" (
  "APP_Type" integer,
  "MATA_Mandatory" integer,
  "MTD_ID" integer
)
;
CREATE TABLE "MarkActGroup" (
  "MA_ID" integer,
  "MAG_ID" integer,
  "MAG_MaxQty" integer,
  "MAG_MaxQtyUnit" nvarchar,
  "MAG_Name" nvarchar,
  PRIMARY KEY ("MA_ID", "MAG_ID")
)
;
CREATE TABLE "PaymentType" (
  "PMTT_CheckPayment" integer,
  "PMTT_ID" integer PRIMARY KEY,
  "PMTT_MandatoryBank" nvarchar,
  "PMTT_MandatoryCheck" nvarchar,
  "PMTT_MandatoryCheckPhoto" nvarchar,
  "PMTT_MandatorySignature" nvarchar,
  "PMTT_MaxCheckDigit" integer,
  "PMTT_MaxValue" decimal,
  "PMTT_MinCheckDigit" integer,
  "PMTT_MinValue" decimal,
  "PMTT_Name" nvarchar,
  "PMTT_RealID" integer
)
;
CREATE TABLE "EditablePaymentEmailRecipients" (
  "EPER_Mail" nvarchar,
  "PMT_ID" integer
)
;
CREATE TABLE "Notice" (
  "NTC_Body" nvarchar,
  "NTC_Created" datetime,
  "NTC_Creator" integer,
  "NTC_From" nvarchar,
  "NTC_ID" integer PRIMARY KEY,
  "NTC_RealID" nvarchar,
  "NTC_Subject" nvarchar,
  "NTC_Till" datetime,
  "ST_ID" integer
)
;
CREATE TABLE "FormAnswerRowAttachmentTag" (
  "FA_ID" integer,
  "FARA_ID" integer,
  "FQ_ID" integer,
  "FQT_ID" integer
)
;
CREATE TABLE "FormQuestionTag" (
  "FQ_ID" integer,
  "FQT_ID" integer,
  "FQT_Tag" nvarchar,
  PRIMARY KEY ("FQ_ID", "FQT_ID")
)
;
CREATE TABLE "FormAnswerRowTag" (
  "FA_ID" integer,
  "FQ_ID" integer,
  "FQT_ID" integer
)
;
CREATE TABLE "FormAppointmentTypeAssignment" (
  "APP_Type" integer,
  "FATA_Mandatory" integer,
  "FRM_ID" integer
)
;
CREATE TABLE "FormAnswerRowAttachment" (
  "FA_ID" integer,
  "FARA_CreatedAt" datetime,
  "FARA_ID" integer PRIMARY KEY,
  "FARA_SeqNo" integer,
  "FARA_StorageFileName" nvarchar,
  "FARA_Uploaded" integer,
  "FQ_ID" integer
)
;
CREATE TABLE "POSAudit" (
  "APP_ID" integer,
  "CUS_ID" integer,
  "PA_ID" integer PRIMARY KEY,
  "PA_LReserved" integer,
  "PA_NReserved" decimal,
  "PA_Placed" datetime,
  "PA_TReserved" nvarchar,
  "USR_ID" integer
)
;
CREATE TABLE "RouteGroup" (
  "GRP_ID" integer,
  "ROU_ID" integer
)
;
CREATE TABLE "AppointmentContact" (
  "ACO_ID" integer PRIMARY KEY,
  "ACO_LReserved" integer,
  "ACO_NReserved" decimal,
  "ACO_Present" integer,
  "ACO_TReserved" nvarchar,
  "APP_ID" integer,
  "CUS_ID" integer
)
;
CREATE TABLE "Cus2Hierarchy" (
  "c2h_validfrom" datetime,
  "c2h_validtill" datetime,
  "CUS_ID" integer,
  "HIE_ID" integer,
  "HIN_ID" integer
)
;
CREATE TABLE "PrintingPaymentItemsView" (
  "value" decimal,
  "Payment internal id" integer,
  "Payment item internal id" integer,
  "Booking sheet order header internal id" integer,
  "Booking sheet product group internal id" integer,
  "Booking sheet product internal id" integer,
  "Payment item type" integer,
  "Group name" nvarchar,
  "Document id" nvarchar,
  "Type description" nvarchar,
  "Item name" nvarchar,
  "Item description" nvarchar,
  "Budget spending internal id" integer,
  "Budget internal id" integer,
  "Budget territory internal id" integer,
  "Payment item codelist 1" nvarchar,
  "Payment item codelist 1 internal id" integer,
  "Payment item codelist 2" nvarchar,
  "Payment item codelist 2 internal id" integer,
  "Payment item codelist 3" nvarchar,
  "Payment item codelist 3 internal id" integer,
  "Payment item codelist 4" nvarchar,
  "Payment item codelist 4 internal id" integer,
  "Payment item codelist 5" nvarchar,
  "Payment item codelist 5 internal id" integer,
  "Payment item codelist 6" nvarchar,
  "Payment item codelist 6 internal id" integer,
  "Order internal id" integer,
  "Order item internal id" integer,
  "Compensation internal id" integer,
  "Compensation item internal id" integer
)
;
CREATE TABLE "BookingSheetOrderRowDelDate" (
  "BSOH_ID" integer,
  "BSORDD_DeliveryDate" datetime,
  "BSORDD_ID" integer,
  "BSORDD_Qty" decimal,
  "BSPG_ID" integer,
  "PRD_ID" integer,
  PRIMARY KEY ("BSOH_ID", "BSPG_ID", "PRD_ID", "BSORDD_ID")
)
;
CREATE TABLE "EditableBookingSheetOrderRecipients" (
  "BSOH_ID" integer,
  "EBSOR_Mail" nvarchar
)
;
CREATE TABLE "TemporaryCompensationBasePrice" (
  "baseprice" decimal,
  "compensationinternalid" integer,
  "productinternalid" integer
)
;
CREATE TABLE "OrderRowDeliveryDate" (
  "ORD_TID" integer,
  "ORDR_ID" integer,
  "ORDRDD_DeliveryDate" datetime,
  "ORDRDD_Qty" decimal
)
;
CREATE TABLE "AppointmentStep" (
  "AS_CostCenter" integer,
  "AS_ID" integer PRIMARY KEY,
  "ASG_ID" integer,
  "AS_RealID" nvarchar,
  "AS_CMD" integer,
  "AS_Flags" integer,
  "AS_Highlighted" integer,
  "AS_SeqNo" integer,
  "AS_CmdParam" nvarchar,
  "AS_Desc" nvarchar
)
;
CREATE TABLE "AppointmentStepGroup" (
  "ASG_ID" integer PRIMARY KEY,
  "AST_ID" integer,
  "ASG_RealID" nvarchar,
  "ASG_Label" nvarchar,
  "ASG_SeqNo" integer,
  "ASG_VirtualGroup" integer,
  "ASG_Locked" integer,
  "ASG_SourceGroup" integer
)
;
CREATE TABLE "MonitoringAnsImportLog" (
  "MTA_ID" integer,
  "MTAIL_ID" uniqueidentifier,
  "MTAIL_ImportedAt" datetime,
  "MTAIL_Photo_StorageFileName" nvarchar,
  "MTAIL_Result_StorageFileName" nvarchar,
  PRIMARY KEY ("MTA_ID", "MTAIL_ID")
)
;
CREATE TABLE "MonitoringAnsScenes" (
  "MTA_ID" integer,
  "MTASC_HeatMapURL" nvarchar,
  "MTASC_StitchedPhotoURL" nvarchar,
  "SC_ID" integer,
  "SCT_ID" integer
)
;
CREATE TABLE "ListingRow2Hierarchy" (
  "HIE_ID" integer,
  "HIN_ID" integer,
  "lr2h_flags" integer,
  "lr2h_listed" integer,
  "lr2h_lreserved" integer,
  "lr2h_lreserved2" integer,
  "lr2h_maxrrprice" decimal,
  "lr2h_minrrprice" decimal,
  "lr2h_mustlist" integer,
  "lr2h_note" nvarchar,
  "lr2h_nreserved" decimal,
  "lr2h_nreserved2" decimal,
  "lr2h_rrprice" decimal,
  "lr2h_seqno" integer,
  "lr2h_treserved" nvarchar,
  "lr2h_treserved2" nvarchar,
  "lr2h_validfrom" datetime,
  "lr2h_validtill" datetime,
  "PRD_ID" integer
)
;
CREATE TABLE "ProdGroup2Hierarchy" (
  "GRP_ID" integer,
  "HIE_ID" integer,
  "HIN_ID" integer,
  "pg2h_listed" integer,
  "pg2h_lreserved" integer,
  "pg2h_lreserved2" integer,
  "pg2h_mustlist" integer,
  "pg2h_nreserved" decimal,
  "pg2h_nreserved2" decimal,
  "pg2h_treserved" nvarchar,
  "pg2h_treserved2" nvarchar,
  "pg2h_validfrom" datetime,
  "pg2h_validtill" datetime
)
;
CREATE TABLE "MarkActConditionGroupScale" (
  "MA_ID" integer,
  "MACG_ID" integer,
  "MACGS_ID" integer,
  "MACGS_ScaleQty" integer,
  "MACGS_ScaleUnit" nvarchar,
  PRIMARY KEY ("MA_ID", "MACG_ID", "MACGS_ID")
)
;
CREATE TABLE "CheckPayment" (
  "CHPMT_BankName" nvarchar,
  "CHPMT_Date" datetime,
  "CHPMT_Number" nvarchar,
  "CHPMT_Photo_StorageFileName" nvarchar,
  "PMT_ID" integer
)
;
CREATE TABLE "PaymentRecipient" (
  "PMT_ID" integer,
  "PMTR_Mail" nvarchar,
  "PMTR_RecipientName" nvarchar,
  "PMTR_Sent" datetime
)
;
CREATE TABLE "NoticeAttachment" (
  "NA_ID" integer,
  "NA_Name" nvarchar,
  "NA_StorageFileName" nvarchar,
  "NTC_ID" integer,
  PRIMARY KEY ("NTC_ID", "NA_ID")
)
;
CREATE TABLE "EditableLocationAnswers" (
  "APP_ID" integer,
  "LD_ID" integer
)
;
CREATE TABLE "CustomerDistributor" (
  "CD_Default" integer,
  "CD_Distributor" nvarchar,
  "CUS_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "CustomerModificationRequestSTAssignment" (
  "CMR_ID" integer,
  "CMRSTA_ApprovalRequired" integer,
  "CMRSTA_Unassign" integer,
  "ST_ID" integer
)
;
CREATE TABLE "ProdDiscountBudgetAssignment" (
  "BUD_ID" integer,
  "PRDD_ID" integer
)
;
CREATE TABLE "MessageRecipient" (
  "MR_Read" integer,
  "MSG_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "PriceListRow" (
  "PL_ID" integer,
  "PLR_PRICE" decimal,
  "PLR_ValidFrom" datetime,
  "PLR_ValidTill" datetime,
  "PRD_ID" integer
)
;
CREATE TABLE "PaymentTerm" (
  "PT_Desc" nvarchar,
  "PT_Due" integer,
  "PT_EOM" integer,
  "PT_GenerateReceivable" integer,
  "PT_ID" integer PRIMARY KEY,
  "PT_IntType" integer,
  "PT_LReserved" integer,
  "PT_NReserved" decimal,
  "PT_RealID" nvarchar,
  "PT_TReserved" nvarchar
)
;
CREATE TABLE "DailyStartEndPoint" (
  "DSEP_Date" datetime,
  "DSEP_DayStartInMinutes" integer,
  "DSEP_EndPoint" nvarchar,
  "DSEP_StartPoint" nvarchar,
  "USR_ID" integer
)
;
CREATE TABLE "EventUser" (
  "APP_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "CustomerSTParentChildView" (
  "childcusid" integer,
  "parentcusid" integer,
  "salesteamid" integer
)
;
CREATE TABLE "Car" (
  "CAR_Added" datetime,
  "CAR_CurrentMileage" integer,
  "CAR_Depot" nvarchar,
  "CAR_Description" nvarchar,
  "CAR_ID" integer PRIMARY KEY,
  "CAR_InitialMileage" integer,
  "CAR_LicensePlate" nvarchar,
  "CAR_LReserved" integer,
  "CAR_MaxVolume" decimal,
  "CAR_MaxWeight" decimal,
  "CAR_NReserved" decimal,
  "CAR_TReserved" nvarchar
)
;
CREATE TABLE "splitDiscDesc" (
  "discdescrow" nvarchar,
  "rowid" integer
)
;
CREATE TABLE "splitDiscDescRow" (
  "discountid" integer,
  "rowid" integer
)
;
CREATE TABLE "PrintingMonitoringsView" (
  "Monitoring internal id" integer,
  "Monitoring id" nvarchar,
  "Monitoring name" nvarchar,
  "Monitoring reserved text" nvarchar,
  "Monitoring reserved number" integer,
  "Monitoring reserved decimal number" decimal,
  "Monitoring codelist 1" nvarchar,
  "Monitoring codelist 1 internal id" integer,
  "Monitoring codelist 2" nvarchar,
  "Monitoring codelist 2 internal id" integer,
  "Monitoring codelist 3" nvarchar,
  "Monitoring codelist 3 internal id" integer,
  "Monitoring codelist 4" nvarchar,
  "Monitoring codelist 4 internal id" integer,
  "Monitoring codelist 5" nvarchar,
  "Monitoring codelist 5 internal id" integer,
  "Monitoring codelist 6" nvarchar,
  "Monitoring codelist 6 internal id" integer,
  "Answered at" datetime,
  "User internal id" integer,
  "Customer internal id" integer,
  "Appointment internal id" integer
)
;
CREATE TABLE "PrintingMonitoringAnswersView" (
  "Monitoring internal id" integer,
  "Question text" nvarchar,
  "Question id" nvarchar,
  "Question reserved text" nvarchar,
  "Question reserved number" integer,
  "Question reserved decimal number" decimal,
  "Question codelist 1" nvarchar,
  "Question codelist 1 internal id" integer,
  "Question codelist 2" nvarchar,
  "Question codelist 2 internal id" integer,
  "Question codelist 3" nvarchar,
  "Question codelist 3 internal id" integer,
  "Question codelist 4" nvarchar,
  "Question codelist 4 internal id" integer,
  "Question codelist 5" nvarchar,
  "Question codelist 5 internal id" integer,
  "Question codelist 6" nvarchar,
  "Question codelist 6 internal id" integer,
  "Question type" integer,
  "Answer text" nvarchar,
  "Multimedia answer storage filename" nvarchar,
  "Answer note" nvarchar,
  "Product internal id" integer
)
;
CREATE TABLE "MarkActUsage" (
  "CUS_ID" integer,
  "MA_ID" integer,
  "MAU_Uses" integer,
  "ORD_TID" integer
)
;
CREATE TABLE "PrintingPaymentHeaderView" (
  "Payment internal id" integer,
  "Payment type internal id" integer,
  "Sales team internal id" integer,
  "Sales team" nvarchar,
  "Customer internal id" integer,
  "Date created" datetime,
  "Creator internal id" integer,
  "Date cancelled" datetime,
  "Payment number" nvarchar,
  "Contact name" nvarchar,
  "Contact signature" nvarchar,
  "Total value without tax" decimal,
  "Total tax" decimal,
  "Check number" nvarchar,
  "Check date" datetime,
  "Bank name" nvarchar,
  "Check photo storage filename" nvarchar,
  "Pay-to customer internal id" integer
)
;
CREATE TABLE "LocationDataElement" (
  "LD_ID" integer,
  "LDE_ID" integer,
  "LDE_Type" integer,
  PRIMARY KEY ("LD_ID", "LDE_ID")
)
;
CREATE TABLE "PrintingStockMovesView" (
  "Stock move internal id" integer,
  "Stock move id" nvarchar,
  "Stock move type" integer,
  "Stock move date" datetime,
  "Stock move proposed date" datetime,
  "Stock move status" integer,
  "Stock move description" nvarchar,
  "Stock internal id" integer,
  "User internal id" integer,
  "Customer internal id" integer,
  "Appointment internal id" integer,
  "Warehouse clerk internal id" integer,
  "Stock move reserved text" nvarchar,
  "Stock move reserved number" integer,
  "Stock move reserved decimal number" decimal,
  "Replenishment order internal id" integer,
  "Compensation internal id" integer,
  "Stock move link GUID" nvarchar,
  "Route name" nvarchar,
  "Route number" nvarchar,
  "User signature" nvarchar,
  "User signature text" nvarchar,
  "Stock move note" nvarchar,
  "Route internal id" integer
)
;
CREATE TABLE "PrintingStockMoveItemsView" (
  "Stock move internal id" integer,
  "Stock move item internal id" integer,
  "Product quantity" decimal,
  "Product serial number" nvarchar,
  "Product TAG number" nvarchar,
  "Product internal id" integer,
  "Stock move item codelist 1" nvarchar,
  "Stock move item codelist 1 internal id" integer,
  "Stock move item codelist 2" nvarchar,
  "Stock move item codelist 2 internal id" integer,
  "Stock move item codelist 3" nvarchar,
  "Stock move item codelist 3 internal id" integer,
  "Stock move item codelist 4" nvarchar,
  "Stock move item codelist 4 internal id" integer,
  "Stock move item codelist 5" nvarchar,
  "Stock move item codelist 5 internal id" integer,
  "Stock move item codelist 6" nvarchar,
  "Stock move item codelist 6 internal id" integer,
  "Take away reason" nvarchar,
  "Take away reason internal id" integer,
  "Stock move item photo storage filename" nvarchar,
  "Stock move item note" nvarchar,
  "Stock move reason" nvarchar,
  "Stock move reason internal id" integer
)
;
CREATE TABLE "BookingSheetOrderRecipient" (
  "BSOH_ID" integer,
  "BSOR_Mail" nvarchar,
  "BSOR_RecipientName" nvarchar,
  "BSOR_Sent" datetime
)
;
CREATE TABLE "BookingSheetOrderProductGroupDiscount" (
  "BSDD_ID" integer,
  "BSOH_ID" integer,
  "BSOPG_DiscountValue" decimal,
  "BSPG_ID" integer
)
;
CREATE TABLE "ProductQuotaPerCustomerSnapshot" (
  "CUS_ID" integer,
  "PQ_ID" integer,
  "PQPCS_SpentAtCustomer" decimal
)
;
CREATE TABLE "ProductQuotaInTotalSnapshot" (
  "PQ_ID" integer,
  "PQITS_Spent" decimal
)
;
CREATE TABLE "ProductQuotaTerritorySnapshot" (
  "PQ_ID" integer,
  "PQTS_SpentOnTerritory" decimal,
  "TER_ID" integer
)
;
CREATE TABLE "TemporaryCostCenter" (
  "costcenterid" integer,
  "starttracking" datetime
)
;
CREATE TABLE "TemporaryPreviousStatusActivity" (
  "TAPP_ID" integer,
  "TAPP_STATUS" nvarchar
)
;
CREATE TABLE "PrintingCompensationsView" (
  "Compensation internal id" integer,
  "Compensation id" nvarchar,
  "Compensation number" nvarchar,
  "Required delivery date" datetime,
  "Delivery note" nvarchar,
  "Compensation status" integer,
  "Compensation type" integer,
  "Compensation type internal id" integer,
  "Bill to internal id" integer,
  "Ship to internal id" integer,
  "Payer internal id" integer,
  "Compensation value wo VAT" decimal,
  "Compensation value wo global discounts and VAT" decimal,
  "Total compensation value" decimal,
  "Compensation total weight" decimal,
  "Compensation total volume" decimal,
  "Customer signature" nvarchar,
  "Customer signature text" nvarchar,
  "Marked for settlement" integer,
  "Created at" datetime,
  "Accepted at" datetime,
  "Delivered at" datetime,
  "Cancelled at" datetime,
  "Cancelation id" nvarchar,
  "Compensation codelist 1" nvarchar,
  "Compensation codelist 1 internal id" integer,
  "Compensation codelist 2" nvarchar,
  "Compensation codelist 2 internal id" integer,
  "Compensation codelist 3" nvarchar,
  "Compensation codelist 3 internal id" integer,
  "Compensation codelist 4" nvarchar,
  "Compensation codelist 4 internal id" integer,
  "Compensation codelist 5" nvarchar,
  "Compensation codelist 5 internal id" integer,
  "Compensation codelist 6" nvarchar,
  "Compensation codelist 6 internal id" integer,
  "User internal id" integer,
  "Customer internal id" integer,
  "Wholesaler internal id" integer,
  "Appointment internal id" integer,
  "Sales team internal id" integer,
  "Sales team" nvarchar,
  "Compensation PO number" nvarchar,
  "Compensation reserved text" nvarchar,
  "Compensation reserved number" integer,
  "Compensation reserved decimal number" decimal,
  "Compensation note" nvarchar
)
;
CREATE TABLE "PrintingCompensationsItemsView" (
  "Compensation internal id" integer,
  "Compensation item internal id" integer,
  "Compensated item internal id" integer,
  "Compensation item type" integer,
  "Compensation item sequence number" integer,
  "Compensation product internal id" integer,
  "Compensation product name" nvarchar,
  "Product long name" nvarchar,
  "Compensating quantity" decimal,
  "Compensating UOM" nvarchar,
  "Compensating UOM weight" decimal,
  "Compensating UOM volume" decimal,
  "Eaches per ordered UOM" decimal,
  "Price per each" decimal,
  "Compensation item VAT rate" decimal,
  "Compensation item VAT" decimal,
  "Compensation item VAT rate 2" decimal,
  "Compensation item VAT 2" decimal,
  "Compensation item VAT rate 3" decimal,
  "Compensation item VAT 3" decimal,
  "Compensation item value wo VAT" decimal,
  "Compensation item value wo discounts and VAT" decimal,
  "Compensation item reason" nvarchar,
  "Compensation item reason internal id" integer,
  "Compensation item codelist 1" nvarchar,
  "Compensation item codelist 1 internal id" integer,
  "Compensation item codelist 2" nvarchar,
  "Compensation item codelist 2 internal id" integer,
  "Compensation item codelist 3" nvarchar,
  "Compensation item codelist 3 internal id" integer,
  "Compensation item codelist 4" nvarchar,
  "Compensation item codelist 4 internal id" integer,
  "Compensation item codelist 5" nvarchar,
  "Compensation item codelist 5 internal id" integer,
  "Compensation item codelist 6" nvarchar,
  "Compensation item codelist 6 internal id" integer,
  "Compensation item reserved text" nvarchar,
  "Compensation item reserved number" integer,
  "Compensation item reserved decimal number" decimal,
  "Compensation item note" nvarchar,
  "Confirmed quantity" decimal,
  "Confirmed unit" nvarchar,
  "Confirmed unit quantity" decimal,
  "Delivered quantity" decimal,
  "Delivered unit" nvarchar,
  "Delivered unit quantity" decimal
)
;
CREATE TABLE "PrintingDocumentBatchesView" (
  "Document internal id" integer,
  "Document item internal id" integer,
  "Document batch sequence number" integer,
  "Product batch" nvarchar,
  "Product quantity" decimal,
  "Best before date" datetime
)
;
CREATE TABLE "ProdDiscountLastRowValue" (
  "CUS_ID" integer,
  "ORD_Type_CL_ID" integer,
  "ORD_Type_CL_Key" nvarchar,
  "ORDR_Type_CL_ID" integer,
  "ORDR_Type_CL_Key" nvarchar,
  "PDLRV_Value" decimal,
  "PRD_ID" integer,
  "PRDD_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "PrintingOrdersView" (
  "Order internal id" integer,
  "Order id" nvarchar,
  "Order number" nvarchar,
  "Required delivery date" datetime,
  "Delivery note" nvarchar,
  "Order status" integer,
  "Order type" integer,
  "Order internal type" integer,
  "Order type internal id" integer,
  "Bill to internal id" integer,
  "Ship to internal id" integer,
  "Payer internal id" integer,
  "Delivery route internal id" integer,
  "Order value wo VAT" decimal,
  "Order value wo global discounts and VAT" decimal,
  "Total order value" decimal,
  "Order total weight" decimal,
  "Order total volume" decimal,
  "Customer signature" nvarchar,
  "Customer signature Text" nvarchar,
  "Cancelation id" nvarchar,
  "Order codelist 1" nvarchar,
  "Order codelist 1 internal id" integer,
  "Order codelist 2" nvarchar,
  "Order codelist 2 internal id" integer,
  "Order codelist 3" nvarchar,
  "Order codelist 3 internal id" integer,
  "Order codelist 4" nvarchar,
  "Order codelist 4 internal id" integer,
  "Order codelist 5" nvarchar,
  "Order codelist 5 internal id" integer,
  "Order codelist 6" nvarchar,
  "Order codelist 6 internal id" integer,
  "User internal id" integer,
  "Presale order route internal id" integer,
  "Customer internal id" integer,
  "Wholesaler internal id" integer,
  "Appointment internal id" integer,
  "Sales team" nvarchar,
  "Sales team internal id" integer,
  "Order PO number" nvarchar,
  "Order reserved text" nvarchar,
  "Order reserved number" integer,
  "Order reserved decimal number" decimal,
  "Order note" nvarchar,
  "Created at" datetime,
  "Accepted at" datetime,
  "Delivered at" datetime,
  "Cancelled at" datetime,
  "Shipping carrier" nvarchar,
  "Tracking code" nvarchar,
  "Tracking link" nvarchar
)
;
CREATE TABLE "PrintingOrdersVatRatesView" (
  "Order internal id" integer,
  "VAT type" integer,
  "VAT rate" decimal,
  "Total VAT per level" decimal,
  "VAT assessment base" decimal
)
;
CREATE TABLE "PrintingOrdersItemsView" (
  "Order internal id" integer,
  "Order item internal id" integer,
  "Order item sequence number" integer,
  "Product internal id" integer,
  "Product name" nvarchar,
  "Product long name" nvarchar,
  "Ordered quantity" decimal,
  "Ordered UOM" nvarchar,
  "Ordered UOM weight" decimal,
  "Ordered UOM volume" decimal,
  "Eaches per ordered UOM" decimal,
  "Price per each" decimal,
  "Order item VAT rate" decimal,
  "Order item VAT" decimal,
  "Order item VAT rate 2" decimal,
  "Order item VAT 2" decimal,
  "Order item VAT rate 3" decimal,
  "Order item VAT 3" decimal,
  "Order item value wo VAT" decimal,
  "Order item value wo discounts and VAT" decimal,
  "Campaign internal id" integer,
  "Campaign name" nvarchar,
  "Campaign product" nvarchar,
  "Order item type" integer,
  "Order item type internal id" integer,
  "Order item codelist 1" nvarchar,
  "Order item codelist 1 internal id" integer,
  "Order item codelist 2" nvarchar,
  "Order item codelist 2 internal id" integer,
  "Order item codelist 3" nvarchar,
  "Order item codelist 3 internal id" integer,
  "Order item codelist 4" nvarchar,
  "Order item codelist 4 internal id" integer,
  "Order item codelist 5" nvarchar,
  "Order item codelist 5 internal id" integer,
  "Order item codelist 6" nvarchar,
  "Order item codelist 6 internal id" integer,
  "Order item reserved text" nvarchar,
  "Order item reserved number" integer,
  "Order item reserved decimal number" decimal,
  "Order item note" nvarchar,
  "Confirmed quantity" decimal,
  "Confirmed unit" nvarchar,
  "Confirmed unit quantity" decimal,
  "Delivered quantity" decimal,
  "Delivered unit" nvarchar,
  "Delivered unit quantity" decimal,
  "Shipped quantity" decimal,
  "Shipped unit" nvarchar,
  "Shipped unit quantity" decimal,
  "Rejected quantity" decimal,
  "Rejected unit" nvarchar,
  "Rejected unit quantity" decimal,
  "Rejected reason" nvarchar,
  "Rejected reason internal id" integer,
  "Subtotal 1" decimal,
  "Subtotal 2" decimal,
  "Subtotal 3" decimal,
  "Subtotal 4" decimal,
  "Subtotal 5" decimal,
  "Shipping carrier" nvarchar,
  "Tracking code" nvarchar,
  "Tracking link" nvarchar
)
;
CREATE TABLE "PrintingOrderPartnerInfoView" (
  "Order internal id" integer,
  "Partner function" nvarchar,
  "Partner name" nvarchar,
  "Partner name 2" nvarchar,
  "Partner name 3" nvarchar,
  "Partner name 4" nvarchar,
  "Partner address 1" nvarchar,
  "Partner address 2" nvarchar,
  "Partner city" nvarchar,
  "Partner zip code" nvarchar,
  "Partner district" nvarchar,
  "Partner country" nvarchar,
  "Partner state" nvarchar
)
;
CREATE TABLE "PrintingOrderTabPaymentTermView" (
  "Document internal id" integer,
  "Payment term id" nvarchar,
  "Payment term description" nvarchar,
  "Payment term due" integer,
  "Payment term EOM" integer,
  "Payment term generate receivable" integer,
  "Payment term reserved text" nvarchar,
  "Payment term reserved number" integer,
  "Payment term reserved decimal number" decimal
)
;
CREATE TABLE "PrintingOrderItemComboMembersView" (
  "Order internal id" integer,
  "Order item internal id" integer,
  "Order item combo member internal id" integer,
  "Product internal id" integer,
  "Product name" nvarchar,
  "Product long name" nvarchar,
  "Ordered quantity" decimal,
  "Ordered UOM" nvarchar,
  "Eaches per ordered UOM" decimal,
  "Price per each" decimal,
  "Order item combo member VAT rate" decimal,
  "Order item combo member VAT" decimal,
  "Order item combo member VAT rate 2" decimal,
  "Order item combo member VAT 2" decimal,
  "Order item combo member VAT rate 3" decimal,
  "Order item combo member VAT 3" decimal,
  "Order item combo member value wo VAT" decimal,
  "Order item combo member value wo discounts and VAT" decimal
)
;
CREATE TABLE "PrintingOrderItemDeliveryDatesView" (
  "quantity" decimal,
  "Order internal id" integer,
  "Order item internal id" integer,
  "Delivery date" datetime
)
;
CREATE TABLE "PrintingPosAuditsView" (
  "POS audit internal id" integer,
  "POS audit date" datetime,
  "User internal id" integer,
  "Customer internal id" integer,
  "Appointment internal id" integer,
  "POS audit reserved text" nvarchar,
  "POS audit reserved number" integer,
  "POS audit reserved decimal number" decimal
)
;
CREATE TABLE "PrintingPosAuditItemsView" (
  "POS audit internal id" integer,
  "POS audit item internal id" integer,
  "Expected product quantity" decimal,
  "Product quantity" decimal,
  "Product serial number" nvarchar,
  "Product TAG number" nvarchar,
  "Product internal id" integer,
  "Form internal id" integer,
  "POS audit item photo storage filename" nvarchar,
  "Missing reason" nvarchar,
  "Missing reason internal id" integer
)
;
CREATE TABLE "PrintingBookingSheetOrderHeaderView" (
  "Booking sheet internal id" integer,
  "Booking sheet order header internal id" integer,
  "Booking sheet order PO number" nvarchar,
  "Booking sheet definition name" nvarchar,
  "Booking sheet definition type" integer,
  "Booking sheet order status" integer,
  "Booking sheet datetime" datetime,
  "Customer internal id" integer,
  "User internal id" integer,
  "Customer contact name" nvarchar,
  "Customer contact signature" nvarchar,
  "Booking sheet codelist 1" nvarchar,
  "Booking sheet codelist 1 internal id" integer,
  "Booking sheet codelist 2" nvarchar,
  "Booking sheet codelist 2 internal id" integer,
  "Booking sheet codelist 3" nvarchar,
  "Booking sheet codelist 3 internal id" integer,
  "Booking sheet codelist 4" nvarchar,
  "Booking sheet codelist 4 internal id" integer,
  "Booking sheet codelist 5" nvarchar,
  "Booking sheet codelist 5 internal id" integer,
  "Booking sheet codelist 6" nvarchar,
  "Booking sheet codelist 6 internal id" integer,
  "Booking sheet reserved text" nvarchar,
  "Booking sheet reserved number" integer,
  "Booking sheet reserved decimal number" decimal,
  "Booking sheet reserved text 2" nvarchar,
  "Booking sheet reserved number 2" integer,
  "Booking sheet reserved decimal number 2" decimal,
  "Booking sheet order header codelist 1" nvarchar,
  "Booking sheet order header codelist 1 internal id" integer,
  "Booking sheet order header codelist 2" nvarchar,
  "Booking sheet order header codelist 2 internal id" integer,
  "Booking sheet order header codelist 3" nvarchar,
  "Booking sheet order header codelist 3 internal id" integer,
  "Booking sheet order header codelist 4" nvarchar,
  "Booking sheet order header codelist 4 internal id" integer,
  "Booking sheet order header codelist 5" nvarchar,
  "Booking sheet order header codelist 5 internal id" integer,
  "Booking sheet order header codelist 6" nvarchar,
  "Booking sheet order header codelist 6 internal id" integer,
  "Booking sheet order header reserved text" nvarchar,
  "Booking sheet order header reserved number" integer,
  "Booking sheet order header reserved decimal number" decimal,
  "Booking sheet order header reserved text 2" nvarchar,
  "Booking sheet order header reserved number 2" integer,
  "Booking sheet order header reserved decimal number 2" decimal,
  "Booking sheet order header note" nvarchar,
  "Booking sheet suggested value wo VAT" decimal,
  "Booking sheet final value wo VAT" decimal
)
;
CREATE TABLE "AppointmentSubtype" (
  "APP_Type" integer,
  "AST_CustomerHQ" nvarchar,
  "AST_CustomerHQSalesTeam" nvarchar,
  "AST_ID" integer,
  "AST_Locked" integer,
  "GRP_IDCus" integer,
  "AST_SeqNo" integer
)
;
CREATE TABLE "SceneTypeCustomerList" (
  "CUS_ID" integer,
  "SCT_ID" integer
)
;
CREATE TABLE "CodelistAssignment" (
  "CA_MasterCL_ID" integer,
  "CA_MasterCL_Key" nvarchar,
  "CA_SlaveCL_ID" integer,
  "CA_SlaveCL_Key" nvarchar
)
;
CREATE TABLE "MarkActGroupScale" (
  "MAG_ID" integer,
  "MAGS_ID" integer,
  "MAGS_ScaleQty" integer,
  "MAGS_ScaleUnit" nvarchar,
  PRIMARY KEY ("MAG_ID", "MAGS_ID")
)
;
CREATE TABLE "PerfectStoreDef" (
  "PSD_AverageRating" nvarchar,
  "PSD_KPIDefinition" nvarchar,
  "SG_ID" integer,
  "SR_ID" integer
)
;
CREATE TABLE "StoreGroup" (
  "SG_ID" integer,
  "ST_ID" integer,
  "GRP_IDCus" integer,
  "SG_IntID" integer,
  "SG_SequenceNumber" integer,
  "SG_Name" nvarchar,
  "SG_Note" nvarchar
)
;
CREATE TABLE "StoreGroupCustomer" (
  "CUS_ID" integer,
  "SG_ID" integer
)
;
CREATE TABLE "Absence" (
  "ABS_AllDay" integer,
  "ABS_End" datetime,
  "ABS_ID" integer PRIMARY KEY,
  "ABS_Note" nvarchar,
  "ABS_Start" datetime,
  "ABS_Status" nvarchar,
  "ABS_Type" integer,
  "USR_ID" integer
)
;
CREATE TABLE "GamificationUserData" (
  "GUD_Data" nvarchar,
  "USR_ID" integer PRIMARY KEY
)
;
CREATE TABLE "GamificationKpiLastValue" (
  "GK_ID" integer PRIMARY KEY,
  "GKPILV_Value" decimal
)
;
CREATE TABLE "Gamification_ObjectKpiLastValue" (
  "GK_ID" integer,
  "GOKPILV_KPIValue" decimal,
  "GOKPILV_ObjectId" integer,
  "GOKPILV_ObjectType" integer,
  "USR_ID" integer,
  PRIMARY KEY ("USR_ID", "GK_ID", "GOKPILV_ObjectId", "GOKPILV_ObjectType")
)
;
CREATE TABLE "Message" (
  "MSG_Body" nvarchar,
  "MSG_Created" datetime,
  "MSG_Creator" integer,
  "MSG_HighPriority" integer,
  "MSG_ID" integer PRIMARY KEY,
  "MSG_RealID" nvarchar,
  "MSG_Subject" nvarchar,
  "MSG_Till" datetime,
  "ROU_ID" integer
)
;
CREATE TABLE "OperationLog" (
  "APP_ID" integer,
  "DEV_ID" integer,
  "OC_DefinitionRefID" integer,
  "OC_ID" integer,
  "OC_RefID" integer,
  "OL_ApplicationType" nvarchar,
  "OL_DateTime" datetime,
  "OL_ID" integer PRIMARY KEY,
  "OL_ID_Start" integer,
  "OL_Lat" float,
  "OL_Long" float,
  "OL_Note" nvarchar,
  "TRIP_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "SalesFolderTag_withFullTagView" (
  "SFT_FullTag" nvarchar,
  "SFT_ID" integer,
  "SFT_IDPath" nvarchar,
  "SFT_ParentId" integer,
  "SFT_Tag" nvarchar
)
;
CREATE TABLE "SalesFolderDocument" (
  "CUS_ID" integer,
  "GRP_IDCus" integer,
  "GRP_IDRoute" integer,
  "GRP_IDUsr" integer,
  "MA_ID" integer,
  "ROU_ID" integer,
  "SFD_AddedByUser" integer,
  "SFD_Description" nvarchar,
  "SFD_FileCreated" datetime,
  "SFD_FileName" nvarchar,
  "SFD_FileUpdated" datetime,
  "SFD_ID" integer PRIMARY KEY,
  "SFD_IntType" integer,
  "SFD_Size" integer,
  "SFD_Thumbnail_StorageFileName" nvarchar,
  "SFD_Url" nvarchar,
  "SFD_ValidFrom" datetime,
  "SFD_ValidTill" datetime,
  "USR_ID" integer
)
;
CREATE TABLE "SecurityRole" (
  "HOC_ID" integer,
  "SR_Description" nvarchar,
  "SR_ID" integer PRIMARY KEY,
  "SR_Name" nvarchar,
  "SR_SeqNo" integer,
  "SR_SystemRole" integer
)
;
CREATE TABLE "DocLib" (
  "DL_Flags" integer,
  "DL_ID" integer PRIMARY KEY,
  "DL_IntType" integer,
  "DL_Keywords" nvarchar,
  "DL_LastConChange" datetime,
  "DL_Name" nvarchar,
  "DL_Note" nvarchar,
  "DL_RealID" nvarchar,
  "DL_RefID" integer,
  "DL_RefID2" nvarchar,
  "DL_RefTab" nvarchar,
  "DL_StorageFileName" nvarchar,
  "DL_Type" integer
)
;
CREATE TABLE "DocLibST" (
  "DL_ID" integer,
  "DLST_Flags" integer,
  "ST_ID" integer
)
;
CREATE TABLE "HamOptionItemDef" (
  "HOD_ID" integer,
  "HOID_Default" integer,
  "HOID_ID" integer,
  "HOID_IntID" integer
)
;
CREATE TABLE "HamOptionDef" (
  "HOD_ID" integer,
  "HOD_Global" integer,
  "HOD_IntID" integer
)
;
CREATE TABLE "TemporarySelectedReceivable" (
  "iscredit" integer,
  "isfiltered" integer,
  "isselected" integer,
  "isvisible" integer,
  "receivableinternalid" integer,
  "receivablepaymentinternalid" integer
)
;
CREATE TABLE "PrintingReceivablePaymentsView" (
  "Receivable payment internal id" integer,
  "Receivable payment sequence number" integer,
  "Payment realized date and time" datetime,
  "Total amount for whole payment" decimal,
  "Payment status" integer,
  "Storno number" nvarchar,
  "Payment storned date and time" datetime,
  "Payment was printed" integer,
  "Customer internal id" integer,
  "User internal id" integer,
  "Trip internal id" integer
)
;
CREATE TABLE "PrintingReceivablePaymentItemsView" (
  "Receivable payment internal id" integer,
  "Receivable internal id" integer,
  "Total amount for item" decimal
)
;
CREATE TABLE "PrintingReceivablesView" (
  "note" nvarchar,
  "Receivable internal id" integer,
  "Receivable id" nvarchar,
  "Overall sum claimed" decimal,
  "Overall sum paid" decimal,
  "Receivable internal type" integer,
  "Issue date" integer,
  "Due date" datetime,
  "Date and time paid" datetime,
  "Order number" nvarchar,
  "Order delivery date" datetime,
  "Order bill date" datetime,
  "Order creators name" nvarchar,
  "Receivable flags" integer,
  "Receivable reserved text" nvarchar,
  "Receivable reserved number" integer,
  "Receivable reserved decimal number" decimal,
  "Receivable codelist 1" nvarchar,
  "Receivable codelist 1 internal id" integer,
  "Receivable codelist 2" nvarchar,
  "Receivable codelist 2 internal id" integer,
  "Receivable codelist 3" nvarchar,
  "Receivable codelist 3 internal id" integer,
  "Receivable codelist 4" nvarchar,
  "Receivable codelist 4 internal id" integer,
  "Receivable codelist 5" nvarchar,
  "Receivable codelist 5 internal id" integer,
  "Receivable codelist 6" nvarchar,
  "Receivable codelist 6 internal id" integer,
  "Invoice number" nvarchar,
  "Delivery number" nvarchar,
  "Return number" nvarchar,
  "Customer internal id" integer,
  "Payer internal id" integer
)
;
CREATE TABLE "PrintingCashRegistersView" (
  "Cash register internal id" integer,
  "Cash register name" nvarchar,
  "Cash balance" decimal,
  "Payment type" integer,
  "User internal id" integer
)
;
CREATE TABLE "PrintingCashRegisterItemsView" (
  "description" nvarchar,
  "note" nvarchar,
  "Cash register internal id" integer,
  "Cash register item internal id" integer,
  "Cash realization datetime" datetime,
  "Total ammount" decimal,
  "Total ammount in system currency" decimal,
  "Check number" nvarchar,
  "Check date" datetime,
  "Cash register item reserved text" nvarchar,
  "Cash register item reserved number" integer,
  "Cash register item reserved decimal number" decimal,
  "Direct sale internal id" integer,
  "Receivable payment internal id" integer,
  "Emitting entity" nvarchar,
  "Document photo storage filename" nvarchar,
  "Deposit internal id" integer
)
;
CREATE TABLE "PrintingCashRegisterItemBankNoteView" (
  "Cash register internal id" integer,
  "Cash register item internal id" integer,
  "Bank note id" nvarchar,
  "Bank note description" nvarchar,
  "Bank note value" decimal,
  "Bank note quantity" decimal
)
;
CREATE TABLE "PrintingDepositsView" (
  "Deposit internal id" integer,
  "Trip internal id" integer,
  "User signature" nvarchar
)
;
CREATE TABLE "PrintingPaymentTypesView" (
  "Payment type internal id" integer,
  "Payment type name" nvarchar,
  "Payment type id" nvarchar,
  "Is paid by check" integer,
  "Minimum value" decimal,
  "Maximum value" decimal,
  "Minimum check digit count" integer,
  "Maximum check digit count" integer
)
;
CREATE TABLE "PrintingPaymentTaxesView" (
  "Payment internal id" integer,
  "Payment item internal id" integer,
  "Customer VAT level" nvarchar,
  "Product VAT level" nvarchar,
  "Tax percentage" decimal,
  "Tax value" decimal,
  "Product vat codelist internal id" integer,
  "Customer vat level codelist internal id" integer
)
;
CREATE TABLE "NoticeRecipient" (
  "CUS_ID" integer,
  "NTC_ID" integer
)
;
CREATE TABLE "LocationDataPOS" (
  "LD_ID" integer,
  "LDP_Type" integer
)
;
CREATE TABLE "DistributionListMember" (
  "DISTL_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "AssortmentHistoryFE" (
  "AFH_AssortmentStatus" integer,
  "ASS_ID" integer,
  "ASSH_ID" integer,
  "HIE_ID_Category" integer,
  "HIE_ID_Typology" integer,
  "HIN_ID_Category" integer,
  "HIN_ID_Typology" integer,
  "HIN_ID_TypologyRequest" integer,
  "MTA_ID" integer,
  "PRC_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "ClassificationNode" (
  "CH_ID" integer,
  "CHN_ID" integer PRIMARY KEY,
  "CHN_IDPath" nvarchar,
  "CHN_Name" nvarchar,
  "CHN_RealID" nvarchar,
  "CHN_Super_Id" integer
)
;
CREATE TABLE "BookingSheetProductGroup" (
  "BS_ID" integer,
  "BSPG_CL1" integer,
  "BSPG_CL2" integer,
  "BSPG_CL3" integer,
  "BSPG_CL4" integer,
  "BSPG_CL5" integer,
  "BSPG_CL6" integer,
  "BSPG_DiscountType" nvarchar,
  "BSPG_ID" integer PRIMARY KEY,
  "BSPG_JoinedGroupsID" nvarchar,
  "BSPG_LReserved" integer,
  "BSPG_LReserved2" integer,
  "BSPG_Name" nvarchar,
  "BSPG_NReserved" decimal,
  "BSPG_NReserved2" decimal,
  "BSPG_PackagingUnit" nvarchar,
  "BSPG_RebateCap" integer,
  "BSPG_TReserved" nvarchar,
  "BSPG_TReserved2" nvarchar
)
;
CREATE TABLE "PrintingAppliedDiscountsView" (
  "Document internal id" integer,
  "Document item internal id" integer,
  "Discount sequence id" nvarchar,
  "Discount type" integer,
  "Discount internal id" integer,
  "Discount description" nvarchar,
  "Discount value type" integer,
  "Discount value" decimal,
  "Calculated discount" integer
)
;
CREATE TABLE "PrintingBookingSheetProductsView" (
  "quantity" decimal,
  "Booking sheet order header internal id" integer,
  "Booking sheet product group internal id" integer,
  "Product internal id" integer,
  "Booking sheet product name" nvarchar,
  "Booking sheet product long name" nvarchar,
  "Booking sheet suggested ordered quantity" decimal,
  "Booking sheet final ordered quantity" decimal,
  "Packaging unit" nvarchar,
  "Suggested discount value" decimal,
  "Final discount value" decimal,
  "Discount value" decimal,
  "Date of payment" datetime,
  "Booking sheet order item codelist 1" nvarchar,
  "Booking sheet order item codelist 1 internal id" integer,
  "Booking sheet order item codelist 2" nvarchar,
  "Booking sheet order item codelist 2 internal id" integer,
  "Booking sheet order item codelist 3" nvarchar,
  "Booking sheet order item codelist 3 internal id" integer,
  "Booking sheet order item codelist 4" nvarchar,
  "Booking sheet order item codelist 4 internal id" integer,
  "Booking sheet order item codelist 5" nvarchar,
  "Booking sheet order item codelist 5 internal id" integer,
  "Booking sheet order item codelist 6" nvarchar,
  "Booking sheet order item codelist 6 internal id" integer,
  "Booking sheet order item reserved text" nvarchar,
  "Booking sheet order item reserved number" integer,
  "Booking sheet order item reserved decimal number" decimal,
  "Booking sheet order item reserved text 2" nvarchar,
  "Booking sheet order item reserved number 2" integer,
  "Booking sheet order item reserved decimal number 2" decimal,
  "Price per each" decimal,
  "Booking sheet item suggested value wo VAT" decimal,
  "Booking sheet item final value wo VAT" decimal
)
;
CREATE TABLE "PrintingBookingSheetProductDeliveryDatesView" (
  "quantity" decimal,
  "Booking sheet order header internal id" integer,
  "Booking sheet product group internal id" integer,
  "Product internal id" integer,
  "Booking sheet order row delivery date internal id" integer,
  "Delivery date" datetime
)
;
CREATE TABLE "ProdDiscountProductAssignment" (
  "PRD_ID" integer,
  "PRDD_ID" integer
)
;
CREATE TABLE "SceneType" (
  "SCT_ID" integer PRIMARY KEY,
  "SCT_Name" nvarchar,
  "SCT_RealID" nvarchar,
  "GRP_IDCus" integer,
  "SCT_CustomerHQ" nvarchar
)
;
CREATE TABLE "MonitoringTarget" (
  "GRP_IDCus" integer,
  "MT_CustomerHQ" nvarchar,
  "MT_Description" nvarchar,
  "MT_ID" integer,
  "MT_IntType" integer,
  "MT_ValidFrom" datetime,
  "MT_ValidTill" datetime,
  "MTD_ID" integer
)
;
CREATE TABLE "MonitoringTargetCustomer" (
  "CUS_ID" integer,
  "MT_ID" integer
)
;
CREATE TABLE "MonitoringTargetValuePRC" (
  "MT_ID" integer,
  "MTTVPRC_TargetValue" decimal,
  "PRC_ID" integer
)
;
CREATE TABLE "PaymentTypeAssignment" (
  "CUS_ID" integer,
  "PMTT_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "RecommendationTypeFormAssignment" (
  "FRM_ID" integer,
  "RECT_ID" integer
)
;
CREATE TABLE "FormQuestionAttachment" (
  "FQ_ID" integer,
  "FQA_Attachment_StorageFileName" nvarchar,
  "FQA_AttachmentName" nvarchar,
  "FQA_ID" integer,
  PRIMARY KEY ("FQ_ID", "FQA_ID")
)
;
CREATE TABLE "CustomerBillTo" (
  "CBT_BillTo" nvarchar,
  "CBT_Default" integer,
  "CUS_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "CustomerShipTo" (
  "CSH_Default" integer,
  "CSH_ShipTo" nvarchar,
  "CUS_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "CusAddress" (
  "CUS_ID" integer,
  "CUSA_Addr1" nvarchar,
  "CUSA_Addr2" nvarchar,
  "CUSA_City" nvarchar,
  "CUSA_Country" nvarchar,
  "CUSA_Default" integer,
  "CUSA_District" nvarchar,
  "CUSA_State" nvarchar,
  "CUSA_Zip" nvarchar,
  "CUSA_ID" integer PRIMARY KEY
)
;
CREATE TABLE "AbsenceLog" (
  "ABS_ID" integer,
  "ABSL_Date" datetime,
  "ABSL_GUID" uniqueidentifier,
  "ABSL_Note" nvarchar,
  "ABSL_Status" nvarchar,
  "USR_ID" integer
)
;
CREATE TABLE "TemporarySentMessages" (
  "MSG_ID" integer
)
;
CREATE TABLE "MessageAttachment" (
  "MSG_ID" integer,
  "MSGA_ID" integer,
  "MSGA_Name" nvarchar,
  "MSGA_StorageFileName" nvarchar,
  PRIMARY KEY ("MSG_ID", "MSGA_ID")
)
;
CREATE TABLE "ProductIdMappingView" (
  "customerid" integer,
  "productexternalid" integer,
  "productid" integer,
  "salesteamid" integer
)
;
CREATE TABLE "PrivacyPolicyConfirmation" (
  "CUS_ID" integer,
  "PPC_Confirmed" datetime,
  "PPC_ID" integer PRIMARY KEY,
  "USR_ID" integer
)
;
CREATE TABLE "SalesFolderDocumentTag" (
  "SFD_ID" integer,
  "SFT_ID" integer
)
;
CREATE TABLE "SecurityRolePermission" (
  "SR_ID" integer,
  "SRP_AccessLevel" nvarchar,
  "SRP_ObjectID" nvarchar,
  PRIMARY KEY ("SR_ID", "SRP_ObjectID")
)
;
CREATE TABLE "Planogram" (
  "GRP_IDCus" integer,
  "PLG_CL1" integer,
  "PLG_CL2" integer,
  "PLG_CL3" integer,
  "PLG_CL4" integer,
  "PLG_CL5" integer,
  "PLG_CL6" integer,
  "PLG_ID" integer PRIMARY KEY,
  "PLG_LReserved" integer,
  "PLG_Name" nvarchar,
  "PLG_NReserved" decimal,
  "PLG_Photo" nvarchar,
  "PLG_RealID" nvarchar,
  "PLG_Thumbnail" blob,
  "PLG_TReserved" nvarchar,
  "PLG_ValidFrom" datetime,
  "PLG_ValidTill" datetime,
  "ST_ID" integer,
  "PLG_CustomerHQ" nvarchar,
  "HIN_ID" integer,
  "HIE_ID" integer
)
;
CREATE TABLE "EditablePlanograms" (
  "APP_ID" integer,
  "PLG_ID" integer
)
;
CREATE TABLE "TaskAppointmentTypeAssignment" (
  "APP_Type" integer,
  "TD_ID" integer
)
;
CREATE TABLE "EditableTaskDefinitions" (
  "TD_ID" integer
)
;
CREATE TABLE "OrderRelatedInvoices" (
  "ORI_InvoiceID" nvarchar,
  "ORI_OrderInternalID" integer
)
;
CREATE TABLE "EditablePayments" (
  "PMT_ID" integer
)
;
CREATE TABLE "CheckPaymentNumberHistory" (
  "CHPMT_Number" nvarchar
)
;
CREATE TABLE "BookingSheetProductDelDate" (
  "BSPDD_DeliveryDate" datetime,
  "BSPDD_ID" integer,
  "BSPG_ID" integer,
  "PRD_ID" integer,
  PRIMARY KEY ("BSPG_ID", "PRD_ID", "BSPDD_ID")
)
;
CREATE TABLE "BookingSheetIncentiveProduct" (
  "BS_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "ProductQuota" (
  "GRP_IDCus" integer,
  "PQ_CustomerHQ" integer,
  "PQ_DisplayUnit" nvarchar,
  "PQ_ID" integer PRIMARY KEY,
  "PQ_IntType" integer,
  "PQ_RealID" nvarchar,
  "PQ_ValidFrom" datetime,
  "PQ_ValidTill" datetime,
  "PQ_Value" decimal,
  "PRD_ID" integer,
  "TER_ID" integer
)
;
CREATE TABLE "SalesFolderDocumentStatusByUser" (
  "SFD_ID" integer,
  "SFDSU_OpenedAt" datetime,
  "USR_ID" integer
)
;
CREATE TABLE "EditableDriversLogs" (
  "CB_ID" integer
)
;
CREATE TABLE "PrintingBookingSheetGroupsView" (
  "quantity" decimal,
  "unit" decimal,
  "Booking sheet order header internal id" integer,
  "Booking sheet product group internal id" integer,
  "Discount value" decimal,
  "Joined group id" nvarchar,
  "Booking sheet product group codelist 1" nvarchar,
  "Booking sheet product group codelist 1 internal id" integer,
  "Booking sheet product group codelist 2" nvarchar,
  "Booking sheet product group codelist 2 internal id" integer,
  "Booking sheet product group codelist 3" nvarchar,
  "Booking sheet product group codelist 3 internal id" integer,
  "Booking sheet product group codelist 4" nvarchar,
  "Booking sheet product group codelist 4 internal id" integer,
  "Booking sheet product group codelist 5" nvarchar,
  "Booking sheet product group codelist 5 internal id" integer,
  "Booking sheet product group codelist 6" nvarchar,
  "Booking sheet product group codelist 6 internal id" integer,
  "Booking sheet product group reserved text" nvarchar,
  "Booking sheet product group reserved number" integer,
  "Booking sheet product group reserved decimal number" decimal,
  "Booking sheet product group reserved text 2" nvarchar,
  "Booking sheet product group reserved number 2" integer,
  "Booking sheet product group reserved decimal number 2" decimal
)
;
CREATE TABLE "TABID" (
  "DEV_ID" integer,
  "TB_ACTUALID" integer,
  "TB_ID" integer PRIMARY KEY,
  "TB_MAXID" integer,
  "TB_MINID" integer,
  "tb_name" nvarchar
)
;
CREATE TABLE "CustomerListingNode" (
  "hieid" integer,
  "hinid" integer
)
;
CREATE TABLE "ContractTypeLocalization" (
  "CT_ID" integer,
  "CTL_ID" integer,
  "CTL_Language" nvarchar,
  "FRM_ID" integer,
  PRIMARY KEY ("CT_ID", "CTL_ID")
)
;
CREATE TABLE "ContractType" (
  "CT_AllowUploadAttachmentOnFE" integer,
  "CT_AllowUploadContractDocumentOnFE" integer,
  "CT_DefaultValidFrom" datetime,
  "CT_DefaultValidTill" datetime,
  "CT_Description" nvarchar,
  "CT_ID" integer PRIMARY KEY,
  "CT_RealID" nvarchar,
  "CT_ValidityRequired" integer,
  "ST_ID" integer
)
;
CREATE TABLE "ApprovalItemUserAssignment" (
  "AI_ID" integer,
  "AIUA_PrimaryAssignment" integer,
  "USR_ID" integer
)
;
CREATE TABLE "NonWorkingDay" (
  "NWD_Day" datetime
)
;
CREATE TABLE "NonWorkingDayException" (
  "NWD_Day" datetime,
  "SR_ID" integer,
  "ST_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "WeekendException" (
  "SR_ID" integer,
  "ST_ID" integer,
  "USR_ID" integer,
  "WE_WeekendDay" integer
)
;
CREATE TABLE "MonitoringDefRowDependency" (
  "MTD_ID" integer,
  "MTDR_ID_Depending" integer,
  "MTDR_ID_Source" integer,
  "MTDRD_AnswerDefinition" nvarchar
)
;
CREATE TABLE "MonitoringLastAnswerProdCat" (
  "CUS_ID" integer,
  "MLA_LastAnswer" nvarchar,
  "MLA_LastAnswerDate" datetime,
  "MTD_ID" integer,
  "MTDR_ID" integer,
  "PRC_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "MonitoringLastAnswerBrandHierarchy" (
  "CUS_ID" integer,
  "HIE_ID" integer,
  "HIN_ID" integer,
  "MLA_LastAnswer" nvarchar,
  "MLA_LastAnswerDate" datetime,
  "MTD_ID" integer,
  "MTDR_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "MonitoringLastAnswerProductClassification" (
  "CL_ID" integer,
  "CL_KEY" integer,
  "CUS_ID" integer,
  "MLA_LastAnswer" nvarchar,
  "MLA_LastAnswerDate" datetime,
  "MTD_ID" integer,
  "MTDR_ID" integer,
  "USR_ID" integer
)
;
CREATE TABLE "MonitoringDefAttachment" (
  "MTD_ID" integer,
  "MTDA_ID" integer,
  "MTDA_Name" nvarchar,
  "MTDA_StorageFileName" nvarchar,
  PRIMARY KEY ("MTD_ID", "MTDA_ID")
)
;
CREATE TABLE "RouteCustomer" (
  "CUS_ID" integer,
  "ROU_ID" integer
)
;
CREATE TABLE "MapCusID" (
  "CUS_ID" integer,
  "DST_ID" integer,
  "MC_CusID" nvarchar,
  "MC_ID" integer PRIMARY KEY,
  "MC_Note" nvarchar,
  "MC_RealID" nvarchar,
  "MC_Type" integer
)
;
CREATE TABLE "WholesalerProductcode" (
  "WPC_VALUE" decimal,
  "CUS_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "ComboProductCondition" (
  "CPC_ID" integer PRIMARY KEY,
  "CPC_IntType" nvarchar,
  "CPC_MaxQty" decimal,
  "CPC_PackagingUnit" nvarchar,
  "GRP_IDCus" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "OperationCodes" (
  "OC_Flags" integer,
  "OC_ID" integer PRIMARY KEY
)
;
CREATE TABLE "Stock" (
  "DST_ID" integer,
  "STO_ID" integer PRIMARY KEY,
  "STO_Name" nvarchar,
  "STO_RealID" nvarchar,
  "STO_Type" integer,
  "USR_ID" integer
)
;
CREATE TABLE "PlanogramCompSurvey2ST" (
  "FRM_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "RecommendationCategory" (
  "RECC_ID" integer PRIMARY KEY,
  "RECC_Name" nvarchar
)
;
CREATE TABLE "AppointmentStepRecommendationAssignment" (
  "AS_ID" integer,
  "RECC_ID" integer,
  "RECT_ID" integer
)
;
CREATE TABLE "Upload_Blob" (
  "BT_StorageFileName" nvarchar
)
;
CREATE TABLE "PrintTemplate" (
  "PT_Compatibility" nvarchar,
  "PT_FriendlyName" nvarchar,
  "PT_ID" integer PRIMARY KEY,
  "PT_Name" nvarchar,
  "PT_Type" nvarchar,
  "PT_Format" nvarchar
)
;
CREATE TABLE "PrintTemplateVersion" (
  "PTV_MajorVersion" integer,
  "PTV_MinorVersion" integer,
  "PTV_Data" blob,
  "PT_ID" integer
)
;
CREATE TABLE "TargetAchievement" (
  "TAA_ACHIEVEMENT" decimal,
  "TAA_DAILYNEED" decimal,
  "TAA_FROM" datetime,
  "TAA_ID" integer PRIMARY KEY,
  "TAA_LASTRECALC" datetime,
  "TAA_PREDICTION" decimal,
  "TAA_TARGET" integer,
  "TAA_Till" datetime,
  "TAA_WEIGHT" integer,
  "TAD_ID" integer,
  "TER_ID" integer
)
;
CREATE TABLE "TargetDef" (
  "TAD_Subject" nvarchar,
  "TAD_ID" integer,
  "TAD_Group" integer,
  "TAD_FROM" datetime,
  "TAD_TargetUnitDescription" nvarchar,
  "TAD_Till" datetime
)
;
CREATE TABLE "HamOptGlbConfig" (
  "HOD_ID" integer,
  "HOID_ID" integer
)
;
CREATE TABLE "HamOptConfigItem" (
  "HOC_ID" integer,
  "HOD_ID" integer,
  "HOID_ID" integer
)
;
CREATE TABLE "CustomerPARLevel" (
  "CPL_Quantity" decimal,
  "CUS_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "CashRegisterItemBankNote" (
  "CR_ID" integer,
  "CRI_ID" integer,
  "CRIB_Description" nvarchar,
  "CRIB_ID" integer,
  "CRIB_Quantity" decimal,
  "CRIB_Value" decimal
)
;
CREATE TABLE "Deposit" (
  "DEP_ID" integer,
  "DEP_Signature" nvarchar,
  "TRIP_ID" integer
)
;
CREATE TABLE "MonitoringDefSceneTypes" (
  "MTD_ID" integer,
  "SCT_ID" integer
)
;
CREATE TABLE "SceneTypeProductList" (
  "PRD_ID" integer,
  "SCT_ID" integer
)
;
CREATE TABLE "LocationProductQuestion" (
  "LPQ_AnswerByScanner" integer,
  "LPQ_FieldID" nvarchar,
  "LPQ_ID" integer PRIMARY KEY,
  "LPQ_LReserved" integer,
  "LPQ_Mandatory" integer,
  "LPQ_NReserved" decimal,
  "LPQ_QuestionText" nvarchar,
  "LPQ_SequenceNumber" integer,
  "LPQ_TReserved" nvarchar,
  "ST_ID" integer
)
;
CREATE TABLE "LocationProductQuestionItem" (
  "LPQ_ID" integer,
  "LPQI_ID" integer,
  "LPQI_ItemText" nvarchar,
  "LPQI_SequenceNumber" integer
)
;
CREATE TABLE "FormRowValidation" (
  "FQ_ID" integer,
  "FRM_ID" integer,
  "FRV_Type" integer,
  "FRV_ValidationFunction" nvarchar,
  "FRV_ValidationMessage" nvarchar
)
;
CREATE TABLE "AppointmentTypeDuration" (
  "ATD_Duration" integer,
  "APP_Type" integer,
  "CUS_ID" integer
)
;
CREATE TABLE "Classification" (
  "CH_ID" integer PRIMARY KEY,
  "CH_Name" nvarchar,
  "CH_RealId" nvarchar
)
;
CREATE TABLE "ClassificationST" (
  "CH_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "BookingSheetDiscountDef" (
  "BSDD_DiscountValue" decimal,
  "BSDD_ID" integer,
  "BSDD_MinQty" decimal,
  "BSPG_ID" integer,
  PRIMARY KEY ("BSPG_ID", "BSDD_ID")
)
;
CREATE TABLE "BookingSheetAttachment" (
  "BS_ID" integer,
  "BSA_ID" integer,
  "BSA_Name" nvarchar,
  "BSA_StorageFileName" nvarchar,
  PRIMARY KEY ("BS_ID", "BSA_ID")
)
;
CREATE TABLE "GenInfoTST" (
  "GIT_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "ProductQuotaTerritoryAssignment" (
  "PQTA_TerritoryKeeps" decimal,
  "TER_ID" integer,
  "PQ_ID" integer
)
;
CREATE TABLE "customerProductCodeRow" (
  "PRD_ID" integer
)
;
CREATE TABLE "RecommendationTypeFormRowAction" (
  "FQ_ID" integer,
  "FRM_ID" integer,
  "RTFRA_Action" nvarchar,
  "RTFRA_Condition" nvarchar
)
;
CREATE TABLE "SBTAudit" (
  "APP_ID" integer
)
;
CREATE TABLE "AppointmentSubtypeCustomer" (
  "AST_ID" integer,
  "CUS_ID" integer
)
;
CREATE TABLE "ComboProductQtyPerActivityView" (
  "APP_ID" integer,
  "atomicunitsold" decimal,
  "CPC_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "ComboProductQtyPerCustomerView" (
  "atomicunitsold" decimal,
  "CPC_ID" integer,
  "CUS_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "TabIDConfig" (
  "tb_name" nvarchar,
  "TBC_Prefix" nvarchar
)
;
CREATE TABLE "NoticeRouteAvailability" (
  "NTC_ID" integer,
  "ROU_ID" integer
)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchAttachment" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchBookingSheetDefinition" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchClassificationNode" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchCustomer" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchCustomerModificationRequest" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchDistributionList" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchForm" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchGroup" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchMessage" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchMonitoringDefinition" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchOrder" USING fts5(Order_ID, Order_PONumber, Wholesaler_name)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchPayment" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchProduct" USING fts5(PRD_REALID, PRD_NAME, PRD_LONGNAME, PRD_PLU, PRD_NOTE, PRD_TRESERVED, PRD_TRESERVED2)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchReceivablePayment" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchRecommendation" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchSalesFolderDocument" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchSalesFolderLabelNode" USING fts5(Text)
;
-- Full-text index whose rowid is the searched row's key; sync fills it.
CREATE VIRTUAL TABLE "FullTextSearchTask" USING fts5(Text)
;
