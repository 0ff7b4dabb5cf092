/*
 * Builds the WHERE conditions of a product query from SQL fragments that each begin with "and".
 * Most public Filter methods pair one constant fragment with its bound parameters in a Filter and
 * hand it to AddFilter right away. The listing, minimum-must-list, monitoring and full-text
 * methods also record state in private fields, or only record it. That state takes effect only
 * through the internal methods: SetTemporaryTables fills the ListedProducts and
 * MinimumMustListProducts tables and adds the minimum-must-list filter, and SetCustomerForFilter
 * or InitFullTextSearchFilter turns stored search text into a filter. Merge copies the state and
 * the base filters from another builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.PosMaterials;
using Ixritec.BusinessLayer.Products.Filters;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Listings;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.BusinessLayer.Products
{
    /// <summary>
    /// AddFilter and the base Merge come from BusinessObjectCollectionFilterBuilder. Every fragment
    /// here is written as a continuation of an existing WHERE clause, so each starts with "and".
    /// </summary>
    public class ProductCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Compares PRD_ComboProduct with 0, while OnlyComboProductStatement compares it with 1. It
        /// is internal rather than private, so other code in the assembly can append the same text.
        /// </summary>
        internal const string OnlyNotComboProductStatement =
@"
         and Product.PRD_ComboProduct = 0";

        /// <summary>
        /// Twelve fragments of the same shape follow, one for each PRD_CLn column. Each compares
        /// one product codelist column with a parameter named codelistn, which is bound by the
        /// matching FilterProductsWhereCodelistnValueIs method.
        /// </summary>
        private const string OnlyOrderProductsWhereCodelist1Statement =
@"
         and Product.PRD_CL1 = @codelist1";

        private const string OnlyOrderProductsWhereCodelist2Statement =
@"
         and Product.PRD_CL2 = @codelist2";

        private const string OnlyOrderProductsWhereCodelist3Statement =
@"
         and Product.PRD_CL3 = @codelist3";

        private const string OnlyOrderProductsWhereCodelist4Statement =
@"
         and Product.PRD_CL4 = @codelist4";

        private const string OnlyOrderProductsWhereCodelist5Statement =
@"
         and Product.PRD_CL5 = @codelist5";

        private const string OnlyOrderProductsWhereCodelist6Statement =
@"
         and Product.PRD_CL6 = @codelist6";

        private const string OnlyOrderProductsWhereCodelist7Statement =
@"
         and Product.PRD_CL7 = @codelist7";

        private const string OnlyOrderProductsWhereCodelist8Statement =
@"
         and Product.PRD_CL8 = @codelist8";

        private const string OnlyOrderProductsWhereCodelist9Statement =
@"
         and Product.PRD_CL9 = @codelist9";

        private const string OnlyOrderProductsWhereCodelist10Statement =
@"
         and Product.PRD_CL10 = @codelist10";

        private const string OnlyOrderProductsWhereCodelist11Statement =
@"
         and Product.PRD_CL11 = @codelist11";

        private const string OnlyOrderProductsWhereCodelist12Statement =
@"
         and Product.PRD_CL12 = @codelist12";

        /// <summary>
        /// Flag tests use a bit mask: (flags &amp; mask) = mask needs every bit of the mask set.
        /// For example, with mask 4, flags 6 gives 6 &amp; 4 = 4 and the product matches, while
        /// flags 3 gives 0 and it does not.
        /// </summary>
        private const string OnlyPOSMaterialStatement =
@"
         and ((Product.PRD_FLAGS & @flagPosMaterial) = @flagPosMaterial)";

        /// <summary>
        /// The negated form needs none of the mask bits set, so the two fragments split products
        /// into disjoint sets.
        /// </summary>
        private const string OnlyNotPOSMaterialStatement =
@"
         and ((Product.PRD_FLAGS & @flagPosMaterial) = 0)";

        /// <summary>
        /// Same mask test on the new-product bit. The column is spelled PRD_Flags here and
        /// PRD_FLAGS in the POS fragments, and both spellings are used for the same test.
        /// </summary>
        private const string OnlyNewProductStatement =
@"
         and ((Product.PRD_Flags & @flagNewProduct) = @flagNewProduct)";

        private const string OnlyNotNewProductStatement =
@"
         and ((Product.PRD_Flags & @flagNewProduct) = 0)";

        /// <summary>
        /// Virtual-product bit test, bound by FilterVirtualProducts and FilterNonVirtualProducts to
        /// Product.FlagVirtual.
        /// </summary>
        private const string OnlyVirtualProductStatement =
@"
         and ((Product.PRD_Flags & @flagVirtualProduct) = @flagVirtualProduct)";

        private const string OnlyNotVirtualProductStatement =
@"
         and ((Product.PRD_Flags & @flagVirtualProduct) = 0)";

        /// <summary>
        /// Competitive-product bit test, bound to Product.FlagCompetetive.
        /// </summary>
        private const string OnlyCompetetiveProductStatement =
@"
         and ((Product.PRD_Flags & @flagCompetitiveProduct) = @flagCompetitiveProduct)";

        private const string OnlyNotCompetetiveProductStatement =
@"
         and ((Product.PRD_Flags & @flagCompetitiveProduct) = 0)";

        private const string OnlyHighlightedProductStatement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID in (@salesTeamIds)
                       and (ProductST.PST_Flags & @flagHighlightedProduct) = @flagHighlightedProduct)";

        /// <summary>
        /// A product is excluded if it is highlighted for any listed team. Products with no
        /// ProductST row for those teams pass, because the NOT EXISTS finds nothing.
        /// </summary>
        private const string OnlyNonHighlightedProductStatement =
@"
         and not Exists (select 1 
                           from ProductST 
                          where ProductST.PRD_ID = Product.PRD_ID
                            and ProductST.ST_ID in (@salesTeamIds)
                            and (ProductST.PST_Flags & @flagHighlightedProduct) = @flagHighlightedProduct)";

        /// <summary>
        /// Keeps only combo products. The counterpart of OnlyNotComboProductStatement.
        /// </summary>
        private const string OnlyComboProductStatement =
@"
         and Product.PRD_ComboProduct = 1";

        /// <summary>
        /// Non-combo products and combo products without PRD_ValidTill always pass. Other combo
        /// products pass only when their end date is on or after the filter date. date() compares
        /// calendar days, so an end at 08:00 still passes a filter made at 17:00 on the same day.
        /// </summary>
        private const string OnlyValidTillComboProductStatement =
@"
           and (   (   (Product.PRD_ComboProduct = 0) 
                    or (Product.PRD_ValidTill is NULL))
                or 
                   (date(Product.PRD_ValidTill) >= date(@validTillDate)))";

        /// <summary>
        /// Mirror of the valid-till test. A combo product passes when it has no start date, or its
        /// start day is on or before the filter day. Non-combo rows always pass.
        /// </summary>
        private const string OnlyValidFromComboProductStatement =
@"
           and (   (   (Product.PRD_ComboProduct = 0) 
                    or (Product.PRD_ValidFrom is NULL))
                or 
                   (date(Product.PRD_ValidFrom) <= date(@validFromDate)))";

        /// <summary>
        /// Keeps the products listed as members of one parent combo product. The parent is bound
        /// through filterParentProductInternalId.
        /// </summary>
        private const string OnlyComboProductMemberStatement =
@"
         and Exists (select 1 
                       from ComboProductMember 
                      where ComboProductMember.CPRD_MemberProductID = Product.PRD_ID
                        and ComboProductMember.CPRD_ParentProductID = @filterParentProductInternalId)";

        /// <summary>
        /// Refers to the outer query's ProductId column rather than Product.PRD_ID, so the query
        /// must expose a column of that name. It keeps products appearing on any row of the order
        /// with the given ORD_TID.
        /// </summary>
        private const string OnlyProductsFromOrderStatement =
@"
         and ProductId in (select OrderRow.PRD_ID
                             from OrderRow
                            where OrderRow.ORD_TID = @ordTid)";

        /// <summary>
        /// Keeps products that have at least one ProdPackU row. The selected column only makes the
        /// subquery return a row.
        /// </summary>
        private const string OnlyProductsWithPackageStatement =
@"
         and exists (select ProdPackU.PPU_ID
                             from ProdPackU
                           where ProdPackU.PRD_ID = Product.PRD_ID)";

        /// <summary>
        /// {0} is filled by string.Format in FilterProductsForSalesTeams with or-joined ST_ID
        /// comparisons. Any literal brace added to this text would need to be doubled, or Format
        /// would throw.
        /// </summary>
        private const string OnlyProductsForSalesTeamsStatement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ({0}))";

        /// <summary>
        /// Twelve fragments of the same shape follow. Each needs a ProductST row for one specific
        /// sales team whose PST_CLn equals the value, so a product not assigned to that team is
        /// excluded even if the value would match.
        /// </summary>
        private const string OnlyOrderProductsWhereSTCodelist1Statement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID = @stIDCodelist1
                       and ProductST.PST_CL1 = @stCodelist1)";

        private const string OnlyOrderProductsWhereSTCodelist2Statement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID = @stIDCodelist2
                       and ProductST.PST_CL2 = @stCodelist2)";

        private const string OnlyOrderProductsWhereSTCodelist3Statement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID = @stIDCodelist3
                       and ProductST.PST_CL3 = @stCodelist3)";

        private const string OnlyOrderProductsWhereSTCodelist4Statement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID = @stIDCodelist4
                       and ProductST.PST_CL4 = @stCodelist4)";

        private const string OnlyOrderProductsWhereSTCodelist5Statement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID = @stIDCodelist5
                       and ProductST.PST_CL5 = @stCodelist5)";

        private const string OnlyOrderProductsWhereSTCodelist6Statement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID = @stIDCodelist6
                       and ProductST.PST_CL6 = @stCodelist6)";

        private const string OnlyOrderProductsWhereSTCodelist7Statement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID = @stIDCodelist7
                       and ProductST.PST_CL7 = @stCodelist7)";

        private const string OnlyOrderProductsWhereSTCodelist8Statement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID = @stIDCodelist8
                       and ProductST.PST_CL8 = @stCodelist8)";

        private const string OnlyOrderProductsWhereSTCodelist9Statement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID = @stIDCodelist9
                       and ProductST.PST_CL9 = @stCodelist9)";

        private const string OnlyOrderProductsWhereSTCodelist10Statement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID = @stIDCodelist10
                       and ProductST.PST_CL10 = @stCodelist10)";

        private const string OnlyOrderProductsWhereSTCodelist11Statement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID = @stIDCodelist11
                       and ProductST.PST_CL11 = @stCodelist11)";

        private const string OnlyOrderProductsWhereSTCodelist12Statement =
@"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID = @stIDCodelist12
                       and ProductST.PST_CL12 = @stCodelist12)";

        /// <summary>
        /// A product passes by either of two routes. It can be listed directly on the hierarchy
        /// node through ListingRow2Hierarchy, or it can belong to a product group attached to that
        /// node. For both routes, a null ValidFrom or ValidTill leaves that end open. Coalesce
        /// turns a missing GRP_From or GRP_Till into the current date itself, so that comparison is
        /// always true.
        /// </summary>
        private const string OnlyProductsInListingStatement =
@"
         and (   (ProductId in (select ListingRow2Hierarchy.PRD_ID
                                  from ListingRow2Hierarchy
                                 where (    ListingRow2Hierarchy.HIE_ID = @listingFilterHieId
                                        and ListingRow2Hierarchy.HIN_ID = @listingFilterHinId
                                       )
                                   and (   ListingRow2Hierarchy.LR2H_VALIDFROM is NULL
                                        or date(ListingRow2Hierarchy.LR2H_VALIDFROM) <= date(@listingCurrentDateTime)
                                       )
                                   and (   ListingRow2Hierarchy.LR2H_VALIDTILL is NULL
                                        or date(ListingRow2Hierarchy.LR2H_VALIDTILL) >= date(@listingCurrentDateTime)
                                       ))
                 )
              or (ProductId in (select ProdGroup.PRD_ID
                                  from ProdGroup2Hierarchy
                                       join ProdGroup
                                         on ProdGroup.GRP_ID = ProdGroup2Hierarchy.GRP_ID
                                       join GroupDefinition 
                                         on GroupDefinition.GRP_ID = ProdGroup.GRP_ID
                                 where (    ProdGroup2Hierarchy.HIE_ID = @listingFilterHieId
                                        and ProdGroup2Hierarchy.HIN_ID = @listingFilterHinId
                                       )
                                   and (   ProdGroup2Hierarchy.PG2H_ValidFrom is NULL
                                        or date(ProdGroup2Hierarchy.PG2H_ValidFrom) <= date(@listingCurrentDateTime)
                                       )
                                   and (   ProdGroup2Hierarchy.PG2H_ValidTill is NULL
                                        or date(ProdGroup2Hierarchy.PG2H_ValidTill) >= date(@listingCurrentDateTime)
                                       )
                                   and Coalesce(date(GroupDefinition.GRP_From), date(@listingCurrentDateTime)) <= date(@listingCurrentDateTime) 
                                   and Coalesce(date(GroupDefinition.GRP_Till), date(@listingCurrentDateTime)) >= date(@listingCurrentDateTime))
                 )
             )";

        /// <summary>
        /// Keeps products linked to the minimum-must-list node through Prod2Hierarchy whose
        /// validity window, with null ends open, contains the current day.
        /// </summary>
        private const string OnlyProductsInMinimumMustListStatement =
@"
         and ProductId in (select distinct Prod2Hierarchy.PRD_ID
                             from Prod2Hierarchy
                            where (    Prod2Hierarchy.HIE_ID = @mmlFilterHieId
                                   and Prod2Hierarchy.HIN_ID = @mmlFilterHinId
                                  )
                              and (   Prod2Hierarchy.P2H_ValidFrom is NULL
                                   or date(Prod2Hierarchy.P2H_ValidFrom) <= date(@mmlCurrentDateTime)
                                  )
                              and (   Prod2Hierarchy.P2H_ValidTill is NULL
                                   or date(Prod2Hierarchy.P2H_ValidTill) >= date(@mmlCurrentDateTime)
                                  ))";

        private const string PrefixMonitoringAnswerParameters = "%MACROQUESTIONTYPE%";

        /// <summary>
        /// Marker inside the MonitoringAnsRow subqueries. One of the answer-column conditions below
        /// is spliced in at this point.
        /// </summary>
        private const string PrefixOnlyAnswer = "%MACROONLYANSWER%";

        /// <summary>
        /// Used when a yes/no answer is requested. It needs a row for this monitoring answer,
        /// question and product, and the spliced condition then checks that row's answer value.
        /// </summary>
        private const string OnlyProductsFromMonitoringAnswerWithAnswerStatement =
@"
         and Exists (select 1 
                     from MonitoringAnsRow 
                     where MonitoringAnsRow.MTA_ID = @answerId%MACROQUESTIONTYPE%
                       and MonitoringAnsRow.MTDR_ID = @questionId%MACROQUESTIONTYPE%
                       and MonitoringAnsRow.PRD_ID = Product.PRD_ID %MACROONLYANSWER%)";

        private const string OnlyProductsFromMonitoringAnswerWithOnlyAutomaticAnswerStatement =
@"
         and MonitoringAnsRow.MTAR_AutomaticAnswer = @answer%MACROQUESTIONTYPE%";

        /// <summary>
        /// Compares only the manual answer column. It is selected by OnlyAnswer.
        /// </summary>
        private const string OnlyProductsFromMonitoringAnswerWithOnlyAnswerStatement =
@"
         and MonitoringAnsRow.MTAR_Answer = @answer%MACROQUESTIONTYPE%";

        /// <summary>
        /// The manual answer wins when present. For example, with MTAR_Answer null and
        /// MTAR_AutomaticAnswer "1", coalesce yields "1" and a filter for true matches.
        /// </summary>
        private const string OnlyProductsFromMonitoringAnswerWithOnlyAnswerBeforeAutomaticAnswerStatement =
@"
         and coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer) = @answer%MACROQUESTIONTYPE%";

        /// <summary>
        /// The automatic answer wins when present, and the manual answer is used only when the
        /// automatic one is null.
        /// </summary>
        private const string OnlyProductsFromMonitoringAnswerWithOnlyAutomaticAnswerBeforeAnswerStatement =
@"
         and coalesce(MonitoringAnsRow.MTAR_AutomaticAnswer, MonitoringAnsRow.MTAR_Answer) = @answer%MACROQUESTIONTYPE%";

        /// <summary>
        /// A product passes when three things hold. The monitoring answer exists, no row for this
        /// product and question holds a non-null value in the chosen column, and the product lies
        /// in the definition's scope. Scope means: in its product group if one is set and that
        /// group is valid today, on the MarkActRow list of its MA_ID if one is set, and in
        /// ListedProducts for the answer's customer and the definition's team if the listing flag
        /// bit is set. That last check reads rows SetTemporaryTables inserts.
        /// </summary>
        private const string OnlyProductsFromMonitoringAnswerWithoutAnswerStatement =
@"
         and (Exists (select 1
                        from MonitoringAns
                             join MonitoringDef
                               on MonitoringDef.MTD_ID = MonitoringAns.MTD_ID
                       where MonitoringAns.MTA_ID = @answerId%MACROQUESTIONTYPE%
                         and not Exists (select 1 
                                           from MonitoringAnsRow 
                                          where MonitoringAnsRow.MTA_ID = MonitoringAns.MTA_ID
                                            and MonitoringAnsRow.MTDR_ID = @questionId%MACROQUESTIONTYPE%
                                            and MonitoringAnsRow.PRD_ID = Product.PRD_ID %MACROONLYANSWER%)
                         and (   (    (    (MonitoringDef.GRP_IDPrd is null)
                                       or (Exists (select 1
                                                     from ProdGroup
                                                     join GroupDefinition 
                                                       on GroupDefinition.GRP_ID = ProdGroup.GRP_ID
                                                    where ProdGroup.GRP_ID = MonitoringDef.GRP_IDPrd
                                                      and ProdGroup.PRD_ID = Product.PRD_ID
                                                      and Coalesce(date(GroupDefinition.GRP_From), date(@listingCurrentDateTime)) <= date(@listingCurrentDateTime) 
                                                      and Coalesce(date(GroupDefinition.GRP_Till), date(@listingCurrentDateTime)) >= date(@listingCurrentDateTime)))
                                       )
                                   and (    (MonitoringDef.MA_ID is null)
                                        or (Exists (select 1
                                                      from MarkActRow
                                                     where MarkActRow.MA_ID = MonitoringDef.MA_ID
                                                       and MarkActRow.PRD_ID = Product.PRD_ID))
                                       )
                                   and (    ((MonitoringDef.MTD_Flags & @flagListing%MACROQUESTIONTYPE%) = 0)
                                        or (Exists (select 1
                                                      from ListedProducts
                                                     where ListedProducts.CustomerId = MonitoringAns.CUS_ID
                                                       and ListedProducts.SalesTeamId = MonitoringDef.ST_ID
                                                       and ListedProducts.ProductId = Product.PRD_ID))
                                       )
                                 )
                             )
                     )
             )";

        /// <summary>
        /// Spliced inside the NOT EXISTS. A row therefore counts as answered only when the chosen
        /// column is non-null, and a row whose answer is null leaves the product in the result.
        /// </summary>
        private const string OnlyProductsFromMonitoringAnswerWithoutOnlyAnswerStatement =
@"
         and MonitoringAnsRow.MTAR_Answer is not null";

        /// <summary>
        /// Same as the previous test, but for the automatic answer column only.
        /// </summary>
        private const string OnlyProductsFromMonitoringAnswerWithoutOnlyAutomaticAnswerStatement =
@"
         and MonitoringAnsRow.MTAR_AutomaticAnswer is not null";

        /// <summary>
        /// Treats a row as answered when either column is non-null. The null test gives the same
        /// result whichever column comes first, so both preference orders use it.
        /// </summary>
        private const string OnlyProductsFromMonitoringAnswerWithoutOnlyAnswerAndAutomaticAnswerStatement =
@"
         and coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer) is not null";

        /// <summary>
        /// Reads the sales team and customer behind one monitoring answer through its definition.
        /// SetTemporaryTables uses the result to fill ListedProducts for the without-answer filter.
        /// </summary>
        private const string MonitoringStatement =
@"
         select MonitoringDef.ST_ID as SalesTeamId,
                MonitoringAns.CUS_ID as CustomerId
         from MonitoringAns
              join MonitoringDef 
                on MonitoringDef.MTD_ID = MonitoringAns.MTD_ID
         where MonitoringAns.MTA_ID = @mtaid";

        /// <summary>
        /// The inner select orders the customer's closed appointments by App_Start in local time
        /// and keeps one, so only orders from the latest closed appointment count. The order must
        /// also have one of the four statuses and match the type, team and customer.
        /// </summary>
        private const string OnlyOrderedProductsFromLastHistoricalActivityStatement =
@"
         and exists (select 1 
                     from Order_tab                
                        join OrderRow              
                          on Order_tab.ORD_TID = OrderRow.ORD_TID               
                            and OrderRow.Prd_id = Product.PRD_ID
                     where Order_tab.ORD_Status in (@statusCreated, @statusAccepted, @statusDelivered, @statusShipped) 
                       and Order_tab.APP_ID in (select Appointment.APP_ID
                                                       from Appointment 
                                                       where Appointment.App_Status = @statusClosed
                                                         and Appointment.Cus_id = @customerId 
                                                       order by datetime(App_Start,'localtime') Desc limit 1)
                      and Ord_type = @ordType 
                        and Order_tab.St_id = @salesTeam 
                          and Order_tab.cus_id = @customerId)";

        /// <summary>
        /// Same order conditions as the previous fragment, but any closed appointment of the
        /// customer qualifies, so products from all of those orders are kept.
        /// </summary>
        private const string OnlyOrderedProductsFromHistoricalOrdersStatement =
@"
         and exists (select 1 
                     from order_tab               
                        join Appointment              
                           on Appointment.APP_ID = Order_tab.APP_ID                
                             and Appointment.App_Status = @statusClosed   
                               and Appointment.Cus_id = @customerId               
                        join OrderRow              
                          on Order_tab.ORD_TID = OrderRow.ORD_TID               
                            and OrderRow.Prd_id = Product.PRD_ID
                     where Order_tab.ORD_Status in (@statusCreated, @statusAccepted, @statusDelivered, @statusShipped) 
                       and Ord_type = @ordType 
                         and Order_tab.St_id = @salesTeam 
                           and Order_tab.cus_id = @customerId) ";

        /// <summary>
        /// Replaced textually with a comma list of campaign ids by FilterProductsFromCampaings; it
        /// is not a bound parameter.
        /// </summary>
        private const string MacroLastCampaignIds = "%@campaignIds%";

        /// <summary>
        /// Keeps products that appear in MarkActRow for any of the listed MA_ID values.
        /// </summary>
        private const string ProductsFromCapaigns =
@"
                 and Product.PRD_ID in(select MarkActRow.PRD_ID from MarkActRow where MarkActRow.MA_ID in(%@campaignIds%))";

        /// <summary>
        /// Both serial-number fragments first need the POS material bit. This one also needs the
        /// serial-number bit.
        /// </summary>
        private const string OnlyWithSerialNumberStatement =
@"
         and ((Product.PRD_FLAGS & @flagPosMaterial) = @flagPosMaterial)
           and ((Product.PRD_FLAGS & @flagPosMaterialWithSn) = @flagPosMaterialWithSn)";

        /// <summary>
        /// POS material without the serial-number bit. FilterPOSProductsWithType falls back to this
        /// fragment.
        /// </summary>
        private const string OnlyWithoutSerialNumberStatement =
@"
          and ((Product.PRD_FLAGS & @flagPosMaterial) = @flagPosMaterial)
           and ((Product.PRD_FLAGS & @flagPosMaterialWithSn) != @flagPosMaterialWithSn)";

        /// <summary>
        /// POS material whose PRD_TradeAssetType equals the bound codelist item id.
        /// </summary>
        private const string OnlyPosMaterialWithPosMaterialType =
@"
         and (Product.PRD_FLAGS & @flagPosMaterial) = @flagPosMaterial
         and Product.PRD_TradeAssetType = @posMaterialType";

        /// <summary>
        /// A product passes when it is marked returnable itself, or when any ProductReturnable row
        /// names it in PR_ProductID.
        /// </summary>
        private const string OnlyProductsWithReturnablesStatement =
@"
         and (   Product.PRD_Returnable = 1
              or exists (select 1 
                           from ProductReturnable               
                          where ProductReturnable.PR_ProductID = Product.PRD_ID)) ";

        /// <summary>
        /// Narrower than the previous fragment: only the product's own PRD_Returnable value counts.
        /// </summary>
        private const string OnlyReturnablesOnlyStatement =
@"
         and Product.PRD_Returnable = 1";

        /// <summary>
        /// The fields below hold state that the Filter methods record but do not turn into SQL
        /// themselves. SetTemporaryTables, SetCustomerForFilter and InitFullTextSearchFilter
        /// consume it later, and Merge copies it.
        /// </summary>
        private int? _listedCustomerInternalId;

        /// <summary>
        /// Teams for which SetTemporaryTables inserts the customer's listed products. It is read
        /// only when _listedCustomerInternalId is set.
        /// </summary>
        private IEnumerable<SalesTeam> _listedCustomerSalesTeams;

        private int? _listedWholesalerInternalId;

        /// <summary>
        /// Read by SetTemporaryTables only when _listedWholesalerInternalId has a value.
        /// </summary>
        private IEnumerable<SalesTeam> _listedWholesalerSalesTeams;

        /// <summary>
        /// The minimum-must-list state takes effect only when both this field and
        /// _minimumMustListSalesTeams are non-null.
        /// </summary>
        private Customer _customerForMinimumMustList;

        private IEnumerable<SalesTeam> _minimumMustListSalesTeams;

        /// <summary>
        /// Set only by the without-answer monitoring path, so SetTemporaryTables can load that
        /// answer's customer and team into ListedProducts.
        /// </summary>
        private int? _monitoringAnswerInternalId;

        /// <summary>
        /// Search text held until SetCustomerForFilter or InitFullTextSearchFilter builds the
        /// full-text filter.
        /// </summary>
        private string _fullTextSearch;

        /// <summary>
        /// Takes precedence over _fullTextSearch in SetCustomerForFilter, and
        /// InitFullTextSearchFilter never reads it.
        /// </summary>
        private string _fullTextSearchForNewPosMaterialItem;

        /// <summary>
        /// "ProductId" names the outer query column the category filter keys on. The same column
        /// name is passed to every filter object in this class.
        /// </summary>
        public void FilterProductsWhereCategoryIs(ProductCategory productCategory)
        {
            AddFilter(new CategoryProductsFilter(productCategory.IdPath, "ProductId"));
        }

        /// <summary>
        /// The brand filter gets both the brand hierarchy id and the brand's IdPath.
        /// </summary>
        public void FilterProductsWhereBrandIs(ProductBrand productBrand)
        {
            AddFilter(new BrandProductsFilter(productBrand.BrandHierarchyInternalId, productBrand.IdPath, "ProductId"));
        }

        /// <summary>
        /// Delegates the barcode match to BarcodeFilter, keyed on ProductId.
        /// </summary>
        public void FilterProductsWithBarcode(string barcode)
        {
            AddFilter(new BarcodeFilter(barcode, "ProductId"));
        }

        public void FilterProductsWhereCodelist1ValueIs(CodelistItem codelist1Value)
        {
            // The item must come from product codelist 1. An item from any other codelist throws
            // ArgumentException without a message before any filter is added. The other eleven
            // codelist methods apply the same check against their own codelist.
            if (codelist1Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist1)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist1Statement,
                new DbIntParameter("codelist1", codelist1Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereCodelist2ValueIs(CodelistItem codelist2Value)
        {
            if (codelist2Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist2)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist2Statement,
                new DbIntParameter("codelist2", codelist2Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereCodelist3ValueIs(CodelistItem codelist3Value)
        {
            if (codelist3Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist3)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist3Statement,
                new DbIntParameter("codelist3", codelist3Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereCodelist4ValueIs(CodelistItem codelist4Value)
        {
            if (codelist4Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist4)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist4Statement,
                new DbIntParameter("codelist4", codelist4Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereCodelist5ValueIs(CodelistItem codelist5Value)
        {
            if (codelist5Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist5)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist5Statement,
                new DbIntParameter("codelist5", codelist5Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereCodelist6ValueIs(CodelistItem codelist6Value)
        {
            if (codelist6Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist6)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist6Statement,
                new DbIntParameter("codelist6", codelist6Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereCodelist7ValueIs(CodelistItem codelist7Value)
        {
            if (codelist7Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist7)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist7Statement,
                new DbIntParameter("codelist7", codelist7Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereCodelist8ValueIs(CodelistItem codelist8Value)
        {
            if (codelist8Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist8)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist8Statement,
                new DbIntParameter("codelist8", codelist8Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereCodelist9ValueIs(CodelistItem codelist9Value)
        {
            if (codelist9Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist9)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist9Statement,
                new DbIntParameter("codelist9", codelist9Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereCodelist10ValueIs(CodelistItem codelist10Value)
        {
            if (codelist10Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist10)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist10Statement,
                new DbIntParameter("codelist10", codelist10Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereCodelist11ValueIs(CodelistItem codelist11Value)
        {
            if (codelist11Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist11)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist11Statement,
                new DbIntParameter("codelist11", codelist11Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereCodelist12ValueIs(CodelistItem codelist12Value)
        {
            if (codelist12Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist12)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist12Statement,
                new DbIntParameter("codelist12", codelist12Value.CodelistItemInternalId)));
        }

        public void FilterProductsListedAtCustomer(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            // For a non-null customer, the id and teams are stored for SetTemporaryTables, and a
            // listing filter tagged "C" is added at once.
            if (customer != null)
            {
                {
                    _listedCustomerInternalId = customer.CustomerInternalId;
                    _listedCustomerSalesTeams = salesTeams;

                    AddFilter(new ListingProductFilter(_listedCustomerInternalId.Value, "ProductId", "C", salesTeams));
                }
            }
            else
            {
                // "1 = 2" is never true, so a null customer yields no products rather than
                // dropping the condition.
                AddFilter(new Filter(" and 1 = 2"));
            }
        }

        public void FilterProductsListedAtWholesaler(Customer wholesaler, IEnumerable<SalesTeam> salesTeams)
        {
            // Same flow as FilterProductsListedAtCustomer, but the state goes to the wholesaler
            // fields and the filter is tagged "W".
            if (wholesaler != null)
            {
                {
                    _listedWholesalerInternalId = wholesaler.CustomerInternalId;
                    _listedWholesalerSalesTeams = salesTeams;

                    AddFilter(new ListingProductFilter(_listedWholesalerInternalId.Value, "ProductId", "W", salesTeams));
                }
            }
            else
            {
                AddFilter(new Filter(" and 1 = 2"));
            }
        }

        public void FilterProductsNewInListing(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            // Unlike the two listed-at methods, this records no state for SetTemporaryTables. A
            // null customer also yields the always-false "1 = 2".
            AddFilter(customer != null
                ? new NewInListingProductFilter(customer.CustomerInternalId, "ProductId", salesTeams)
                : (Filter) new Filter(" and 1 = 2"));
        }

        public void FilterProductsInCampaign(Campaign campaign)
        {
            // The three campaign methods differ only in the CampaignProductFilter constructor they
            // call: by campaign, by date and period, or by campaign, period and date.
            AddFilter(new CampaignProductFilter(campaign.CampaignInternalId, "ProductId"));
        }

        public void FilterProductsInCampaignsWithSpecificDate(DateTime date, CampaignPeriod campaignPeriod)
        {
            AddFilter(new CampaignProductFilter(date, campaignPeriod, "ProductId"));
        }

        public void FilterProductsInCampaignWithSpecificDate(Campaign campaign, DateTime date, CampaignPeriod campaignPeriod)
        {
            AddFilter(new CampaignProductFilter(campaign.CampaignInternalId, campaignPeriod, date, "ProductId"));
        }

        public void FilterPOSProducts()
        {
            // The mask comes from Product.FlagPosMaterial, so the SQL carries no literal bit
            // value.
            AddFilter(new Filter(OnlyPOSMaterialStatement,
                new DbIntParameter("flagPosMaterial", Product.FlagPosMaterial)));
        }

        public void FilterPOSProductsWithPOSMaterialType(CodelistItem posMaterialType)
        {
            // Binds both the POS bit and the type's codelist item id. A product of the right type
            // without the POS bit is excluded.
            AddFilter(new Filter(OnlyPosMaterialWithPosMaterialType,
                new DbIntParameter("flagPosMaterial", Product.FlagPosMaterial),
                new DbIntParameter("posMaterialType", posMaterialType.CodelistItemInternalId)));
        }

        public void FilterPOSProductsWithType(PosMaterialSerialNumberType posMaterialSerialNumberType)
        {
            // The without-serial-number fragment is the default, so every value except
            // WithSerialNumber selects it.
            var statement = OnlyWithoutSerialNumberStatement;

            if (posMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
            {
                statement = OnlyWithSerialNumberStatement;
            }

            // Both masks are bound whichever fragment was chosen, because both fragments use both
            // parameters.
            AddFilter(new Filter(statement, 
                new DbIntParameter("flagPosMaterial", Product.FlagPosMaterial),
                new DbIntParameter("flagPosMaterialWithSn", Product.FlagProductWithSerialNumber)));
        }

        public void FilterNonPOSProducts()
        {
            AddFilter(new Filter(OnlyNotPOSMaterialStatement,
                new DbIntParameter("flagPosMaterial", Product.FlagPosMaterial)));
        }

        public void FilterProductsFromOrder(Order order)
        {
            // The order's internal id is bound as ordTid, the ORD_TID that OrderRow rows
            // reference.
            AddFilter(new Filter(OnlyProductsFromOrderStatement, new DbIntParameter("ordTid", order.OrderInternalId)));
        }

        public void FilterProductsUsingFulltext(string searchText)
        {
            // Only stores the text, so a second call replaces the first. No filter exists until
            // SetCustomerForFilter or InitFullTextSearchFilter runs.
            _fullTextSearch = searchText;
        }

        public void FilterProductsForNewPosMaterialItemUsingFulltext(string searchText)
        {
            // Stored text for the new-POS-item search. Only SetCustomerForFilter reads it.
            _fullTextSearchForNewPosMaterialItem = searchText;
        }

        public void FilterNewProducts()
        {
            // New products and non-new products bind the same mask to opposite tests.
            AddFilter(new Filter(OnlyNewProductStatement, new DbIntParameter("flagNewProduct", Product.FlagNewProduct)));
        }

        public void FilterNonNewProducts()
        {
            AddFilter(new Filter(OnlyNotNewProductStatement, new DbIntParameter("flagNewProduct", Product.FlagNewProduct)));
        }

        public void FilterVirtualProducts()
        {
            AddFilter(new Filter(OnlyVirtualProductStatement,
                new DbIntParameter("flagVirtualProduct", Product.FlagVirtual)));
        }

        public void FilterNonVirtualProducts()
        {
            AddFilter(new Filter(OnlyNotVirtualProductStatement,
                new DbIntParameter("flagVirtualProduct", Product.FlagVirtual)));
        }

        public void FilterCompetitiveProducts()
        {
            AddFilter(new Filter(OnlyCompetetiveProductStatement,
                new DbIntParameter("flagCompetitiveProduct", Product.FlagCompetetive)));
        }

        public void FilterNonCompetitiveProducts()
        {
            AddFilter(new Filter(OnlyNotCompetetiveProductStatement,
                new DbIntParameter("flagCompetitiveProduct", Product.FlagCompetetive)));
        }

        public void FilterHighlightedProducts(IEnumerable<SalesTeam> salesTeams)
        {
            // With team ids 4 and 9, the text becomes "ST_ID in (4, 9)". The ids are written into
            // the SQL rather than bound. An empty team list adds "1 = 2", which matches nothing.
            AddFilter(salesTeams.Any() ? 
                new Filter(OnlyHighlightedProductStatement.Replace("@salesTeamIds", string.Join(", ", salesTeams.Select(x => x.SalesTeamInternalId))), 
                    new DbIntParameter("flagHighlightedProduct", ProductSTData.FlagHighlighted)) : 
                new Filter(" and 1 = 2"));
        }

        public void FilterNonHighlightedProducts(IEnumerable<SalesTeam> salesTeams)
        {
            // An empty team list also adds "1 = 2" here, so asking for non-highlighted products
            // with no teams returns no products, not all of them.
            AddFilter(salesTeams.Any() ?
                new Filter(OnlyNonHighlightedProductStatement.Replace("@salesTeamIds", string.Join(", ", salesTeams.Select(x => x.SalesTeamInternalId))),
                    new DbIntParameter("flagHighlightedProduct", ProductSTData.FlagHighlighted)) :
                new Filter(" and 1 = 2"));
        }

        public void FilterComboProducts()
        {
            // Neither combo method binds a parameter, because the 0 or 1 is part of the fragment.
            AddFilter(new Filter(OnlyComboProductStatement));
        }

        public void FilterNonComboProducts()
        {
            AddFilter(new Filter(OnlyNotComboProductStatement));
        }

        public void FilterValidFromComboProducts(DateTime validFrom)
        {
            // The day is bound as a date parameter, and the fragment compares only calendar days.
            AddFilter(new Filter(OnlyValidFromComboProductStatement,
                new DbDateParameter("validFromDate", validFrom)));
        }

        public void FilterValidTillComboProducts(DateTime validTill)
        {
            AddFilter(new Filter(OnlyValidTillComboProductStatement,
                new DbDateParameter("validTillDate", validTill)));
        }

        public void FilterProductsWithPackage()
        {
            // Adds the fixed package-existence fragment, with no parameters.
            AddFilter(new Filter(OnlyProductsWithPackageStatement));
        }

        public void FilterComboProductMember(Product comboProduct)
        {
            // The filter takes the parent combo's internal id, and the matching rows are its
            // members.
            AddFilter(new Filter(OnlyComboProductMemberStatement,
                new DbIntParameter("filterParentProductInternalId", comboProduct.ProductInternalId)));
        }

        public void FilterProductsForSalesTeams(params SalesTeam[] salesTeams)
        {
            // An empty call adds no filter at all, so every product stays, unlike the highlighted
            // filters that add "1 = 2".
            if (salesTeams.Length > 0)
            {
                // The HashSet drops repeated teams, so each id gets one parameter slot and the
                // array length equals the number of distinct ids.
                var saleTeamIds = new HashSet<int>(salesTeams.Select(x => x.SalesTeamInternalId)).ToArray();

                var parameters = new DbParameter[saleTeamIds.Length];

                var statements = string.Empty;

                var first = true;
                for (var i = 0; i < saleTeamIds.Length; i++)
                {
                    int saleTeamId = saleTeamIds[i];

                    // For ids 3 and 7 the text becomes "ProductST.ST_ID = @3", "or ProductST.ST_ID
                    // = @3", "or ProductST.ST_ID = @7". The first id is written both without and
                    // with "or", so the clause starts with a bare comparison.
                    if (first)
                    {
                        statements += "ProductST.ST_ID = @" + saleTeamId + Environment.NewLine;
                        first = false;
                    }

                    statements += "or ProductST.ST_ID = @" + saleTeamId + Environment.NewLine;

                    // Each parameter is named after the id itself and bound to that same id, which
                    // lets "@3" in the text resolve to 3.
                    parameters[i] = new DbIntParameter(saleTeamId.ToString(), saleTeamId);
                }
                string statement = string.Format(OnlyProductsForSalesTeamsStatement, statements);
                AddFilter(new Filter(statement, parameters));
            }
        }

        public void FilterProductsWhereSalesTeamCodelist1ValueIs(
            SalesTeam salesTeam,
            CodelistItem salesTeamCodelist1Value)
        {
            // The item must come from sales-team product codelist 1, or ArgumentException is
            // thrown. The other eleven sales-team methods repeat this check against their own
            // codelist.
            if (salesTeamCodelist1Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist1)
            {
                throw new ArgumentException();
            }

            // The team id and the codelist value are bound separately, so the fragment matches
            // only that team's ProductST row.
            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist1Statement,
                new DbIntParameter("stIDCodelist1", salesTeam.SalesTeamInternalId),
                new DbIntParameter("stCodelist1", salesTeamCodelist1Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereSalesTeamCodelist2ValueIs(
            SalesTeam salesTeam,
            CodelistItem salesTeamCodelist2Value)
        {
            if (salesTeamCodelist2Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist2)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist2Statement,
                new DbIntParameter("stIDCodelist2", salesTeam.SalesTeamInternalId),
                new DbIntParameter("stCodelist2", salesTeamCodelist2Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereSalesTeamCodelist3ValueIs(
            SalesTeam salesTeam,
            CodelistItem salesTeamCodelist3Value)
        {
            if (salesTeamCodelist3Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist3)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist3Statement,
                new DbIntParameter("stIDCodelist3", salesTeam.SalesTeamInternalId),
                new DbIntParameter("stCodelist3", salesTeamCodelist3Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereSalesTeamCodelist4ValueIs(
            SalesTeam salesTeam,
            CodelistItem salesTeamCodelist4Value)
        {
            if (salesTeamCodelist4Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist4)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist4Statement,
                new DbIntParameter("stIDCodelist4", salesTeam.SalesTeamInternalId),
                new DbIntParameter("stCodelist4", salesTeamCodelist4Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereSalesTeamCodelist5ValueIs(
            SalesTeam salesTeam,
            CodelistItem salesTeamCodelist5Value)
        {
            if (salesTeamCodelist5Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist5)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist5Statement,
                new DbIntParameter("stIDCodelist5", salesTeam.SalesTeamInternalId),
                new DbIntParameter("stCodelist5", salesTeamCodelist5Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereSalesTeamCodelist6ValueIs(
            SalesTeam salesTeam,
            CodelistItem salesTeamCodelist6Value)
        {
            if (salesTeamCodelist6Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist6)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist6Statement,
                new DbIntParameter("stIDCodelist6", salesTeam.SalesTeamInternalId),
                new DbIntParameter("stCodelist6", salesTeamCodelist6Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereSalesTeamCodelist7ValueIs(
            SalesTeam salesTeam,
            CodelistItem salesTeamCodelist7Value)
        {
            if (salesTeamCodelist7Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist7)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist7Statement,
                new DbIntParameter("stIDCodelist7", salesTeam.SalesTeamInternalId),
                new DbIntParameter("stCodelist7", salesTeamCodelist7Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereSalesTeamCodelist8ValueIs(
            SalesTeam salesTeam,
            CodelistItem salesTeamCodelist8Value)
        {
            if (salesTeamCodelist8Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist8)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist8Statement,
                new DbIntParameter("stIDCodelist8", salesTeam.SalesTeamInternalId),
                new DbIntParameter("stCodelist8", salesTeamCodelist8Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereSalesTeamCodelist9ValueIs(
            SalesTeam salesTeam,
            CodelistItem salesTeamCodelist9Value)
        {
            if (salesTeamCodelist9Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist9)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist9Statement,
                new DbIntParameter("stIDCodelist9", salesTeam.SalesTeamInternalId),
                new DbIntParameter("stCodelist9", salesTeamCodelist9Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereSalesTeamCodelist10ValueIs(
            SalesTeam salesTeam,
            CodelistItem salesTeamCodelist10Value)
        {
            if (salesTeamCodelist10Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist10)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist10Statement,
                new DbIntParameter("stIDCodelist10", salesTeam.SalesTeamInternalId),
                new DbIntParameter("stCodelist10", salesTeamCodelist10Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereSalesTeamCodelist11ValueIs(
            SalesTeam salesTeam,
            CodelistItem salesTeamCodelist11Value)
        {
            if (salesTeamCodelist11Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist11)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist11Statement,
                new DbIntParameter("stIDCodelist11", salesTeam.SalesTeamInternalId),
                new DbIntParameter("stCodelist11", salesTeamCodelist11Value.CodelistItemInternalId)));
        }

        public void FilterProductsWhereSalesTeamCodelist12ValueIs(
            SalesTeam salesTeam,
            CodelistItem salesTeamCodelist12Value)
        {
            if (salesTeamCodelist12Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist12)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist12Statement,
                new DbIntParameter("stIDCodelist12", salesTeam.SalesTeamInternalId),
                new DbIntParameter("stCodelist12", salesTeamCodelist12Value.CodelistItemInternalId)));
        }

        public void FilterProductsOnCustomerMinimumMustList(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            {
                // Only records state. SetTemporaryTables fills MinimumMustListProducts and adds
                // the filter, and only when customer and teams are both non-null. A null customer
                // therefore adds no condition.
                _customerForMinimumMustList = customer;
                _minimumMustListSalesTeams = salesTeams;
            }

        }

        public void FilterProductsInListing(Listing listing)
        {
            // CurrentDateTime is read when this method runs, so the validity windows are checked
            // against the time the filter was built, not when the query executes.
            AddFilter(new Filter(OnlyProductsInListingStatement,
                new DbIntParameter("listingFilterHieId", listing.ListingInternalId),
                new DbIntParameter("listingFilterHinId", listing.ListingNodeInternalId),
                new DbDateParameter("listingCurrentDateTime", CurrentDateTime.Instance.Get())));
        }

        public void FilterProductsOnMinimumMustList(MinimumMustList minimumMustList)
        {
            // Binds the list and node ids and the current time, which the fragment compares by
            // calendar day.
            AddFilter(new Filter(OnlyProductsInMinimumMustListStatement,
                new DbIntParameter("mmlFilterHieId", minimumMustList.MinimumMustListInternalId),
                new DbIntParameter("mmlFilterHinId", minimumMustList.MinimumMustListNodeInternalId),
                new DbDateParameter("mmlCurrentDateTime", CurrentDateTime.Instance.Get())));
        }

        public void FilterProductsFromMonitoringAnswerWithAnswer(int monitoringAnswerInternalId, LogicalMonitoringQuestion question, bool? answer)
        {
            // Logical questions get no preference argument and always prefer the manual answer
            // over the automatic one.
            FilterProductsFromMonitoringAnswerWithBoolAnswer(monitoringAnswerInternalId, question, PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising, answer);
        }

        public void FilterProductsFromMonitoringAnswerWithAnswer(int monitoringAnswerInternalId, OutOfStockMonitoringQuestion question, PreferedMonitoringAnswerType preferedMonitoringAnswerType, bool? answer)
        {
            // Out-of-stock and distribution questions pass the caller's preference through to the
            // same private method.
            FilterProductsFromMonitoringAnswerWithBoolAnswer(monitoringAnswerInternalId, question, preferedMonitoringAnswerType, answer);
        }

        public void FilterProductsFromMonitoringAnswerWithAnswer(int monitoringAnswerInternalId, DistributionMonitoringQuestion question, PreferedMonitoringAnswerType preferedMonitoringAnswerType, bool? answer)
        {
            FilterProductsFromMonitoringAnswerWithBoolAnswer(monitoringAnswerInternalId, question, preferedMonitoringAnswerType, answer);
        }

        private void FilterProductsFromMonitoringAnswerWithBoolAnswer(int monitoringAnswerInternalId, MonitoringQuestion monitoringQuestion, PreferedMonitoringAnswerType preferedMonitoringAnswerType, bool? answer)
        {
            // The data type name suffixes every parameter name. This keeps the names distinct when
            // filters for questions of different data types are added to one builder.
            var questionType = monitoringQuestion.DataType.ToString();

            if (answer != null)
            {
                {
                    // A non-null answer selects the with-answer fragment. Null selects the
                    // without-answer branch below, which keeps products that have no answer yet.
                    string statement = string.Empty;

                    // Picks which answer column is compared. OnlyAnswer compares MTAR_Answer
                    // alone, and AnswerBeforeAnswerFromDigitalMerchandising uses
                    // coalesce(MTAR_Answer, MTAR_AutomaticAnswer). A value not listed leaves statement
                    // empty, and the filter then adds no condition.
                    switch (preferedMonitoringAnswerType)
                    {
                        case PreferedMonitoringAnswerType.OnlyAnswer:
                            statement = OnlyProductsFromMonitoringAnswerWithAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithOnlyAnswerStatement);
                            break;
                        case PreferedMonitoringAnswerType.OnlyAnswerFromDigitalMerchandising:
                            statement = OnlyProductsFromMonitoringAnswerWithAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithOnlyAutomaticAnswerStatement);
                            break;
                        case PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising:
                            statement = OnlyProductsFromMonitoringAnswerWithAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithOnlyAnswerBeforeAutomaticAnswerStatement);
                            break;
                        case PreferedMonitoringAnswerType.AnswerFromDigitalMerchandisingBeforeAnswer:
                            statement = OnlyProductsFromMonitoringAnswerWithAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithOnlyAutomaticAnswerBeforeAnswerStatement);
                            break;
                    }

                    // This replacement must run after the splice, because the spliced answer
                    // fragment itself contains %MACROQUESTIONTYPE% in "@answer". Reversing the two
                    // steps would leave that marker in the SQL.
                    statement = statement.Replace(PrefixMonitoringAnswerParameters, questionType);

                    // The answer is bound as the string "1" or "0", because the answer columns are
                    // compared as text.
                    AddFilter(new Filter(statement,
                        new DbIntParameter("answerId" + questionType, monitoringAnswerInternalId),
                        new DbIntParameter("questionId" + questionType, monitoringQuestion.MonitoringQuestionInternalId),
                        new DbStringParameter("answer" + questionType, answer.Value ? "1" : "0")));
                }
            }
            else
            {
                // Recorded so SetTemporaryTables can insert the answer's customer and team into
                // ListedProducts. The listing check in the without-answer fragment reads that
                // table.
                _monitoringAnswerInternalId = monitoringAnswerInternalId;

                string statement = string.Empty;

                // Both answer-preference orders map to the same either-column null test, since the
                // order cannot change whether a value exists.
                switch (preferedMonitoringAnswerType)
                {
                    case PreferedMonitoringAnswerType.OnlyAnswer:
                        statement = OnlyProductsFromMonitoringAnswerWithoutAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithoutOnlyAnswerStatement);
                        break;
                    case PreferedMonitoringAnswerType.OnlyAnswerFromDigitalMerchandising:
                        statement = OnlyProductsFromMonitoringAnswerWithoutAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithoutOnlyAutomaticAnswerStatement);
                        break;
                    case PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising:
                        statement = OnlyProductsFromMonitoringAnswerWithoutAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithoutOnlyAnswerAndAutomaticAnswerStatement);
                        break;
                    case PreferedMonitoringAnswerType.AnswerFromDigitalMerchandisingBeforeAnswer:
                        statement = OnlyProductsFromMonitoringAnswerWithoutAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithoutOnlyAnswerAndAutomaticAnswerStatement);
                        break;
                }

                statement = statement.Replace(PrefixMonitoringAnswerParameters, questionType);

                // flagListing is bound to EditableMonitoringAnswer.InitiateListedProducts and
                // tested against MTD_Flags. The listingCurrentDateTime parameter serves the
                // product-group validity check.
                AddFilter(new Filter(statement,
                    new DbIntParameter("answerId" + questionType, monitoringAnswerInternalId),
                    new DbIntParameter("questionId" + questionType, monitoringQuestion.MonitoringQuestionInternalId),
                    new DbIntParameter("flagListing" + questionType, EditableMonitoringAnswer.InitiateListedProducts),
                    new DbDateParameter("listingCurrentDateTime", CurrentDateTime.Instance.Get())));
            }
        }

        public void FilterOrderedProductsFromLastHistoricalActivity(OrderDraft orderDraft)
        {
            // Each order status is converted to its stored database value, so the four status
            // parameters are bound as strings.
            var orderStatusConverter = new OrderStatusToDbValueConverter();

            AddFilter(
                new Filter(
                    OnlyOrderedProductsFromLastHistoricalActivityStatement,
                    new DbStringParameter("statusCreated",
                        orderStatusConverter.Convert(OrderStatus.Created)),
                    new DbStringParameter("statusAccepted",
                        orderStatusConverter.Convert(OrderStatus.Accepted)),
                    new DbStringParameter("statusDelivered",
                        orderStatusConverter.Convert(OrderStatus.Delivered)),
                    new DbStringParameter("statusShipped",
                        orderStatusConverter.Convert(OrderStatus.Shipped)),
                    new DbIntParameter("ordType",
                        orderDraft.Type?.CodelistItemInternalId),
                    new DbIntParameter("salesTeam",
                        orderDraft.SalesTeam.SalesTeamInternalId),
                    new DbIntParameter("customerId",
                        orderDraft.Customer.CustomerInternalId),
                    new DbIntParameter("statusClosed",
                        (int) ActivityStatus.Closed)
                ));
        }

        public void FilterOrderedProductsFromHistoricalOrders(OrderDraft orderDraft)
        {
            var orderStatusConverter = new OrderStatusToDbValueConverter();

            // Binds the same parameters as FilterOrderedProductsFromLastHistoricalActivity. Only
            // the fragment differs, which widens the appointment scope to every closed
            // appointment.
            AddFilter(
                new Filter(
                    OnlyOrderedProductsFromHistoricalOrdersStatement,
                    new DbStringParameter("statusCreated",
                        orderStatusConverter.Convert(OrderStatus.Created)),
                    new DbStringParameter("statusAccepted",
                        orderStatusConverter.Convert(OrderStatus.Accepted)),
                    new DbStringParameter("statusDelivered",
                        orderStatusConverter.Convert(OrderStatus.Delivered)),
                    new DbStringParameter("statusShipped",
                        orderStatusConverter.Convert(OrderStatus.Shipped)),
                    new DbIntParameter("ordType",
                        orderDraft.Type?.CodelistItemInternalId),
                    new DbIntParameter("salesTeam",
                        orderDraft.SalesTeam.SalesTeamInternalId),
                    new DbIntParameter("customerId",
                        orderDraft.Customer.CustomerInternalId),
                    new DbIntParameter("statusClosed",
                        (int) ActivityStatus.Closed)
                ));
        }

        public void FilterProductsFromCampaings(IEnumerable<Campaign> campaigns)
        {
            // Campaign ids 5 and 8 turn the marker into "in(5,8)". The ids are written into the
            // text rather than bound.
            AddFilter(new Filter(
                          ProductsFromCapaigns.Replace(
                              MacroLastCampaignIds,
                              string.Join(",", campaigns.Select(x => x.CampaignInternalId))
                          )));
        }

        public void FilterProductsWithReturnables()
        {
            // Adds the fixed returnables fragment, with no parameters.
            AddFilter(new Filter(OnlyProductsWithReturnablesStatement));
        }

        public void FilterOnlyReturnables()
        {
            // Adds the fragment limited to the product's own returnable flag.
            AddFilter(new Filter(OnlyReturnablesOnlyStatement));
        }   

        /// <summary>
        /// Fills the temporary tables the stored state refers to, so it has to run before the query
        /// that uses them. Wholesaler rows go in before customer rows, one call per sales team.
        /// </summary>
        internal void SetTemporaryTables()
        {
            if (_listedWholesalerInternalId != null)
            {
                foreach (SalesTeam salesTeam in _listedWholesalerSalesTeams)
                {
                    ListedProducts.InsertListedProducts(_listedWholesalerInternalId.Value, salesTeam.SalesTeamInternalId);
                }
            }

            if (_listedCustomerInternalId != null)
            {
                foreach (SalesTeam salesTeam in _listedCustomerSalesTeams)
                {
                    ListedProducts.InsertListedProducts(_listedCustomerInternalId.Value, salesTeam.SalesTeamInternalId);
                }
            }

            if ((_customerForMinimumMustList != null) && (_minimumMustListSalesTeams != null))
            {
                // The minimum-must-list filter is added here, after its table has been filled,
                // rather than when FilterProductsOnCustomerMinimumMustList is called.
                MinimumMustListProducts.InsertMinimumMustListProducts(_customerForMinimumMustList.CustomerInternalId);

                AddFilter(new MinimumMustListProductsFilter(_customerForMinimumMustList.CustomerInternalId, _minimumMustListSalesTeams, "ProductId"));
            }

            if (_monitoringAnswerInternalId != null)
            {
                // Reads at most one row. When the answer is not found, nothing is inserted, and
                // the listing check in the without-answer filter then finds no listed products.
                using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    MonitoringStatement,
                    true,
                    new DbIntParameter("mtaid", _monitoringAnswerInternalId)))
                {
                    if (row != null)
                    {
                        // GetValueOrDefault passes 0 for a null customer or team id.
                        ListedProducts.InsertListedProducts(
                            row.GetIntValue("CustomerId").GetValueOrDefault(),
                            row.GetIntValue("SalesTeamId").GetValueOrDefault());
                    }
                }
            }
        }

        internal void SetCustomerForFilter(Customer customer, SalesTeam salesTeam)
        {
            // When both search texts are set, only the new-POS-item search produces a filter, and
            // the plain full-text search is ignored.
            if (_fullTextSearchForNewPosMaterialItem != null)
            {
                var table = FullTextSearchProduct.Instance;

                AddFilter(table.GetFilterForProductsForNewPosMaterialItem(_fullTextSearchForNewPosMaterialItem, "ProductId", customer, salesTeam));
            }
            else if (_fullTextSearch != null)
            {
                var table = FullTextSearchProduct.Instance;

                // The customer and sales team are passed to the full-text table, unlike the
                // overload used in InitFullTextSearchFilter.
                AddFilter(table.GetFilter(_fullTextSearch, "ProductId", customer, salesTeam));
            }
        }

        internal void InitFullTextSearchFilter()
        {
            // Builds the full-text filter without customer or team context. It reads only
            // _fullTextSearch, never the new-POS-item text.
            if (_fullTextSearch != null)
            {
                var table = FullTextSearchProduct.Instance;

                AddFilter(table.GetFilter(_fullTextSearch, "ProductId"));
            }
        }

        protected void Merge(ProductCollectionFilterBuilder filterBuilder, bool mergeFields)
        {
            // When mergeFields is true, every recorded field is overwritten from the other
            // builder, including with its null values. When it is false, only the base filters are
            // merged.
            if (mergeFields)
            {
                _listedCustomerInternalId = filterBuilder._listedCustomerInternalId;
                _customerForMinimumMustList = filterBuilder._customerForMinimumMustList;
                _fullTextSearch = filterBuilder._fullTextSearch;
                _fullTextSearchForNewPosMaterialItem = filterBuilder._fullTextSearchForNewPosMaterialItem;
                _listedCustomerSalesTeams = filterBuilder._listedCustomerSalesTeams;
                _listedWholesalerInternalId = filterBuilder._listedWholesalerInternalId;
                _listedWholesalerSalesTeams = filterBuilder._listedWholesalerSalesTeams;
                _minimumMustListSalesTeams = filterBuilder._minimumMustListSalesTeams;
                _monitoringAnswerInternalId = filterBuilder._monitoringAnswerInternalId;
            }

            // The base Merge runs in both cases, after any field copy.
            base.Merge(filterBuilder);
        }
    }
}
