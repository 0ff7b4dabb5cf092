-- Client database: one table per table the business and application layers read or write (plainest form, no data).
CREATE TABLE "CodeList" (
  "cl_color" nvarchar,
  "cl_flags" integer,
  "cl_id" integer,
  "cl_key" integer,
  "cl_lparam" integer,
  "cl_lreserved" integer,
  "cl_nparam" decimal,
  "cl_nreserved" decimal,
  "cl_seqno" integer,
  "cl_tparam" nvarchar,
  "cl_treserved" nvarchar,
  "CL_Other" nvarchar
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
  "prc_id" integer,
  "prc_idpath" nvarchar,
  "prc_name" nvarchar,
  "prc_super_id" integer,
  "PRC_SeqNo" integer
)
;
CREATE TABLE "Product" (
  "prc_id" integer,
  "prd_cl1" integer,
  "prd_cl10" integer,
  "prd_cl11" integer,
  "prd_cl12" integer,
  "prd_cl2" integer,
  "prd_cl3" integer,
  "prd_cl4" integer,
  "prd_cl5" integer,
  "prd_cl6" integer,
  "prd_cl7" integer,
  "prd_cl8" integer,
  "prd_cl9" integer,
  "prd_comboproduct" integer,
  "prd_defaultpackagingunit" nvarchar,
  "prd_euclass" nvarchar,
  "prd_facingwidth" decimal,
  "prd_flags" integer,
  "prd_id" integer,
  "prd_longname" nvarchar,
  "prd_minimalpackagingunit" nvarchar,
  "prd_name" nvarchar,
  "prd_price" decimal,
  "prd_price2" decimal,
  "prd_realid" nvarchar,
  "prd_tradeassettype" integer,
  "prd_validfrom" datetime,
  "prd_validtill" datetime,
  "prd_vat" integer,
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
  "PRD_Note" nvarchar
)
;
CREATE TABLE "CustomerST" (
  "cst_cl1" integer,
  "cst_cl10" integer,
  "cst_cl11" integer,
  "cst_cl12" integer,
  "cst_cl2" integer,
  "cst_cl3" integer,
  "cst_cl4" integer,
  "cst_cl5" integer,
  "cst_cl6" integer,
  "cst_cl7" integer,
  "cst_cl8" integer,
  "cst_cl9" integer,
  "cst_customerhq" integer,
  "cst_documentponumberismandatory" integer,
  "cst_documentsignatureismandatory" integer,
  "cst_flags" integer,
  "cst_frequency" integer,
  "cst_hardlisting" integer,
  "cst_idpath" nvarchar,
  "cst_limordsum" decimal,
  "cst_lreserved" integer,
  "cst_lreserved2" integer,
  "cst_minordsum" decimal,
  "cst_note" nvarchar,
  "cst_notero" nvarchar,
  "cst_nreserved" decimal,
  "cst_nreserved2" decimal,
  "cst_treserved" nvarchar,
  "cst_treserved2" nvarchar,
  "cus_id" integer,
  "hie_id_assortmentbanner" integer,
  "hin_id_assortmentbanner" integer,
  "pl_id" integer,
  "pl_iddist" integer,
  "pt_id" integer,
  "st_id" integer
)
;
CREATE TABLE "MonitoringDefRow" (
  "cl_id" integer,
  "mtd_id" integer,
  "mtdr_anstype" integer,
  "mtdr_answerbyscanner" integer,
  "mtdr_cl1" integer,
  "mtdr_cl2" integer,
  "mtdr_cl3" integer,
  "mtdr_cl4" integer,
  "mtdr_cl5" integer,
  "mtdr_cl6" integer,
  "mtdr_condition" nvarchar,
  "mtdr_flags" integer,
  "mtdr_id" integer,
  "mtdr_initparam" nvarchar,
  "mtdr_inittype" integer,
  "mtdr_lreserved" integer,
  "mtdr_name" nvarchar,
  "mtdr_note" nvarchar,
  "mtdr_nreserved" decimal,
  "mtdr_ocrposition" integer,
  "mtdr_realid" nvarchar,
  "mtdr_relatedquestion" integer,
  "mtdr_seqno" integer,
  "mtdr_stopanswer" nvarchar,
  "mtdr_superid" integer,
  "mtdr_treserved" nvarchar,
  "mtdr_validations" nvarchar,
  "MTDR_InitType2" nvarchar
)
;
CREATE TABLE "Territory" (
  "st_id" integer,
  "ter_id" integer,
  "ter_idpath" nvarchar,
  "ter_name" nvarchar,
  "ter_super_id" integer
)
;
CREATE TABLE "ProdPackU" (
  "ppu_depth" decimal,
  "ppu_gweight" decimal,
  "ppu_height" decimal,
  "ppu_id" integer,
  "ppu_name" nvarchar,
  "ppu_nweight" decimal,
  "ppu_qty" decimal,
  "ppu_volume" decimal,
  "ppu_width" decimal,
  "prd_id" integer
)
;
CREATE TABLE "GroupDefinition" (
  "grp_from" datetime,
  "grp_id" integer,
  "grp_inttype" integer,
  "grp_till" datetime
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
  "budgetterritory_bud_id" integer,
  "budgetterritory_ter_id" integer,
  "ma_id" integer,
  "ord_tid" integer,
  "orderinternalid" integer,
  "ordr_campaignproduct" integer,
  "ordr_cl1" integer,
  "ordr_cl2" integer,
  "ordr_cl3" integer,
  "ordr_cl4" integer,
  "ordr_cl5" integer,
  "ordr_cl6" integer,
  "ordr_disdesc" nvarchar,
  "ordr_euclass" nvarchar,
  "ordr_flags" integer,
  "ordr_id" integer,
  "ordr_inttype" integer,
  "ordr_lreserved" integer,
  "ordr_markactname" nvarchar,
  "ordr_note" nvarchar,
  "ordr_nreserved" decimal,
  "ordr_photo_storagefilename" nvarchar,
  "ordr_productlongname" nvarchar,
  "ordr_productname" nvarchar,
  "ordr_qty" decimal,
  "ordr_seqno" integer,
  "ordr_shippingcarrier" nvarchar,
  "ordr_subtotal1" decimal,
  "ordr_subtotal2" decimal,
  "ordr_subtotal3" decimal,
  "ordr_subtotal4" decimal,
  "ordr_subtotal5" decimal,
  "ordr_taxp" decimal,
  "ordr_taxp2" decimal,
  "ordr_taxp3" decimal,
  "ordr_taxs" decimal,
  "ordr_taxs2" decimal,
  "ordr_taxs3" decimal,
  "ordr_total" decimal,
  "ordr_totalr" decimal,
  "ordr_trackingcode" nvarchar,
  "ordr_trackinglink" nvarchar,
  "ordr_treserved" nvarchar,
  "ordr_type" integer,
  "ordr_unit" nvarchar,
  "ordr_unitprice" decimal,
  "ordr_unitqty" integer,
  "ordr_volume" decimal,
  "ordr_weight" integer,
  "prd_id" integer,
  "ORCM_ProductName" nvarchar,
  "ORCM_ProductLongName" nvarchar,
  "ORCM_ID" integer
)
;
CREATE TABLE "Order_tab" (
  "app_id" integer,
  "cus_id" integer,
  "dst_id" integer,
  "grp_idcus" integer,
  "grp_idusr" integer,
  "ord_billto_id" integer,
  "ord_cl1" integer,
  "ord_cl2" integer,
  "ord_cl3" integer,
  "ord_cl4" integer,
  "ord_cl5" integer,
  "ord_cl6" integer,
  "ord_compensationid" nvarchar,
  "ord_costcenter" integer,
  "ord_delivery" nvarchar,
  "ord_deliverydate" datetime,
  "ord_deliveryroute" nvarchar,
  "ord_externalypriced" integer,
  "ord_flags" integer,
  "ord_inttype" integer,
  "ord_invoiceid" nvarchar,
  "ord_lastchange" datetime,
  "ord_markedforsettlement" integer,
  "ord_orderid" nvarchar,
  "ord_payer_id" integer,
  "ord_printed" integer,
  "ord_realid" nvarchar,
  "ord_roundsum" decimal,
  "ord_shipto_id" integer,
  "ord_status" nvarchar,
  "ord_stornoid" nvarchar,
  "ord_templateinternalid" integer,
  "ord_templatename" nvarchar,
  "ord_tid" integer,
  "ord_total" decimal,
  "ord_totald" decimal,
  "ord_totalr" decimal,
  "ord_totalvolume" decimal,
  "ord_totalweight" decimal,
  "ord_type" integer,
  "ord_validfrom" datetime,
  "ord_validtill" datetime,
  "pt_id" integer,
  "rou_id" integer,
  "st_id" integer,
  "trip_id" integer,
  "usr_id" integer,
  "GRP_IDRoute" integer
)
;
CREATE TABLE "HierarchyNode" (
  "grp_idcus" integer,
  "hie_id" integer,
  "hin_customerhq" integer,
  "hin_flags" integer,
  "hin_id" integer,
  "hin_idpath" nvarchar,
  "hin_lreserved" integer,
  "hin_lreserved2" integer,
  "hin_name" nvarchar,
  "hin_note" nvarchar,
  "hin_nreserved" decimal,
  "hin_nreserved2" decimal,
  "hin_realid" nvarchar,
  "hin_superid" integer,
  "hin_treserved" nvarchar,
  "hin_treserved2" nvarchar,
  "hin_validfrom" datetime,
  "hin_validtill" datetime,
  "HIN_SeqNo" integer
)
;
CREATE TABLE "BookingSheetOrderRow" (
  "bsoh_id" integer,
  "bsor_cl1" integer,
  "bsor_cl2" integer,
  "bsor_cl3" integer,
  "bsor_cl4" integer,
  "bsor_cl5" integer,
  "bsor_cl6" integer,
  "bsor_finaldiscountvalue" decimal,
  "bsor_finalqty" decimal,
  "bsor_finaltotal" decimal,
  "bsor_lreserved" integer,
  "bsor_lreserved2" integer,
  "bsor_nreserved" decimal,
  "bsor_nreserved2" decimal,
  "bsor_packagingunit" nvarchar,
  "bsor_paid" datetime,
  "bsor_productlongname" nvarchar,
  "bsor_productname" nvarchar,
  "bsor_suggesteddiscountvalue" decimal,
  "bsor_suggestedqty" decimal,
  "bsor_suggestedtotal" decimal,
  "bsor_treserved" nvarchar,
  "bsor_treserved2" nvarchar,
  "bsor_unitprice" decimal,
  "bspg_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "CusTerr" (
  "ctr_from" datetime,
  "ctr_till" datetime,
  "cus_id" integer,
  "ter_id" integer
)
;
CREATE TABLE "MonitoringAns" (
  "ad_id" integer,
  "app_id" integer,
  "con_id" integer,
  "cus_id" integer,
  "mta_answeredbyuser" integer,
  "mta_datetime" datetime,
  "mta_digitallyprocessed" nvarchar,
  "mta_flags" integer,
  "mta_id" integer,
  "mtd_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "Order_tabLog" (
  "ord_tid" integer,
  "ordl_date" datetime,
  "ordl_flags" integer,
  "ordl_guid" uniqueidentifier,
  "ordl_lreserved" integer,
  "ordl_nreserved" decimal,
  "ordl_photo_storagefilename" nvarchar,
  "ordl_reason" nvarchar,
  "ordl_signature" nvarchar,
  "ordl_signaturetext" nvarchar,
  "ordl_status" integer,
  "ordl_treserved" nvarchar
)
;
CREATE TABLE "MonitoringAnsRow" (
  "mta_id" integer,
  "mtar_answer" nvarchar,
  "mtar_automaticanswer" nvarchar,
  "mtar_flags" integer,
  "mtar_note" nvarchar,
  "mtar_photocreatedat" datetime,
  "mtar_photouploaded" integer,
  "mtar_storagefilename" nvarchar,
  "mtar_targetdescription" nvarchar,
  "mtar_targetvalue" decimal,
  "mtar_useraction" nvarchar,
  "mtdr_id" integer,
  "prd_id" integer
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
  "ter_id" integer,
  "ter_idpath" nvarchar,
  "usr_id" integer
)
;
CREATE TABLE "CusGroup" (
  "cus_id" integer,
  "grp_id" integer
)
;
CREATE TABLE "Customer" (
  "cus_account" nvarchar,
  "cus_cl1" integer,
  "cus_cl10" integer,
  "cus_cl11" integer,
  "cus_cl12" integer,
  "cus_cl2" integer,
  "cus_cl3" integer,
  "cus_cl4" integer,
  "cus_cl5" integer,
  "cus_cl6" integer,
  "cus_cl7" integer,
  "cus_cl8" integer,
  "cus_cl9" integer,
  "cus_credit" decimal,
  "cus_crlimit" decimal,
  "cus_defaultdistributor" integer,
  "cus_distrib" integer,
  "cus_email" nvarchar,
  "cus_euregcode" nvarchar,
  "cus_fax" nvarchar,
  "cus_flags" integer,
  "cus_iban" nvarchar,
  "cus_id" integer,
  "cus_iln" integer,
  "cus_inttype" integer,
  "cus_lat" float,
  "cus_long" float,
  "cus_lreserved" integer,
  "cus_lreserved2" integer,
  "cus_mobile" nvarchar,
  "cus_name" nvarchar,
  "cus_name2" nvarchar,
  "cus_name3" nvarchar,
  "cus_name4" nvarchar,
  "cus_note" nvarchar,
  "cus_nreserved" decimal,
  "cus_nreserved2" decimal,
  "cus_paymentlimit" decimal,
  "cus_phone" nvarchar,
  "cus_realid" nvarchar,
  "cus_regcode" nvarchar,
  "cus_safetyradius" decimal,
  "cus_treserved" nvarchar,
  "cus_treserved2" nvarchar,
  "cus_vat" decimal,
  "cus_vat2" decimal,
  "cus_vat3" decimal,
  "cus_vatcode" nvarchar,
  "cus_www" nvarchar,
  "pl_id" integer,
  "pl_iddist" integer,
  "CUS_City" nvarchar,
  "CUS_ZIP" nvarchar
)
;
CREATE TABLE "User_TabST" (
  "st_id" integer,
  "usr_id" integer,
  "UST_SEQNO" integer
)
;
CREATE TABLE "TerritoryUserSecondary" (
  "ter_id" integer,
  "tus_from" datetime,
  "tus_till" datetime,
  "usr_id" integer
)
;
CREATE TABLE "BookingSheetProductAssignment" (
  "bspa_cl1" integer,
  "bspa_cl2" integer,
  "bspa_cl3" integer,
  "bspa_cl4" integer,
  "bspa_cl5" integer,
  "bspa_cl6" integer,
  "bspa_lreserved" integer,
  "bspa_lreserved2" integer,
  "bspa_nreserved" decimal,
  "bspa_nreserved2" decimal,
  "bspa_packagingunit" nvarchar,
  "bspa_seqno" integer,
  "bspa_treserved" nvarchar,
  "bspa_treserved2" nvarchar,
  "bspg_id" integer,
  "bud_id" integer,
  "ma_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "Hierarchy" (
  "hie_id" integer,
  "hie_inttype" integer,
  "st_id" integer
)
;
CREATE TABLE "Commitment" (
  "bookingsheetorder_bsoh_id" integer,
  "bookingsheetorder_bspg_id" integer,
  "bookingsheetorder_prd_id" integer,
  "bud_id" integer,
  "com_commitedat" datetime,
  "com_commitedby" integer,
  "com_commitmentamount" decimal,
  "com_id" integer,
  "com_note" nvarchar,
  "com_settledat" datetime,
  "com_settledby" integer,
  "com_settlementamount" decimal,
  "com_settlementreceipt_storagefilename" nvarchar,
  "com_status" integer,
  "compensation_ord_tid" integer,
  "compensation_ordr_id" integer,
  "cus_id" integer,
  "order_ord_tid" integer,
  "ter_id" integer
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
  "hie_id" integer,
  "hin_id" integer,
  "p2h_seqno" integer,
  "p2h_validfrom" datetime,
  "p2h_validtill" datetime,
  "prd_id" integer
)
;
CREATE TABLE "MonitoringDef" (
  "grp_idcus" integer,
  "grp_idprd" integer,
  "hie_id" integer,
  "hin_id" integer,
  "ma_id" integer,
  "mtd_cl1" integer,
  "mtd_cl2" integer,
  "mtd_cl3" integer,
  "mtd_cl4" integer,
  "mtd_cl5" integer,
  "mtd_cl6" integer,
  "mtd_costcenter" integer,
  "mtd_digitalmerchandising" integer,
  "mtd_disabledmessage" nvarchar,
  "mtd_enabled" integer,
  "mtd_flags" integer,
  "mtd_from" datetime,
  "mtd_hiddeninlist" integer,
  "mtd_id" integer,
  "mtd_lreserved" integer,
  "mtd_mandatory" integer,
  "mtd_name" nvarchar,
  "mtd_note" nvarchar,
  "mtd_nreserved" decimal,
  "mtd_realid" nvarchar,
  "mtd_slapriority" nvarchar,
  "mtd_till" datetime,
  "mtd_treserved" nvarchar,
  "st_id" integer,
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
  "cus_vat" decimal,
  "cus_vat2" decimal,
  "cus_vat3" decimal,
  "prd_vat" integer,
  "vt_id" integer,
  "vt_validfrom" datetime,
  "vt_validtill" datetime,
  "vt_value" decimal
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
  "prd_id" integer,
  "pst_cl1" integer,
  "pst_cl10" integer,
  "pst_cl11" integer,
  "pst_cl12" integer,
  "pst_cl2" integer,
  "pst_cl3" integer,
  "pst_cl4" integer,
  "pst_cl5" integer,
  "pst_cl6" integer,
  "pst_cl7" integer,
  "pst_cl8" integer,
  "pst_cl9" integer,
  "pst_flags" integer,
  "st_id" integer,
  "PST_ReferenceProduct" integer,
  "PST_Note" nvarchar,
  "PST_TReserved" nvarchar,
  "PST_TReserved2" nvarchar,
  "PST_NReserved" decimal,
  "PST_NReserved2" decimal,
  "PST_LReserved" integer,
  "PST_LReserved2" integer
)
;
CREATE TABLE "BudgetSpending" (
  "bs_amount" decimal,
  "bs_id" integer,
  "bud_id" integer,
  "com_id" integer,
  "compensation_ord_tid" integer,
  "compensation_ordr_id" integer,
  "order_ord_tid" integer,
  "paymentitembso_pmt_id" integer,
  "paymentitembso_pmti_id" integer,
  "paymentitemord_pmt_id" integer,
  "paymentitemord_pmti_id" integer,
  "ter_id" integer,
  "uc_id" integer,
  "usr_id" integer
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
  "ass_id" integer,
  "ass_validfrom" datetime,
  "ass_validtill" datetime,
  "st_id" integer,
  "ARD_ID" integer
)
;
CREATE TABLE "AssortmentHeader" (
  "ass_id" integer,
  "assh_id" integer,
  "assh_status" integer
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
  "bud_id" integer,
  "comboprd_id" integer,
  "cus_cl1" integer,
  "cus_cl10" integer,
  "cus_cl11" integer,
  "cus_cl12" integer,
  "cus_cl2" integer,
  "cus_cl3" integer,
  "cus_cl4" integer,
  "cus_cl5" integer,
  "cus_cl6" integer,
  "cus_cl7" integer,
  "cus_cl8" integer,
  "cus_cl9" integer,
  "cus_id" integer,
  "grp_idcus" integer,
  "grp_idprd" integer,
  "ma_id" integer,
  "prc_id" integer,
  "prd_cl1" integer,
  "prd_cl10" integer,
  "prd_cl11" integer,
  "prd_cl12" integer,
  "prd_cl2" integer,
  "prd_cl3" integer,
  "prd_cl4" integer,
  "prd_cl5" integer,
  "prd_cl6" integer,
  "prd_cl7" integer,
  "prd_cl8" integer,
  "prd_cl9" integer,
  "prd_id" integer,
  "prdd_applyskiplabel" integer,
  "prdd_budgetassignment" nvarchar,
  "prdd_desc" nvarchar,
  "prdd_disc" decimal,
  "prdd_flags" integer,
  "prdd_from" datetime,
  "prdd_frompriority" bigint,
  "prdd_gotopriority" bigint,
  "prdd_id" integer,
  "prdd_initialized" integer,
  "prdd_inttype" integer,
  "prdd_maxprice" decimal,
  "prdd_maxqty" decimal,
  "prdd_minprice" decimal,
  "prdd_minqty" decimal,
  "prdd_otherlimitation" decimal,
  "prdd_price" decimal,
  "prdd_priceqty" decimal,
  "prdd_priceqtyunit" nvarchar,
  "prdd_priority" bigint,
  "prdd_productassignment" nvarchar,
  "prdd_qtyunit" nvarchar,
  "prdd_setskiplabel" integer,
  "prdd_subtotal" integer,
  "prdd_till" datetime,
  "prdd_topriority" bigint,
  "pt_id" integer
)
;
CREATE TABLE "Appointment" (
  "app_cancelreason" integer,
  "app_cancelreasonproof_storagefilename" nvarchar,
  "app_changedbyuser" integer,
  "app_cl1" integer,
  "app_cl2" integer,
  "app_cl3" integer,
  "app_cl4" integer,
  "app_cl5" integer,
  "app_cl6" integer,
  "app_desc" nvarchar,
  "app_end" datetime,
  "app_flags" integer,
  "app_id" integer,
  "app_lreserved" integer,
  "app_noorderreason" integer,
  "app_note" nvarchar,
  "app_nreserved" decimal,
  "app_outofgpspositionatendreason" integer,
  "app_outofgpspositionatstartreason" integer,
  "app_priority" integer,
  "app_purpose" integer,
  "app_realid" nvarchar,
  "app_start" datetime,
  "app_status" integer,
  "app_tmplname" nvarchar,
  "app_treserved" nvarchar,
  "app_type" integer,
  "cus_id" integer,
  "rt_id" integer,
  "trip_id" integer,
  "usr_id" integer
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
  "cus_id1" integer,
  "cus_id2" integer,
  "cusr_default" integer,
  "cusr_flags" integer,
  "cusr_id" integer,
  "cusr_inttype" integer,
  "cusr_type" integer,
  "CUSR_ValidFrom" datetime,
  "CUSR_ValidTill" datetime
)
;
CREATE TABLE "MarkAct" (
  "grp_idcus" integer,
  "ma_assignedtosubterritories" integer,
  "ma_campaignproductsmaxqty" integer,
  "ma_campaignproductsmaxqtyunit" nvarchar,
  "ma_cl1" integer,
  "ma_cl2" integer,
  "ma_cl3" integer,
  "ma_cl4" integer,
  "ma_cl5" integer,
  "ma_cl6" integer,
  "ma_conditionproductsminqty" decimal,
  "ma_conditionproductsminqtyunit" nvarchar,
  "ma_conditionsmetby" nvarchar,
  "ma_flags" integer,
  "ma_fulfillmentusage" nvarchar,
  "ma_id" integer,
  "ma_instoreperiodend" datetime,
  "ma_instoreperiodstart" datetime,
  "ma_lreserved" integer,
  "ma_lreserved2" integer,
  "ma_maxusagepercustomer" integer,
  "ma_name" nvarchar,
  "ma_note" nvarchar,
  "ma_nreserved" decimal,
  "ma_nreserved2" decimal,
  "ma_planningperiodend" datetime,
  "ma_planningperiodstart" datetime,
  "ma_scaledcampaign" integer,
  "ma_treserved" nvarchar,
  "ma_treserved2" nvarchar,
  "ma_type" integer,
  "ma_wholesalerbuyingperiodend" datetime,
  "ma_wholesalerbuyingperiodstart" datetime,
  "ter_id" integer
)
;
CREATE TABLE "AppointmentStepFulfillment" (
  "app_id" integer,
  "as_id" integer,
  "asf_created" datetime,
  "asf_id" integer,
  "bs_id" integer,
  "bsoh_id" integer,
  "frm_id" integer,
  "mtd_id" integer,
  "ord_tid" integer,
  "plg_id" integer,
  "sfd_id" integer,
  "td_id" integer
)
;
CREATE TABLE "TaskLog" (
  "ad_id" integer,
  "app_id" integer,
  "cus_id" integer,
  "td_id" integer,
  "tl_datetime" datetime,
  "tl_flags" integer,
  "tl_id" integer,
  "tl_postponed" integer DEFAULT 0,
  "tl_refvalue" integer,
  "tl_status" integer,
  "trip_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "AssortmentRankingRow" (
  "ard_id" integer,
  "arr_lreserved" integer,
  "arr_lreserved2" integer,
  "arr_nreserved" integer,
  "arr_nreserved2" integer,
  "arr_number" integer,
  "arr_treserved" integer,
  "arr_treserved2" integer,
  "prd_id" integer,
  "ARR_CL6" integer,
  "ARR_CL3" integer,
  "ARR_CL1" integer,
  "ARR_CL4" integer,
  "ARR_CL2" integer,
  "ARR_CL5" integer
)
;
CREATE TABLE "AssortmentRanking" (
  "ard_id" integer,
  "ard_status" integer,
  "ard_validfrom" datetime,
  "ard_validtill" datetime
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
  "git_position" integer,
  "git_orderposition" integer,
  "git_moduletype" integer,
  "git_ans" nvarchar,
  "git_desc" nvarchar,
  "git_group" nvarchar,
  "git_id" integer,
  "git_realid" nvarchar,
  "git_reftab" nvarchar,
  "git_typ" nvarchar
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
  "bta_spendableonsubterritories" integer,
  "bta_territoryamount" decimal,
  "bta_totalcommitment" decimal,
  "bta_totalspending" decimal,
  "bud_id" integer,
  "ter_id" integer,
  "BTA_TotalAmount" decimal
)
;
CREATE TABLE "GenInfo" (
  "gi_id" integer,
  "gi_info" nvarchar,
  "gi_ref" nvarchar,
  "gi_ref2" nvarchar,
  "git_id" integer
)
;
CREATE TABLE "MarkActRow" (
  "ma_id" integer,
  "mag_id" integer,
  "mar_lreserved" integer,
  "mar_lreserved2" integer,
  "mar_note" nvarchar,
  "mar_nreserved" decimal,
  "mar_nreserved2" decimal,
  "mar_recommendedprice" decimal,
  "mar_treserved" nvarchar,
  "mar_treserved2" nvarchar,
  "prd_id" integer
)
;
CREATE TABLE "Payment" (
  "app_id" integer,
  "cus_id" integer,
  "pmt_contactname" nvarchar,
  "pmt_contactsignature" blob,
  "pmt_creator" integer,
  "pmt_datecancelled" datetime,
  "pmt_datecreated" datetime,
  "pmt_id" integer,
  "pmt_paymentnumber" nvarchar,
  "pmt_paytocustomer" integer,
  "pmt_realid" nvarchar,
  "pmtt_id" integer,
  "st_id" integer
)
;
CREATE TABLE "Budget" (
  "bud_allowoverspending" integer,
  "bud_allowsecodaryuser" integer,
  "bud_cl1" integer,
  "bud_cl2" integer,
  "bud_cl3" integer,
  "bud_cl4" integer,
  "bud_cl5" integer,
  "bud_cl6" integer,
  "bud_id" integer,
  "bud_lreserved" integer,
  "bud_name" nvarchar,
  "bud_note" nvarchar,
  "bud_nreserved" decimal,
  "bud_realid" nvarchar,
  "bud_treserved" nvarchar,
  "bud_validfrom" datetime,
  "bud_validtill" datetime,
  "grp_idprd" integer,
  "prc_id" integer,
  "st_id" integer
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
  "cl_id" integer,
  "cl_key" integer,
  "dtc_intransitrelated" integer,
  "grp_idcus_allowcreate" integer,
  "DTC_Configuration" nvarchar,
  "DTC_Customization" nvarchar,
  "GRP_IDCus_AllowChange" integer
)
;
CREATE TABLE "MonitoringLastAnswer" (
  "cus_id" integer,
  "mla_2ndlastanswer" nvarchar,
  "mla_2ndlastanswerdate" datetime,
  "mla_3rdlastanswer" nvarchar,
  "mla_3rdlastanswerdate" datetime,
  "mla_lastanswer" nvarchar,
  "mla_lastanswerdate" datetime,
  "mtd_id" integer,
  "mtdr_id" integer,
  "prd_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "MonitoringAnsRowProdCat" (
  "mta_id" integer,
  "mtarprc_answer" nvarchar,
  "mtarprc_automaticanswer" nvarchar,
  "mtarprc_targetdescription" nvarchar,
  "mtarprc_targetvalue" decimal,
  "mtarprc_useraction" nvarchar,
  "mtdr_id" integer,
  "prc_id" integer
)
;
CREATE TABLE "UserGroup" (
  "grp_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "Order_tabExt" (
  "ord_tid" integer,
  "orde_identifier" nvarchar,
  "orde_lreserved" integer,
  "orde_note" nvarchar,
  "orde_nreserved" decimal,
  "orde_ponumber" nvarchar,
  "orde_shippingcarrier" nvarchar,
  "orde_trackingcode" nvarchar,
  "orde_trackinglink" nvarchar,
  "orde_treserved" nvarchar
)
;
CREATE TABLE "OrderRowQty" (
  "cl_id_reason" integer,
  "cl_key_reason" integer,
  "ord_tid" integer,
  "ordr_id" integer,
  "ordrq_id" integer,
  "ordrq_qty" decimal,
  "ordrq_unit" nvarchar,
  "ordrq_unitqty" decimal
)
;
CREATE TABLE "ProdGroup" (
  "grp_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "FormAnswer" (
  "ad_id" integer,
  "app_id" integer,
  "cnt_id" integer,
  "cus_id" integer,
  "fa_id" integer,
  "fa_lastchanged" datetime,
  "fa_posted" datetime,
  "fa_signature" blob,
  "fa_status" nvarchar,
  "frm_id" integer,
  "rec_id" integer,
  "trip_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "CodelistST" (
  "cl_id" integer,
  "cl_key" integer,
  "st_id" integer
)
;
CREATE TABLE "PaymentItemORD" (
  "ord_tid" integer,
  "ordr_id" integer,
  "pmt_id" integer,
  "pmti_cl1" integer,
  "pmti_cl2" integer,
  "pmti_cl3" integer,
  "pmti_cl4" integer,
  "pmti_cl5" integer,
  "pmti_cl6" integer,
  "pmti_id" integer,
  "pmti_lreserved" integer,
  "pmti_nreserved" decimal,
  "pmti_taxp" decimal,
  "pmti_taxp2" decimal,
  "pmti_taxp3" decimal,
  "pmti_taxs" decimal,
  "pmti_taxs2" decimal,
  "pmti_taxs3" decimal,
  "pmti_treserved" nvarchar,
  "pmti_value" decimal
)
;
CREATE TABLE "Config" (
  "cfg_datacd" nvarchar,
  "cfg_datasd" nvarchar,
  "cfg_datavd" nvarchar,
  "cfg_dbver" nvarchar,
  "cfg_id" integer,
  "cfg_kind" nvarchar,
  "cfg_name" nvarchar,
  "cfg_sync2fe" integer,
  "usr_id" integer
)
;
CREATE TABLE "GroupDefinitionST" (
  "grp_id" integer,
  "st_id" integer
)
;
CREATE TABLE "ActiveDeployment" (
  "ad_id" integer,
  "ad_validfrom" datetime,
  "ad_validtill" datetime,
  "bs_id" integer,
  "cus_id" integer,
  "frm_id" integer,
  "mtd_id" integer,
  "rec_id" integer,
  "td_id" integer
)
;
CREATE TABLE "SalesFolderDocumentST" (
  "sfd_id" integer,
  "st_id" integer
)
;
CREATE TABLE "TaskDefinition" (
  "app_id" integer,
  "cus_id" integer,
  "grp_idcus" integer,
  "grp_idroute" integer,
  "grp_idusr" integer,
  "ma_id" integer,
  "rou_id" integer,
  "st_id" integer,
  "td_cmd" integer,
  "td_cmdparam" nvarchar,
  "td_costcenter" integer,
  "td_creator" integer,
  "td_deadline" datetime,
  "td_flags" integer,
  "td_id" integer,
  "td_inttype" integer,
  "td_lreserved" integer,
  "td_mandatory" integer,
  "td_notice" nvarchar,
  "td_nreserved" decimal,
  "td_priority" bigint,
  "td_realid" nvarchar,
  "td_recuraftercompletion" integer,
  "td_recurdefinition" nvarchar,
  "td_recurid" integer,
  "td_subject" nvarchar,
  "td_tobedoneby" nvarchar,
  "td_treserved" nvarchar,
  "td_type" integer,
  "td_validfrom" datetime,
  "td_validtill" datetime,
  "td_value" decimal,
  "usr_id" integer,
  "TD_HiddenInList" integer
)
;
CREATE TABLE "POSDetail" (
  "cus_id" integer,
  "pd_cl1" integer,
  "pd_cl2" integer,
  "pd_cl3" integer,
  "pd_cl4" integer,
  "pd_cl5" integer,
  "pd_cl6" integer,
  "pd_id" integer,
  "pd_lastdelivered" datetime,
  "pd_lreserved" integer,
  "pd_lreserved2" integer,
  "pd_nreserved" decimal,
  "pd_nreserved2" decimal,
  "pd_quantity" decimal,
  "pd_realid" nvarchar,
  "pd_serialnumber" nvarchar,
  "pd_tagnumber" nvarchar,
  "pd_treserved" nvarchar,
  "pd_treserved2" nvarchar,
  "prd_id" integer
)
;
CREATE TABLE "ProdBarCode" (
  "prd_id" integer,
  "prdbc_id" integer,
  "prdbc_unit" nvarchar
)
;
CREATE TABLE "BookingSheet" (
  "bs_cl1" integer,
  "bs_cl2" integer,
  "bs_cl3" integer,
  "bs_cl4" integer,
  "bs_cl5" integer,
  "bs_cl6" integer,
  "bs_costcenter" integer,
  "bs_customerhq" nvarchar,
  "bs_deactivated" integer,
  "bs_deadline" datetime,
  "bs_disabledmessage" nvarchar,
  "bs_enabled" integer,
  "bs_id" integer,
  "bs_inttype" integer,
  "bs_lreserved" integer,
  "bs_lreserved2" integer,
  "bs_name" nvarchar,
  "bs_note" nvarchar,
  "bs_nreserved" decimal,
  "bs_nreserved2" decimal,
  "bs_signaturerequired" integer,
  "bs_status" nvarchar,
  "bs_treserved" nvarchar,
  "bs_treserved2" nvarchar,
  "bs_validfrom" datetime,
  "bs_validtill" datetime,
  "cus_id" integer,
  "grp_idcus" integer,
  "st_id" integer
)
;
CREATE TABLE "BookingSheetOrderHeader" (
  "ad_id" integer,
  "app_id" integer,
  "bs_id" integer,
  "bsoh_cancelledby" integer,
  "bsoh_cl1" integer,
  "bsoh_cl2" integer,
  "bsoh_cl3" integer,
  "bsoh_cl4" integer,
  "bsoh_cl5" integer,
  "bsoh_cl6" integer,
  "bsoh_confirmedby" integer,
  "bsoh_contactname" nvarchar,
  "bsoh_contactsignature" blob,
  "bsoh_datecancelled" datetime,
  "bsoh_dateconfirmed" datetime,
  "bsoh_datesuggested" datetime,
  "bsoh_finaltotal" decimal,
  "bsoh_id" integer,
  "bsoh_lreserved" integer,
  "bsoh_lreserved2" integer,
  "bsoh_note" nvarchar,
  "bsoh_nreserved" decimal,
  "bsoh_nreserved2" decimal,
  "bsoh_ponumber" nvarchar,
  "bsoh_status" nvarchar,
  "bsoh_suggestedby" integer,
  "bsoh_suggestedtotal" decimal,
  "bsoh_treserved" nvarchar,
  "bsoh_treserved2" nvarchar,
  "cus_id" integer
)
;
CREATE TABLE "Form" (
  "frm_activesystemform" integer,
  "frm_allowcopyhistoricalanswer" integer,
  "frm_allowusehistoricalanswer" integer,
  "frm_availableat" nvarchar,
  "frm_cl1" integer,
  "frm_cl2" integer,
  "frm_cl3" integer,
  "frm_cl4" integer,
  "frm_cl5" integer,
  "frm_cl6" integer,
  "frm_costcenter" integer,
  "frm_disabledmessage" nvarchar,
  "frm_enabled" integer,
  "frm_expires" datetime,
  "frm_hiddeninlist" integer,
  "frm_id" integer,
  "frm_lreserved" integer,
  "frm_mandatory" integer,
  "frm_name" nvarchar,
  "frm_note" nvarchar,
  "frm_nreserved" decimal,
  "frm_placed" datetime,
  "frm_realid" nvarchar,
  "frm_signaturerequired" integer,
  "frm_start" datetime,
  "frm_treserved" nvarchar,
  "grp_idcus" integer,
  "st_id" integer,
  "ROU_ID" integer,
  "GRP_IDRoute" integer,
  "FRM_AssignableOnFE" integer
)
;
CREATE TABLE "ProdAvail" (
  "pra_quantity" decimal,
  "prd_id" integer,
  "sto_id" integer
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
  "app_id" integer,
  "cus_id" integer,
  "ord_tid" integer,
  "pq_id" integer,
  "pqs_adjusted" integer,
  "pqs_amount" decimal,
  "pqs_id" integer,
  "pqs_spentat" datetime,
  "st_id" integer,
  "ter_id" integer,
  "usr_id" integer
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
  "cue_flags" integer,
  "cue_lastord" datetime,
  "cue_lastvisit" datetime,
  "cus_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "ComboProductMember" (
  "cprd_memberproductid" integer,
  "cprd_parentproductid" integer,
  "cprd_qty" decimal,
  "cprd_unit" nvarchar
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
  "acch_created" datetime,
  "acch_createdby" nvarchar,
  "acch_id" integer,
  "acch_reqnote" nvarchar,
  "cus_id" integer,
  "hie_id_category" integer,
  "hie_id_typology" integer,
  "hin_id_category" integer,
  "hin_id_typology_new" integer,
  "hin_id_typology_old" integer,
  "prc_id" integer,
  "st_id" integer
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
  "ai_approvalstatus" nvarchar,
  "ai_id" integer,
  "ai_rejectionreason" integer,
  "fa_id" integer,
  "ord_tid" integer,
  "pmt_id" integer,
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
  "fq_id" integer,
  "fr_condition" nvarchar,
  "fr_initfunction" nvarchar,
  "fr_mandatory" integer,
  "fr_readonly" integer,
  "fr_seqno" integer,
  "fr_stopanswer" nvarchar,
  "fr_superid" integer,
  "frm_id" integer
)
;
CREATE TABLE "ManualProdDiscountValue" (
  "mpdv_value" decimal,
  "prdd_id" integer,
  "MPDV_ID" integer,
  "MPDV_Desc" nvarchar
)
;
CREATE TABLE "CashRegisterItem" (
  "cr_id" integer,
  "cri_date" datetime,
  "cri_desc" nvarchar,
  "cri_documentdate" datetime,
  "cri_documentnumber" nvarchar,
  "cri_documentphoto_storagefilename" nvarchar,
  "cri_emittingentity" nvarchar,
  "cri_id" integer,
  "cri_lreserved" integer,
  "cri_note" nvarchar,
  "cri_nreserved" decimal,
  "cri_status" integer,
  "cri_sum" decimal,
  "cri_sumsys" decimal,
  "cri_treserved" nvarchar,
  "dep_id" integer,
  "ord_tid" integer,
  "rp_tid" integer,
  "trip_id" integer
)
;
CREATE TABLE "User_tab" (
  "Active" integer,
  "sr_id" integer,
  "usr_branchrelated" integer,
  "usr_email" nvarchar,
  "usr_fax" nvarchar,
  "usr_firstname" nvarchar,
  "usr_id" integer,
  "usr_lastname" nvarchar,
  "usr_lname" nvarchar,
  "usr_mobile" nvarchar,
  "usr_occupation" integer,
  "usr_phone" nvarchar,
  "usr_profilepicture_storagefilename" nvarchar,
  "usr_realid" nvarchar,
  "usr_selectedroute" integer
)
;
CREATE TABLE "MarkActConditionGroupProduct" (
  "ma_id" integer,
  "macg_id" integer,
  "macgp_minqty" integer,
  "prd_id" integer
)
;
CREATE TABLE "LocationData" (
  "app_id" integer,
  "cus_id" integer,
  "ld_id" integer,
  "ld_issuedat" datetime,
  "ld_issuedby" nvarchar,
  "ld_locationarea" integer,
  "ld_photo_storagefilename" nvarchar,
  "st_id" integer
)
;
CREATE TABLE "Recommendation" (
  "cus_id" integer,
  "prd_id" integer,
  "rec_costcenter" integer,
  "rec_documenturl" nvarchar,
  "rec_highpriority" integer,
  "rec_id" integer,
  "rec_name" nvarchar,
  "rec_packagingunit" nvarchar,
  "rec_quantity" decimal,
  "rec_reporturl" nvarchar,
  "rec_status" integer,
  "rec_validfrom" datetime,
  "rec_validtill" datetime,
  "rec_value" decimal,
  "recc_id" integer,
  "rect_id" integer,
  "st_id" integer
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
  "pddst_id" integer,
  "prdd_id" integer,
  "st_id" integer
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
  "cnt_creator" integer,
  "cnt_description" nvarchar,
  "cnt_document_storagefilename" nvarchar,
  "cnt_documentname" nvarchar,
  "cnt_id" integer,
  "cnt_maincustomer" integer,
  "cnt_note" nvarchar,
  "cnt_realid" nvarchar,
  "cnt_status" nvarchar,
  "cnt_validfrom" datetime,
  "cnt_validtill" datetime,
  "ct_id" integer,
  "ctl_id" integer
)
;
CREATE TABLE "StoreRatingHistory" (
  "app_id" integer,
  "srh_achievementdata" nvarchar,
  "srh_storerating" decimal,
  "st_id" integer
)
;
CREATE TABLE "Order_tabPaymentTerm" (
  "ord_tid" integer,
  "ordpt_desc" nvarchar,
  "ordpt_due" integer,
  "ordpt_eom" integer,
  "ordpt_generatereceivable" integer,
  "ordpt_inttype" integer,
  "ordpt_lreserved" integer,
  "ordpt_nreserved" decimal,
  "ordpt_realid" nvarchar,
  "ordpt_treserved" nvarchar
)
;
CREATE TABLE "RestrictedProducts" (
  "customerid" integer,
  "productid" integer,
  "salesteamid" integer
)
;
CREATE TABLE "ReceivablePayment" (
  "app_id" integer,
  "cus_id" integer,
  "rp_date" datetime,
  "rp_id" nvarchar,
  "rp_printed" integer,
  "rp_status" nvarchar,
  "rp_stornodate" datetime,
  "rp_stornoid" nvarchar,
  "rp_sum" decimal,
  "rp_tid" integer,
  "trip_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "EditableFormAnswers" (
  "ans_id" integer,
  "app_id" integer,
  "frm_id" integer
)
;
CREATE TABLE "FormAnswerRows" (
  "fa_id" integer,
  "far_ans" nvarchar,
  "far_photocreatedat" datetime,
  "far_photouploaded" integer,
  "far_storagefilename" nvarchar,
  "fq_id" integer
)
;
CREATE TABLE "CusContact" (
  "cus_id" integer,
  "cusc_default" integer,
  "cusc_email" nvarchar,
  "cusc_fax" nvarchar,
  "cusc_flags" integer,
  "cusc_id" integer,
  "cusc_mobile" nvarchar,
  "cusc_phone" nvarchar
)
;
CREATE TABLE "SalesTeam" (
  "st_id" integer,
  "st_name" nvarchar,
  "st_realid" nvarchar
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
  "ge_guid" uniqueidentifier,
  "ge_id" integer,
  "ge_refvalue1" integer,
  "ge_refvalue2" nvarchar,
  "ge_refvalue3" integer,
  "ge_timestamp" datetime,
  "ge_type" integer,
  "ge_uploaded" integer
)
;
CREATE TABLE "CarBook" (
  "car_id" integer,
  "cb_date" datetime,
  "cb_endcusaddr1" nvarchar,
  "cb_endcusaddr2" nvarchar,
  "cb_endcuscity" nvarchar,
  "cb_endcusid" integer,
  "cb_endcusname" nvarchar,
  "cb_endcusstate" nvarchar,
  "cb_endcuszip" nvarchar,
  "cb_endlocation" nvarchar,
  "cb_id" integer,
  "cb_mileageatend" integer,
  "cb_mileageatstart" integer,
  "cb_note" nvarchar,
  "cb_startcusaddr1" nvarchar,
  "cb_startcusaddr2" nvarchar,
  "cb_startcuscity" nvarchar,
  "cb_startcusid" integer,
  "cb_startcusname" nvarchar,
  "cb_startcusstate" nvarchar,
  "cb_startcuszip" nvarchar,
  "cb_startlocation" nvarchar,
  "cb_type" integer,
  "usr_id" integer
)
;
CREATE TABLE "BookingSheetOrderIncentiveProduct" (
  "bsoh_id" integer,
  "bsoip_packagingunit" nvarchar,
  "bsoip_productlongname" nvarchar,
  "bsoip_productname" nvarchar,
  "bsoip_quantity" decimal,
  "prd_id" integer
)
;
CREATE TABLE "BookingSheetLog" (
  "app_id" integer,
  "bs_id" integer,
  "bsl_createdby" integer,
  "bsl_id" integer,
  "bsl_nosalereason" integer,
  "bsl_notsoldat" datetime,
  "cus_id" integer
)
;
CREATE TABLE "Order_tabCusInfo" (
  "ord_tid" integer,
  "ordci_addr1" nvarchar,
  "ordci_addr2" nvarchar,
  "ordci_city" nvarchar,
  "ordci_country" nvarchar,
  "ordci_district" nvarchar,
  "ordci_id" integer,
  "ordci_name1" nvarchar,
  "ordci_name2" nvarchar,
  "ordci_name3" nvarchar,
  "ordci_name4" nvarchar,
  "ordci_state" nvarchar,
  "ordci_zip" nvarchar
)
;
CREATE TABLE "ContractCustomer" (
  "cnt_id" integer,
  "cus_id" integer
)
;
CREATE TABLE "ReceivablePaymentItem" (
  "rcv_id" integer,
  "rp_tid" integer,
  "rpi_sum" decimal
)
;
CREATE TABLE "MonitoringTargetValuePRD" (
  "MT_ID" integer,
  "PRD_ID" integer,
  "MTTVPRD_TargetValue" decimal
)
;
CREATE TABLE "BrandsHierarchyNode" (
  "hie_id" integer,
  "hin_id" integer,
  "hin_idpath" nvarchar
)
;
CREATE TABLE "MonitoringAnsRowBrandHierarchy" (
  "hie_id" integer,
  "hin_id" integer,
  "mta_id" integer,
  "mtarbh_answer" nvarchar,
  "mtarbh_automaticanswer" nvarchar,
  "mtdr_id" integer
)
;
CREATE TABLE "MonitoringAnsRowProductClassification" (
  "cl_id" integer,
  "cl_key" integer,
  "mta_id" integer,
  "mtarpc_answer" nvarchar,
  "mtarpc_automaticanswer" nvarchar,
  "mtdr_id" integer
)
;
CREATE TABLE "MarkActConditionGroup" (
  "ma_id" integer,
  "macg_id" integer,
  "macg_minqty" integer,
  "macg_minqtyunit" nvarchar,
  "macg_name" nvarchar,
  "mag_id" integer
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
  "grp_idusr" integer,
  "rect_id" integer
)
;
CREATE TABLE "CustomerModificationRequestData" (
  "cmr_id" integer,
  "cmrd_approvalrequired" integer,
  "cmrd_fieldid" nvarchar,
  "cmrd_id" integer,
  "cmrd_newvalue" nvarchar,
  "cmrd_oldvalue" nvarchar,
  "st_id" integer
)
;
CREATE TABLE "OrderBatch" (
  "ob_batch" nvarchar,
  "ob_bestbefore" datetime,
  "ob_id" nvarchar,
  "ob_quantity" decimal,
  "ord_tid" integer,
  "ordr_id" integer
)
;
CREATE TABLE "OrderRecipient" (
  "or_mail" nvarchar,
  "or_recipientname" nvarchar,
  "ord_tid" integer
)
;
CREATE TABLE "TemporaryBookingSheetOrders" (
  "tbsoh_id" integer
)
;
CREATE TABLE "BookingSheetUsage" (
  "bs_id" integer,
  "bsu_id" integer,
  "bsu_seen" integer,
  "cus_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "CustomerInventory" (
  "ci_id" integer,
  "ci_quantity" decimal,
  "ci_unit" nvarchar,
  "ci_unitqty" decimal,
  "cus_id" integer,
  "ord_tid" integer,
  "prd_id" integer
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
  "cst_cl1" integer,
  "cst_cl10" integer,
  "cst_cl11" integer,
  "cst_cl12" integer,
  "cst_cl2" integer,
  "cst_cl3" integer,
  "cst_cl4" integer,
  "cst_cl5" integer,
  "cst_cl6" integer,
  "cst_cl7" integer,
  "cst_cl8" integer,
  "cst_cl9" integer,
  "prdd_id" integer,
  "prddst_applytotersubhierarchy" integer,
  "pst_cl1" integer,
  "pst_cl10" integer,
  "pst_cl11" integer,
  "pst_cl12" integer,
  "pst_cl2" integer,
  "pst_cl3" integer,
  "pst_cl4" integer,
  "pst_cl5" integer,
  "pst_cl6" integer,
  "pst_cl7" integer,
  "pst_cl8" integer,
  "pst_cl9" integer,
  "st_id" integer,
  "ter_id" integer
)
;
CREATE TABLE "OrderVat" (
  "ord_tid" integer,
  "ov_total" decimal,
  "ov_vatp" decimal,
  "ov_vats" decimal,
  "ov_vattype" nvarchar
)
;
CREATE TABLE "MonitoringExtendedProductList" (
  "cus_id" integer,
  "mta_id" integer,
  "mtd_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "PaymentItemBSO" (
  "bsoh_id" integer,
  "bspg_id" integer,
  "pmt_id" integer,
  "pmti_cl1" integer,
  "pmti_cl2" integer,
  "pmti_cl3" integer,
  "pmti_cl4" integer,
  "pmti_cl5" integer,
  "pmti_cl6" integer,
  "pmti_id" integer,
  "pmti_lreserved" integer,
  "pmti_nreserved" decimal,
  "pmti_treserved" nvarchar,
  "pmti_value" decimal,
  "prd_id" integer
)
;
CREATE TABLE "NoticeReadStatus" (
  "cus_id" integer,
  "ns_read" integer,
  "ntc_id" integer,
  "usr_id" integer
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
  "distl_id" integer,
  "distl_name" nvarchar,
  "distl_owner" nvarchar,
  "distl_private" integer,
  "distl_realid" nvarchar
)
;
CREATE TABLE "CustomerModificationRequest" (
  "cmr_approvalstatus" nvarchar,
  "cmr_approvedat" datetime,
  "cmr_approvedby" integer,
  "cmr_id" integer,
  "cmr_issuedat" datetime,
  "cmr_issuedby" integer,
  "cmr_modifiedcustomer" integer,
  "cmr_processedat" datetime,
  "cmr_processingstatus" nvarchar,
  "fa_id" integer
)
;
CREATE TABLE "ProdMoveRow" (
  "cl_id_reason" integer,
  "cl_key_reason" integer,
  "pm_tid" integer,
  "pmr_cl1" integer,
  "pmr_cl2" integer,
  "pmr_cl3" integer,
  "pmr_cl4" integer,
  "pmr_cl5" integer,
  "pmr_cl6" integer,
  "pmr_lreserved" integer,
  "pmr_note" nvarchar,
  "pmr_nreserved" decimal,
  "pmr_photo_storagefilename" nvarchar,
  "pmr_quantity" decimal,
  "pmr_row" integer,
  "pmr_serialnumber" nvarchar,
  "pmr_tagnumber" nvarchar,
  "pmr_takeawayreason" integer,
  "pmr_treserved" nvarchar,
  "prd_id" integer
)
;
CREATE TABLE "Devices" (
  "dev_desc" nvarchar,
  "dev_feversion" nvarchar,
  "dev_flags" integer,
  "dev_id" integer,
  "dev_model" nvarchar,
  "dev_operatingsystem" nvarchar,
  "dev_realid" nvarchar,
  "dev_type" integer,
  "usr_id" integer
)
;
CREATE TABLE "CustomerProductCode" (
  "cpc_value" decimal,
  "cus_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "Route" (
  "rou_id" integer,
  "rou_name" nvarchar,
  "rou_number" nvarchar,
  "ST_ID" integer
)
;
CREATE TABLE "RecommendationActivityLog" (
  "ad_id" integer,
  "app_id" integer,
  "ral_addressed" integer,
  "ral_datetime" datetime,
  "ral_successful" integer,
  "rec_id" integer
)
;
CREATE TABLE "AppointmentItem" (
  "app_id" integer,
  "appi_end" datetime,
  "appi_flags" integer,
  "appi_id" integer,
  "appi_start" datetime
)
;
CREATE TABLE "AppointmentCostCenter" (
  "acc_costcenter" integer,
  "acc_duration" integer,
  "app_id" integer
)
;
CREATE TABLE "OrderRowComboMember" (
  "orcm_disdesc" nvarchar,
  "orcm_id" integer,
  "orcm_productlongname" nvarchar,
  "orcm_productname" nvarchar,
  "orcm_qty" decimal,
  "orcm_realid" integer,
  "orcm_subtotal1" decimal,
  "orcm_subtotal2" decimal,
  "orcm_subtotal3" decimal,
  "orcm_subtotal4" decimal,
  "orcm_subtotal5" decimal,
  "orcm_taxp" decimal,
  "orcm_taxp2" decimal,
  "orcm_taxp3" decimal,
  "orcm_taxs" decimal,
  "orcm_taxs2" decimal,
  "orcm_taxs3" decimal,
  "orcm_total" decimal,
  "orcm_totalr" decimal,
  "orcm_unit" nvarchar,
  "orcm_unitprice" decimal,
  "orcm_unitqty" decimal,
  "ord_tid" integer,
  "ordr_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "TemporaryOrderMailNotificationRecipient" (
  "email" nvarchar,
  "name" nvarchar,
  "orderinternalid" integer
)
;
CREATE TABLE "AssortmentToCustomer" (
  "cus_id" integer,
  "hie_id_category" integer,
  "hie_id_typology" integer,
  "hin_id_category" integer,
  "hin_id_typology" integer,
  "prc_id" integer,
  "st_id" integer
)
;
CREATE TABLE "AssortmentRow" (
  "ass_id" integer,
  "assh_id" integer,
  "assr_assortmentstatus" integer,
  "assr_cl1" integer,
  "assr_cl2" integer,
  "assr_cl3" integer,
  "assr_cl4" integer,
  "assr_cl5" integer,
  "assr_cl6" integer,
  "assr_id" integer,
  "assr_lreserved" integer,
  "assr_lreserved2" integer,
  "assr_nreserved" decimal,
  "assr_nreserved2" decimal,
  "assr_treserved" nvarchar,
  "assr_treserved2" nvarchar,
  "assr_validfrom" datetime,
  "assr_validtill" datetime,
  "hie_id_typology" integer,
  "hin_id_typology" integer,
  "prd_id" integer
)
;
CREATE TABLE "LocationDataProductAnswer" (
  "ld_id" integer,
  "lde_id" integer,
  "ldpa_decimalnumber1" decimal,
  "ldpa_decimalnumber2" decimal,
  "ldpa_decimalnumber3" decimal,
  "ldpa_decimalnumber4" decimal,
  "ldpa_id" integer,
  "ldpa_number1" integer,
  "ldpa_number2" integer,
  "ldpa_number3" integer,
  "ldpa_number4" integer,
  "ldpa_onefrommany1" nvarchar,
  "ldpa_onefrommany2" nvarchar,
  "ldpa_onefrommany3" nvarchar,
  "ldpa_onefrommany4" nvarchar,
  "prd_id" integer
)
;
CREATE TABLE "ContractAttachment" (
  "ca_filename" nvarchar,
  "ca_id" integer,
  "ca_storagefilename" nvarchar,
  "cnt_id" integer
)
;
CREATE TABLE "VATException" (
  "cus_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "VatExceptionDocumentRowType" (
  "ord_inttype" integer,
  "ordr_type" integer
)
;
CREATE TABLE "UserCosts" (
  "app_id" integer,
  "bud_id" integer,
  "cb_id" integer,
  "st_id" integer,
  "trip_id" integer,
  "uc_cost" decimal,
  "uc_date" datetime,
  "uc_id" integer,
  "uc_note" nvarchar,
  "uc_receiptphoto_storagefilename" nvarchar,
  "uc_type" integer,
  "usr_id" integer
)
;
CREATE TABLE "CashRegister" (
  "cr_cashbal" decimal,
  "cr_id" integer,
  "cr_name" nvarchar,
  "cr_nextcriid" integer,
  "cr_pay" nvarchar,
  "usr_id" integer
)
;
CREATE TABLE "Receivables" (
  "rcv_cl1" integer,
  "rcv_cl2" integer,
  "rcv_cl3" integer,
  "rcv_cl4" integer,
  "rcv_cl5" integer,
  "rcv_cl6" integer,
  "rcv_cusid" integer,
  "rcv_deliveryid" integer,
  "rcv_due" datetime,
  "rcv_flags" integer,
  "rcv_id" integer,
  "rcv_invoiceid" nvarchar,
  "rcv_issued" datetime,
  "rcv_lreserved" integer,
  "rcv_note" nvarchar,
  "rcv_nreserved" decimal,
  "rcv_ordbilldate" datetime,
  "rcv_orddeldate" datetime,
  "rcv_orderid" nvarchar,
  "rcv_ordusrname" nvarchar,
  "rcv_paid" datetime,
  "rcv_payerid" integer,
  "rcv_realid" nvarchar,
  "rcv_returnid" integer,
  "rcv_sum" decimal,
  "rcv_sump" decimal,
  "rcv_transactionid" nvarchar,
  "rcv_treserved" nvarchar
)
;
CREATE TABLE "AppointmentStepAssignment" (
  "as_id" integer,
  "asa_id" integer,
  "asa_seqno" integer,
  "bs_id" integer,
  "frm_id" integer,
  "mtd_id" integer,
  "ord_tid" integer,
  "plg_id" integer,
  "sfd_id" integer,
  "td_id" integer
)
;
CREATE TABLE "MonitoringRestrictedProduct" (
  "cus_id" integer,
  "mta_id" integer,
  "mtd_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "MonitoringAnsCheckedRow" (
  "macr_answer" nvarchar,
  "mta_id" integer,
  "mtdr_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "TemporaryFormAnswerItemTag" (
  "answerinternalid" integer,
  "questionid" integer,
  "questiontagid" integer
)
;
CREATE TABLE "FormLastAnswer" (
  "cus_id" integer,
  "fla_answer" nvarchar,
  "fla_answerdate" datetime,
  "fq_id" integer,
  "frm_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "FormQuestion" (
  "FQ_ID" integer,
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
  "app_id" integer,
  "cus_id" integer,
  "pm_cl1" integer,
  "pm_cl2" integer,
  "pm_cl3" integer,
  "pm_cl4" integer,
  "pm_cl5" integer,
  "pm_cl6" integer,
  "pm_compensationid" integer,
  "pm_date" datetime,
  "pm_desc" nvarchar,
  "pm_hiddeninlist" integer,
  "pm_id" nvarchar,
  "pm_inttype" integer,
  "pm_lreserved" integer,
  "pm_note" nvarchar,
  "pm_nreserved" decimal,
  "pm_prodmovelinkid" integer,
  "pm_proposeddate" datetime,
  "pm_replenishmentid" integer,
  "pm_signature" nvarchar,
  "pm_signaturetext" nvarchar,
  "pm_status" integer,
  "pm_tid" integer,
  "pm_treserved" nvarchar,
  "rou_id" integer,
  "sto_id" integer,
  "trip_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "POSAuditRow" (
  "fa_id" integer,
  "pa_id" integer,
  "par_expectedquantity" decimal,
  "par_id" integer,
  "par_missingreason" integer,
  "par_photo_storagefilename" nvarchar,
  "par_quantity" decimal,
  "par_serialnumber" nvarchar,
  "par_tagnumber" nvarchar,
  "prd_id" integer
)
;
CREATE TABLE "ProductReturnable" (
  "pr_productid" integer,
  "pr_productqty" decimal,
  "pr_returnableid" integer
)
;
CREATE TABLE "PlanogramFulFillment" (
  "app_id" integer,
  "cus_id" integer,
  "fa_id" integer,
  "plg_id" integer,
  "plgf_created" datetime,
  "plgf_id" integer,
  "plgf_status" nvarchar,
  "usr_id" integer
)
;
CREATE TABLE "ShoppingListItem" (
  "cus_id" integer,
  "prd_id" integer,
  "sli_prodpack" nvarchar,
  "sli_quantity" decimal
)
;
CREATE TABLE "RouteTemplate" (
  "rt_creator" integer,
  "rt_id" integer,
  "rt_lreserved" integer,
  "rt_name" nvarchar,
  "rt_nreserved" decimal,
  "rt_realid" nvarchar,
  "rt_treserved" nvarchar,
  "usr_id" integer
)
;
CREATE TABLE "RouteTemplateItem" (
  "cus_id" integer,
  "rt_id" integer,
  "rti_apptype" integer,
  "rti_day" integer,
  "rti_duration" integer,
  "rti_id" integer,
  "rti_seqno" integer,
  "rti_time" integer
)
;
CREATE TABLE "EditableOrderMailNotificationRecipients" (
  "eomnr_email" nvarchar,
  "ord_tid" integer
)
;
CREATE TABLE "EditableDocuments" (
  "ord_tid" integer
)
;
CREATE TABLE "Trip" (
  "trip_end" datetime,
  "trip_id" integer,
  "trip_lreserved" integer,
  "trip_nreserved" decimal,
  "trip_number" nvarchar,
  "trip_realid" nvarchar,
  "trip_start" datetime,
  "trip_treserved" nvarchar,
  "usr_id" integer
)
;
CREATE TABLE "CustomerPayer" (
  "cp_default" integer,
  "cp_payer" nvarchar,
  "cus_id" integer,
  "st_id" integer
)
;
CREATE TABLE "MonitoringAppointmentTypeAssignment" (
  "app_type" integer,
  "mata_mandatory" integer,
  "mtd_id" integer
)
;
CREATE TABLE "MarkActGroup" (
  "ma_id" integer,
  "mag_id" integer,
  "mag_maxqty" integer,
  "mag_maxqtyunit" nvarchar,
  "mag_name" nvarchar
)
;
CREATE TABLE "PaymentType" (
  "pmtt_checkpayment" integer,
  "pmtt_id" integer,
  "pmtt_mandatorybank" nvarchar,
  "pmtt_mandatorycheck" nvarchar,
  "pmtt_mandatorycheckphoto" nvarchar,
  "pmtt_mandatorysignature" nvarchar,
  "pmtt_maxcheckdigit" integer,
  "pmtt_maxvalue" decimal,
  "pmtt_mincheckdigit" integer,
  "pmtt_minvalue" decimal,
  "pmtt_name" nvarchar,
  "pmtt_realid" integer
)
;
CREATE TABLE "EditablePaymentEmailRecipients" (
  "eper_mail" nvarchar,
  "pmt_id" integer
)
;
CREATE TABLE "Notice" (
  "ntc_body" nvarchar,
  "ntc_created" datetime,
  "ntc_creator" integer,
  "ntc_from" nvarchar,
  "ntc_id" integer,
  "ntc_realid" nvarchar,
  "ntc_subject" nvarchar,
  "ntc_till" datetime,
  "st_id" integer
)
;
CREATE TABLE "FormAnswerRowAttachmentTag" (
  "fa_id" integer,
  "fara_id" integer,
  "fq_id" integer,
  "fqt_id" integer
)
;
CREATE TABLE "FormQuestionTag" (
  "fq_id" integer,
  "fqt_id" integer,
  "fqt_tag" nvarchar
)
;
CREATE TABLE "FormAnswerRowTag" (
  "fa_id" integer,
  "fq_id" integer,
  "fqt_id" integer
)
;
CREATE TABLE "FormAppointmentTypeAssignment" (
  "app_type" integer,
  "fata_mandatory" integer,
  "frm_id" integer
)
;
CREATE TABLE "FormAnswerRowAttachment" (
  "fa_id" integer,
  "fara_createdat" datetime,
  "fara_id" integer,
  "fara_seqno" integer,
  "fara_storagefilename" nvarchar,
  "fara_uploaded" integer,
  "fq_id" integer
)
;
CREATE TABLE "POSAudit" (
  "app_id" integer,
  "cus_id" integer,
  "pa_id" integer,
  "pa_lreserved" integer,
  "pa_nreserved" decimal,
  "pa_placed" datetime,
  "pa_treserved" nvarchar,
  "usr_id" integer
)
;
CREATE TABLE "RouteGroup" (
  "grp_id" integer,
  "rou_id" integer
)
;
CREATE TABLE "AppointmentContact" (
  "ACO_ID" integer,
  "aco_lreserved" integer,
  "aco_nreserved" decimal,
  "aco_present" integer,
  "aco_treserved" nvarchar,
  "app_id" integer,
  "cus_id" integer
)
;
CREATE TABLE "Cus2Hierarchy" (
  "c2h_validfrom" datetime,
  "c2h_validtill" datetime,
  "cus_id" integer,
  "hie_id" integer,
  "hin_id" integer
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
  "bsoh_id" integer,
  "bsordd_deliverydate" datetime,
  "bsordd_id" integer,
  "bsordd_qty" decimal,
  "bspg_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "EditableBookingSheetOrderRecipients" (
  "bsoh_id" integer,
  "ebsor_mail" nvarchar
)
;
CREATE TABLE "TemporaryCompensationBasePrice" (
  "baseprice" decimal,
  "compensationinternalid" integer,
  "productinternalid" integer
)
;
CREATE TABLE "OrderRowDeliveryDate" (
  "ord_tid" integer,
  "ordr_id" integer,
  "ordrdd_deliverydate" datetime,
  "ordrdd_qty" decimal
)
;
CREATE TABLE "AppointmentStep" (
  "as_costcenter" integer,
  "as_id" integer,
  "asg_id" integer,
  "AS_RealID" nvarchar,
  "AS_Cmd" integer,
  "AS_Flags" integer,
  "AS_Highlighted" integer,
  "AS_SeqNo" integer,
  "AS_CmdParam" nvarchar,
  "AS_Desc" nvarchar
)
;
CREATE TABLE "AppointmentStepGroup" (
  "asg_id" integer,
  "ast_id" integer,
  "ASG_RealID" nvarchar,
  "ASG_Label" nvarchar,
  "ASG_SeqNo" integer,
  "ASG_VirtualGroup" integer,
  "ASG_Locked" integer,
  "ASG_SourceGroup" integer
)
;
CREATE TABLE "MonitoringAnsImportLog" (
  "mta_id" integer,
  "mtail_id" uniqueidentifier,
  "mtail_importedat" datetime,
  "mtail_photo_storagefilename" nvarchar,
  "mtail_result_storagefilename" nvarchar
)
;
CREATE TABLE "MonitoringAnsScenes" (
  "mta_id" integer,
  "mtasc_heatmapurl" nvarchar,
  "mtasc_stitchedphotourl" nvarchar,
  "sc_id" integer,
  "sct_id" integer
)
;
CREATE TABLE "ListingRow2Hierarchy" (
  "hie_id" integer,
  "hin_id" integer,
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
  "prd_id" integer
)
;
CREATE TABLE "ProdGroup2Hierarchy" (
  "grp_id" integer,
  "hie_id" integer,
  "hin_id" integer,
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
  "ma_id" integer,
  "macg_id" integer,
  "macgs_id" integer,
  "macgs_scaleqty" integer,
  "macgs_scaleunit" nvarchar
)
;
CREATE TABLE "CheckPayment" (
  "chpmt_bankname" nvarchar,
  "chpmt_date" datetime,
  "chpmt_number" nvarchar,
  "chpmt_photo_storagefilename" nvarchar,
  "pmt_id" integer
)
;
CREATE TABLE "PaymentRecipient" (
  "pmt_id" integer,
  "pmtr_mail" nvarchar,
  "pmtr_recipientname" nvarchar,
  "pmtr_sent" datetime
)
;
CREATE TABLE "NoticeAttachment" (
  "na_id" integer,
  "na_name" nvarchar,
  "na_storagefilename" nvarchar,
  "ntc_id" integer
)
;
CREATE TABLE "EditableLocationAnswers" (
  "app_id" integer,
  "ld_id" integer
)
;
CREATE TABLE "CustomerDistributor" (
  "cd_default" integer,
  "cd_distributor" nvarchar,
  "cus_id" integer,
  "st_id" integer
)
;
CREATE TABLE "CustomerModificationRequestSTAssignment" (
  "cmr_id" integer,
  "cmrsta_approvalrequired" integer,
  "cmrsta_unassign" integer,
  "st_id" integer
)
;
CREATE TABLE "ProdDiscountBudgetAssignment" (
  "bud_id" integer,
  "prdd_id" integer
)
;
CREATE TABLE "MessageRecipient" (
  "mr_read" integer,
  "msg_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "PriceListRow" (
  "pl_id" integer,
  "plr_price" decimal,
  "plr_validfrom" datetime,
  "plr_validtill" datetime,
  "prd_id" integer
)
;
CREATE TABLE "PaymentTerm" (
  "pt_desc" nvarchar,
  "pt_due" integer,
  "pt_eom" integer,
  "pt_generatereceivable" integer,
  "pt_id" integer,
  "pt_inttype" integer,
  "pt_lreserved" integer,
  "pt_nreserved" decimal,
  "pt_realid" nvarchar,
  "pt_treserved" nvarchar
)
;
CREATE TABLE "DailyStartEndPoint" (
  "dsep_date" datetime,
  "dsep_daystartinminutes" integer,
  "dsep_endpoint" nvarchar,
  "dsep_startpoint" nvarchar,
  "usr_id" integer
)
;
CREATE TABLE "EventUser" (
  "app_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "CustomerSTParentChildView" (
  "childcusid" integer,
  "parentcusid" integer,
  "salesteamid" integer
)
;
CREATE TABLE "Car" (
  "car_added" datetime,
  "car_currentmileage" integer,
  "car_depot" nvarchar,
  "car_description" nvarchar,
  "car_id" integer,
  "car_initialmileage" integer,
  "car_licenseplate" nvarchar,
  "car_lreserved" integer,
  "car_maxvolume" decimal,
  "car_maxweight" decimal,
  "car_nreserved" decimal,
  "car_treserved" nvarchar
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
  "cus_id" integer,
  "ma_id" integer,
  "mau_uses" integer,
  "ord_tid" integer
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
  "ld_id" integer,
  "lde_id" integer,
  "lde_type" integer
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
  "bsoh_id" integer,
  "bsor_mail" nvarchar,
  "bsor_recipientname" nvarchar,
  "bsor_sent" datetime
)
;
CREATE TABLE "BookingSheetOrderProductGroupDiscount" (
  "bsdd_id" integer,
  "bsoh_id" integer,
  "bsopg_discountvalue" decimal,
  "bspg_id" integer
)
;
CREATE TABLE "ProductQuotaPerCustomerSnapshot" (
  "cus_id" integer,
  "pq_id" integer,
  "pqpcs_spentatcustomer" decimal
)
;
CREATE TABLE "ProductQuotaInTotalSnapshot" (
  "pq_id" integer,
  "pqits_spent" decimal
)
;
CREATE TABLE "ProductQuotaTerritorySnapshot" (
  "pq_id" integer,
  "pqts_spentonterritory" decimal,
  "ter_id" integer
)
;
CREATE TABLE "TemporaryCostCenter" (
  "costcenterid" integer,
  "starttracking" datetime
)
;
CREATE TABLE "TemporaryPreviousStatusActivity" (
  "tapp_id" integer,
  "tapp_status" nvarchar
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
  "cus_id" integer,
  "ord_type_cl_id" integer,
  "ord_type_cl_key" nvarchar,
  "ordr_type_cl_id" integer,
  "ordr_type_cl_key" nvarchar,
  "pdlrv_value" decimal,
  "prd_id" integer,
  "prdd_id" integer,
  "st_id" integer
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
  "app_type" integer,
  "ast_customerhq" nvarchar,
  "ast_customerhqsalesteam" nvarchar,
  "ast_id" integer,
  "ast_locked" integer,
  "grp_idcus" integer,
  "AST_SeqNo" integer
)
;
CREATE TABLE "SceneTypeCustomerList" (
  "cus_id" integer,
  "sct_id" integer
)
;
CREATE TABLE "CodelistAssignment" (
  "ca_mastercl_id" integer,
  "ca_mastercl_key" nvarchar,
  "ca_slavecl_id" integer,
  "ca_slavecl_key" nvarchar
)
;
CREATE TABLE "MarkActGroupScale" (
  "mag_id" integer,
  "mags_id" integer,
  "mags_scaleqty" integer,
  "mags_scaleunit" nvarchar
)
;
CREATE TABLE "PerfectStoreDef" (
  "psd_averagerating" nvarchar,
  "psd_kpidefinition" nvarchar,
  "sg_id" integer,
  "sr_id" integer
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
  "cus_id" integer,
  "sg_id" integer
)
;
CREATE TABLE "Absence" (
  "abs_allday" integer,
  "abs_end" datetime,
  "abs_id" integer,
  "abs_note" nvarchar,
  "abs_start" datetime,
  "abs_status" nvarchar,
  "abs_type" integer,
  "usr_id" integer
)
;
CREATE TABLE "GamificationUserData" (
  "GUD_Data" nvarchar,
  "usr_id" integer
)
;
CREATE TABLE "GamificationKpiLastValue" (
  "gk_id" integer,
  "gkpilv_value" decimal
)
;
CREATE TABLE "Gamification_ObjectKpiLastValue" (
  "gk_id" integer,
  "gokpilv_kpivalue" decimal,
  "gokpilv_objectid" integer,
  "gokpilv_objecttype" integer,
  "usr_id" integer
)
;
CREATE TABLE "Message" (
  "msg_body" nvarchar,
  "msg_created" datetime,
  "msg_creator" integer,
  "msg_highpriority" integer,
  "msg_id" integer,
  "msg_realid" nvarchar,
  "msg_subject" nvarchar,
  "msg_till" datetime,
  "ROU_ID" integer
)
;
CREATE TABLE "OperationLog" (
  "app_id" integer,
  "dev_id" integer,
  "oc_definitionrefid" integer,
  "oc_id" integer,
  "oc_refid" integer,
  "ol_applicationtype" nvarchar,
  "ol_datetime" datetime,
  "ol_id" integer,
  "ol_id_start" integer,
  "ol_lat" float,
  "ol_long" float,
  "ol_note" nvarchar,
  "trip_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "SalesFolderTag_withFullTagView" (
  "sft_fulltag" nvarchar,
  "sft_id" integer,
  "sft_idpath" nvarchar,
  "sft_parentid" integer,
  "sft_tag" nvarchar
)
;
CREATE TABLE "SalesFolderDocument" (
  "cus_id" integer,
  "grp_idcus" integer,
  "grp_idroute" integer,
  "grp_idusr" integer,
  "ma_id" integer,
  "rou_id" integer,
  "sfd_addedbyuser" integer,
  "sfd_description" nvarchar,
  "sfd_filecreated" datetime,
  "sfd_filename" nvarchar,
  "sfd_fileupdated" datetime,
  "sfd_id" integer,
  "sfd_inttype" integer,
  "sfd_size" integer,
  "sfd_thumbnail_storagefilename" nvarchar,
  "sfd_url" nvarchar,
  "sfd_validfrom" datetime,
  "sfd_validtill" datetime,
  "usr_id" integer
)
;
CREATE TABLE "SecurityRole" (
  "hoc_id" integer,
  "sr_description" nvarchar,
  "sr_id" integer,
  "sr_name" nvarchar,
  "sr_seqno" integer,
  "sr_systemrole" integer
)
;
CREATE TABLE "DocLib" (
  "dl_flags" integer,
  "dl_id" integer,
  "dl_inttype" integer,
  "dl_keywords" nvarchar,
  "dl_lastconchange" datetime,
  "dl_name" nvarchar,
  "dl_note" nvarchar,
  "dl_realid" nvarchar,
  "dl_refid" integer,
  "dl_refid2" nvarchar,
  "dl_reftab" nvarchar,
  "dl_storagefilename" nvarchar,
  "dl_type" integer
)
;
CREATE TABLE "DocLibST" (
  "dl_id" integer,
  "dlst_flags" integer,
  "st_id" integer
)
;
CREATE TABLE "HamOptionItemDef" (
  "hod_id" integer,
  "hoid_default" integer,
  "hoid_id" integer,
  "hoid_intid" integer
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
  "cus_id" integer,
  "ntc_id" integer
)
;
CREATE TABLE "LocationDataPOS" (
  "ld_id" integer,
  "ldp_type" integer
)
;
CREATE TABLE "DistributionListMember" (
  "distl_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "AssortmentHistoryFE" (
  "afh_assortmentstatus" integer,
  "ass_id" integer,
  "assh_id" integer,
  "hie_id_category" integer,
  "hie_id_typology" integer,
  "hin_id_category" integer,
  "hin_id_typology" integer,
  "hin_id_typologyrequest" integer,
  "mta_id" integer,
  "prc_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "ClassificationNode" (
  "ch_id" integer,
  "chn_id" integer,
  "chn_idpath" nvarchar,
  "chn_name" nvarchar,
  "chn_realid" nvarchar,
  "chn_super_id" integer
)
;
CREATE TABLE "BookingSheetProductGroup" (
  "bs_id" integer,
  "bspg_cl1" integer,
  "bspg_cl2" integer,
  "bspg_cl3" integer,
  "bspg_cl4" integer,
  "bspg_cl5" integer,
  "bspg_cl6" integer,
  "bspg_discounttype" nvarchar,
  "bspg_id" integer,
  "bspg_joinedgroupsid" nvarchar,
  "bspg_lreserved" integer,
  "bspg_lreserved2" integer,
  "bspg_name" nvarchar,
  "bspg_nreserved" decimal,
  "bspg_nreserved2" decimal,
  "bspg_packagingunit" nvarchar,
  "bspg_rebatecap" integer,
  "bspg_treserved" nvarchar,
  "bspg_treserved2" nvarchar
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
  "prd_id" integer,
  "prdd_id" integer
)
;
CREATE TABLE "SceneType" (
  "sct_id" integer,
  "sct_name" nvarchar,
  "sct_realid" nvarchar,
  "GRP_IDCus" integer,
  "SCT_CustomerHQ" nvarchar
)
;
CREATE TABLE "MonitoringTarget" (
  "grp_idcus" integer,
  "mt_customerhq" nvarchar,
  "mt_description" nvarchar,
  "mt_id" integer,
  "mt_inttype" integer,
  "mt_validfrom" datetime,
  "mt_validtill" datetime,
  "mtd_id" integer
)
;
CREATE TABLE "MonitoringTargetCustomer" (
  "cus_id" integer,
  "mt_id" integer
)
;
CREATE TABLE "MonitoringTargetValuePRC" (
  "mt_id" integer,
  "mttvprc_targetvalue" decimal,
  "prc_id" integer
)
;
CREATE TABLE "PaymentTypeAssignment" (
  "cus_id" integer,
  "pmtt_id" integer,
  "st_id" integer
)
;
CREATE TABLE "RecommendationTypeFormAssignment" (
  "frm_id" integer,
  "rect_id" integer
)
;
CREATE TABLE "FormQuestionAttachment" (
  "fq_id" integer,
  "fqa_attachment_storagefilename" nvarchar,
  "fqa_attachmentname" nvarchar,
  "fqa_id" integer
)
;
CREATE TABLE "CustomerBillTo" (
  "cbt_billto" nvarchar,
  "cbt_default" integer,
  "cus_id" integer,
  "st_id" integer
)
;
CREATE TABLE "CustomerShipTo" (
  "csh_default" integer,
  "csh_shipto" nvarchar,
  "cus_id" integer,
  "st_id" integer
)
;
CREATE TABLE "CusAddress" (
  "cus_id" integer,
  "cusa_addr1" nvarchar,
  "cusa_addr2" nvarchar,
  "cusa_city" nvarchar,
  "cusa_country" nvarchar,
  "cusa_default" integer,
  "cusa_district" nvarchar,
  "cusa_state" nvarchar,
  "cusa_zip" nvarchar,
  "CUSA_ID" integer
)
;
CREATE TABLE "AbsenceLog" (
  "abs_id" integer,
  "absl_date" datetime,
  "absl_guid" uniqueidentifier,
  "absl_note" nvarchar,
  "absl_status" nvarchar,
  "usr_id" integer
)
;
CREATE TABLE "TemporarySentMessages" (
  "msg_id" integer
)
;
CREATE TABLE "MessageAttachment" (
  "msg_id" integer,
  "msga_id" integer,
  "msga_name" nvarchar,
  "msga_storagefilename" nvarchar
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
  "cus_id" integer,
  "ppc_confirmed" datetime,
  "ppc_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "SalesFolderDocumentTag" (
  "sfd_id" integer,
  "sft_id" integer
)
;
CREATE TABLE "SecurityRolePermission" (
  "sr_id" integer,
  "srp_accesslevel" nvarchar,
  "srp_objectid" nvarchar
)
;
CREATE TABLE "Planogram" (
  "grp_idcus" integer,
  "plg_cl1" integer,
  "plg_cl2" integer,
  "plg_cl3" integer,
  "plg_cl4" integer,
  "plg_cl5" integer,
  "plg_cl6" integer,
  "plg_id" integer,
  "plg_lreserved" integer,
  "plg_name" nvarchar,
  "plg_nreserved" decimal,
  "plg_photo" nvarchar,
  "plg_realid" nvarchar,
  "plg_thumbnail" blob,
  "plg_treserved" nvarchar,
  "plg_validfrom" datetime,
  "plg_validtill" datetime,
  "st_id" integer,
  "PLG_CustomerHQ" nvarchar,
  "HIN_ID" integer,
  "HIE_ID" integer
)
;
CREATE TABLE "EditablePlanograms" (
  "app_id" integer,
  "plg_id" integer
)
;
CREATE TABLE "TaskAppointmentTypeAssignment" (
  "app_type" integer,
  "td_id" integer
)
;
CREATE TABLE "EditableTaskDefinitions" (
  "td_id" integer
)
;
CREATE TABLE "OrderRelatedInvoices" (
  "ori_invoiceid" nvarchar,
  "ori_orderinternalid" integer
)
;
CREATE TABLE "EditablePayments" (
  "pmt_id" integer
)
;
CREATE TABLE "CheckPaymentNumberHistory" (
  "chpmt_number" nvarchar
)
;
CREATE TABLE "BookingSheetProductDelDate" (
  "bspdd_deliverydate" datetime,
  "bspdd_id" integer,
  "bspg_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "BookingSheetIncentiveProduct" (
  "bs_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "ProductQuota" (
  "grp_idcus" integer,
  "pq_customerhq" integer,
  "pq_displayunit" nvarchar,
  "pq_id" integer,
  "pq_inttype" integer,
  "pq_realid" nvarchar,
  "pq_validfrom" datetime,
  "pq_validtill" datetime,
  "pq_value" decimal,
  "prd_id" integer,
  "ter_id" integer
)
;
CREATE TABLE "SalesFolderDocumentStatusByUser" (
  "sfd_id" integer,
  "sfdsu_openedat" datetime,
  "usr_id" integer
)
;
CREATE TABLE "EditableDriversLogs" (
  "cb_id" integer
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
  "dev_id" integer,
  "tb_actualid" integer,
  "tb_id" integer,
  "tb_maxid" integer,
  "tb_minid" integer,
  "tb_name" nvarchar
)
;
CREATE TABLE "CustomerListingNode" (
  "hieid" integer,
  "hinid" integer
)
;
CREATE TABLE "ContractTypeLocalization" (
  "ct_id" integer,
  "ctl_id" integer,
  "ctl_language" nvarchar,
  "frm_id" integer
)
;
CREATE TABLE "ContractType" (
  "ct_allowuploadattachmentonfe" integer,
  "ct_allowuploadcontractdocumentonfe" integer,
  "ct_defaultvalidfrom" datetime,
  "ct_defaultvalidtill" datetime,
  "ct_description" nvarchar,
  "ct_id" integer,
  "ct_realid" nvarchar,
  "ct_validityrequired" integer,
  "st_id" integer
)
;
CREATE TABLE "ApprovalItemUserAssignment" (
  "ai_id" integer,
  "aiua_primaryassignment" integer,
  "usr_id" integer
)
;
CREATE TABLE "NonWorkingDay" (
  "nwd_day" datetime
)
;
CREATE TABLE "NonWorkingDayException" (
  "nwd_day" datetime,
  "sr_id" integer,
  "st_id" integer,
  "usr_id" integer
)
;
CREATE TABLE "WeekendException" (
  "sr_id" integer,
  "st_id" integer,
  "usr_id" integer,
  "we_weekendday" integer
)
;
CREATE TABLE "MonitoringDefRowDependency" (
  "mtd_id" integer,
  "mtdr_id_depending" integer,
  "mtdr_id_source" integer,
  "mtdrd_answerdefinition" nvarchar
)
;
CREATE TABLE "MonitoringLastAnswerProdCat" (
  "cus_id" integer,
  "mla_lastanswer" nvarchar,
  "mla_lastanswerdate" datetime,
  "mtd_id" integer,
  "mtdr_id" integer,
  "prc_id" integer,
  "USR_ID" integer
)
;
CREATE TABLE "MonitoringLastAnswerBrandHierarchy" (
  "cus_id" integer,
  "hie_id" integer,
  "hin_id" integer,
  "mla_lastanswer" nvarchar,
  "mla_lastanswerdate" datetime,
  "mtd_id" integer,
  "mtdr_id" integer,
  "USR_ID" integer
)
;
CREATE TABLE "MonitoringLastAnswerProductClassification" (
  "cl_id" integer,
  "cl_key" integer,
  "cus_id" integer,
  "mla_lastanswer" nvarchar,
  "mla_lastanswerdate" datetime,
  "mtd_id" integer,
  "mtdr_id" integer,
  "USR_ID" integer
)
;
CREATE TABLE "MonitoringDefAttachment" (
  "mtd_id" integer,
  "mtda_id" integer,
  "mtda_name" nvarchar,
  "mtda_storagefilename" nvarchar
)
;
CREATE TABLE "RouteCustomer" (
  "CUS_ID" integer,
  "ROU_ID" integer
)
;
CREATE TABLE "MapCusID" (
  "cus_id" integer,
  "dst_id" integer,
  "mc_cusid" nvarchar,
  "mc_id" integer,
  "mc_note" nvarchar,
  "mc_realid" nvarchar,
  "mc_type" integer
)
;
CREATE TABLE "WholesalerProductcode" (
  "WPC_VALUE" decimal,
  "CUS_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "ComboProductCondition" (
  "cpc_id" integer,
  "cpc_inttype" nvarchar,
  "cpc_maxqty" decimal,
  "cpc_packagingunit" nvarchar,
  "grp_idcus" integer,
  "prd_id" integer
)
;
CREATE TABLE "OperationCodes" (
  "oc_flags" integer,
  "oc_id" integer
)
;
CREATE TABLE "Stock" (
  "dst_id" integer,
  "sto_id" integer,
  "sto_name" nvarchar,
  "sto_realid" nvarchar,
  "sto_type" integer,
  "usr_id" integer
)
;
CREATE TABLE "PlanogramCompSurvey2ST" (
  "frm_id" integer,
  "st_id" integer
)
;
CREATE TABLE "RecommendationCategory" (
  "recc_id" integer,
  "recc_name" nvarchar
)
;
CREATE TABLE "AppointmentStepRecommendationAssignment" (
  "as_id" integer,
  "recc_id" integer,
  "rect_id" integer
)
;
CREATE TABLE "Upload_Blob" (
  "BT_StorageFileName" nvarchar
)
;
CREATE TABLE "PrintTemplate" (
  "pt_compatibility" nvarchar,
  "pt_friendlyname" nvarchar,
  "pt_id" integer,
  "pt_name" nvarchar,
  "pt_type" nvarchar,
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
  "taa_achievement" decimal,
  "taa_dailyneed" decimal,
  "taa_from" datetime,
  "taa_id" integer,
  "taa_lastrecalc" datetime,
  "taa_prediction" decimal,
  "taa_target" integer,
  "taa_till" datetime,
  "taa_weight" integer,
  "tad_id" integer,
  "ter_id" integer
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
  "hod_id" integer,
  "hoid_id" integer
)
;
CREATE TABLE "HamOptConfigItem" (
  "hoc_id" integer,
  "hod_id" integer,
  "hoid_id" integer
)
;
CREATE TABLE "CustomerPARLevel" (
  "CPL_Quantity" decimal,
  "CUS_ID" integer,
  "PRD_ID" integer
)
;
CREATE TABLE "CashRegisterItemBankNote" (
  "cr_id" integer,
  "cri_id" integer,
  "crib_description" nvarchar,
  "crib_id" integer,
  "crib_quantity" decimal,
  "crib_value" decimal
)
;
CREATE TABLE "Deposit" (
  "dep_id" integer,
  "dep_signature" nvarchar,
  "trip_id" integer
)
;
CREATE TABLE "MonitoringDefSceneTypes" (
  "mtd_id" integer,
  "sct_id" integer
)
;
CREATE TABLE "SceneTypeProductList" (
  "prd_id" integer,
  "sct_id" integer
)
;
CREATE TABLE "LocationProductQuestion" (
  "lpq_answerbyscanner" integer,
  "lpq_fieldid" nvarchar,
  "lpq_id" integer,
  "lpq_lreserved" integer,
  "lpq_mandatory" integer,
  "lpq_nreserved" decimal,
  "lpq_questiontext" nvarchar,
  "lpq_treserved" nvarchar,
  "ST_ID" integer
)
;
CREATE TABLE "LocationProductQuestionItem" (
  "lpq_id" integer,
  "lpqi_id" integer,
  "lpqi_itemtext" nvarchar,
  "lpqi_sequencenumber" integer
)
;
CREATE TABLE "FormRowValidation" (
  "fq_id" integer,
  "frm_id" integer,
  "frv_type" integer,
  "frv_validationfunction" nvarchar,
  "frv_validationmessage" nvarchar
)
;
CREATE TABLE "AppointmentTypeDuration" (
  "ATD_Duration" integer,
  "APP_Type" integer,
  "CUS_ID" integer
)
;
CREATE TABLE "Classification" (
  "ch_id" integer,
  "ch_name" nvarchar,
  "ch_realid" nvarchar
)
;
CREATE TABLE "ClassificationST" (
  "ch_id" integer,
  "st_id" integer
)
;
CREATE TABLE "BookingSheetDiscountDef" (
  "bsdd_discountvalue" decimal,
  "bsdd_id" integer,
  "bsdd_minqty" decimal,
  "bspg_id" integer
)
;
CREATE TABLE "BookingSheetAttachment" (
  "bs_id" integer,
  "bsa_id" integer,
  "bsa_name" nvarchar,
  "bsa_storagefilename" nvarchar
)
;
CREATE TABLE "GenInfoTST" (
  "GIT_ID" integer,
  "ST_ID" integer
)
;
CREATE TABLE "ProductQuotaTerritoryAssignment" (
  "pqta_territorykeeps" decimal,
  "ter_id" integer,
  "PQ_ID" integer
)
;
CREATE TABLE "customerProductCodeRow" (
  "prd_id" integer
)
;
CREATE TABLE "RecommendationTypeFormRowAction" (
  "fq_id" integer,
  "frm_id" integer,
  "rtfra_action" nvarchar,
  "rtfra_condition" nvarchar
)
;
CREATE TABLE "SBTAudit" (
  "app_id" integer
)
;
CREATE TABLE "AppointmentSubtypeCustomer" (
  "ast_id" integer,
  "cus_id" integer
)
;
CREATE TABLE "ComboProductQtyPerActivityView" (
  "app_id" integer,
  "atomicunitsold" decimal,
  "cpc_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "ComboProductQtyPerCustomerView" (
  "atomicunitsold" decimal,
  "cpc_id" integer,
  "cus_id" integer,
  "prd_id" integer
)
;
CREATE TABLE "TabIDConfig" (
  "tb_name" nvarchar,
  "tbc_prefix" nvarchar
)
;
CREATE TABLE "NoticeRouteAvailability" (
  "ntc_id" integer,
  "rou_id" integer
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
