/*
 * Loads pricing discounts from the database for one document, described by a DocumentSettings
 * value, and turns each matching row into a filled Discount object. GetAllDiscount picks one of
 * four SQL texts based on which of the temporary document, customer and campaign ids are set. It
 * runs that text to get matching discount ids in priority order, then calls SetDiscount once per
 * id to read the full discount row, its sales-team code lists and its allowed document row types.
 * The settings passed to GetAllDiscount stay on the instance, and GetCustomerGroupIds later reads
 * the customer's groups with them and caches the result, so it has to be called after
 * GetAllDiscount. GetProductAssignmentIds runs on its own and reads the products listed for one
 * discount.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository
{
    /// <summary>
    /// The per-call state (the settings and the customer-group cache) lives in instance fields, but
    /// both locks are static. Because of that, GetAllDiscount calls on different repository objects
    /// also run one after another.
    /// </summary>
    internal class DiscountRepository : IDiscountRepository
    {
        #region Fields

        /// <summary>
        /// Static, so it serializes GetAllDiscount across every instance of the repository, not
        /// just calls made on the same object. The whole query loop, including every SetDiscount
        /// call, runs while it is held.
        /// </summary>
        private static readonly object _readAllDiscountLock = new object();
        /// <summary>
        /// Static lock that GetCustomerGroupIds holds while it runs the customer-group query and
        /// adds the rows to the cached list.
        /// </summary>
        private static readonly object _readGroupIdsLock = new object();

        #endregion

        #region Statements

        internal const string ProdDiscountOrderStatement = @"
         select distinct ProdDiscountBase.PRDD_ID as DiscountInternalId, 
   	          ProdDiscountBase.PRDD_FLAGS & 8 as ManualDiscount 
           from ProdDiscount as ProdDiscountBase
              left outer join Customer as CustomerBase 
       		     on CustomerBase.CUS_ID = @CusID 
              left outer join CustomerST as CustomerBaseST 
       		     on CustomerBaseST.CUS_ID = CustomerBase.CUS_ID
                and (   @StID is null 
                     or CustomerBaseST.ST_ID = @StID)
              join ProdDiscountST as ProdDiscountBaseST 
                 on (    ProdDiscountBaseST.PRDD_ID = ProdDiscountBase.PRDD_ID 
                     and ProdDiscountBaseST.ST_ID = CustomerBaseST.ST_ID 
                    )
              left outer join Territory as TerritoryBaseST
                 on TerritoryBaseST.TER_ID = ProdDiscountBaseST.TER_ID
                and TerritoryBaseST.ST_ID = CustomerBaseST.ST_ID
              left outer join CustomerST as HqCustomerST 
                on (    HqCustomerST.CUS_ID = ProdDiscountBase.CUS_ID
                    and (   @StID is null 
                         or HqCustomerST.ST_ID = @StID)
                    and ProdDiscountBase.PRDD_FLAGS & 416 = 32 
                    and CustomerBaseST.CST_IDPath like (HqCustomerST.CST_IDPath || '%') 
                   )
         where ( 
                    ProdDiscountBase.PRDD_INTTYPE = @SellPriceDiscount 
                 or (    ProdDiscountBase.PRDD_INTTYPE = @HeaderDiscount 
                     and (   @itemDeliveryDateAllowed = 0 
                          or ManualDiscount = 0))
                 or ProdDiscountBase.PRDD_INTTYPE = @GroupDiscount 
                 or ProdDiscountBase.PRDD_INTTYPE = @RoundingDifference 
                 or ProdDiscountBase.PRDD_INTTYPE = @Subtotals 
                )  
            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdDiscountBase.PRDD_FROM), date(@DeliveryDateFrom)) <= date(@DeliveryDateFrom)))
            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdDiscountBase.PRDD_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
            and (   (ProdDiscountBase.PRDD_ProductAssignment <> @ProductGroupProductAssignment) 
                 or (cast(ProdDiscountBase.GRP_IDPRD as integer) in 
                        ( 
                         select ProdGroupDef.GRP_ID 
                           from GroupDefinition as ProdGroupDef 
                                join GroupDefinitionST as GroupDefinitionST 
                                  on    GroupDefinitionST.GRP_ID = ProdGroupDef.GRP_ID 
                                    and (   @StID is null 
                                         or GroupDefinitionST.ST_ID = @StID)
                          where ProdGroupDef.GRP_INTTYPE = 2 
                            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdGroupDef.GRP_FROM), date(@DeliveryDateFrom)) < date(@DeliveryDateFrom, '+1 day')))
                            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdGroupDef.GRP_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
                        ) 
                     ) 
                 )
            and (    ProdDiscountBase.CUS_ID is null 
                 or ( ProdDiscountBase.CUS_ID = @CusID and ProdDiscountBase.PRDD_FLAGS & 384 = 0 ) 
                 or ( ProdDiscountBase.CUS_ID = @PayerID and ProdDiscountBase.PRDD_FLAGS & 384 = 128 ) 
                 or ( ProdDiscountBase.CUS_ID = @ShipToID and ProdDiscountBase.PRDD_FLAGS & 384 = 256 ) 
                 or HqCustomerST.CST_IDPath is not null 
                ) 
            and (   (ProdDiscountBase.GRP_IDCUS is null) 
                 or (cast(ProdDiscountBase.GRP_IDCUS as integer) in 
                        ( 
                         select CusGroupDef.GRP_ID as DynGrpID 
                           from GroupDefinition as CusGroupDef 
                                left outer join GroupDefinitionST 
                                  on    GroupDefinitionST.GRP_ID = CusGroupDef.GRP_ID 
                                    and GroupDefinitionST.ST_ID = CustomerBaseST.ST_ID
                                join CusGroup 
                                  on     CusGroup.GRP_ID = GroupDefinitionST.GRP_ID 
                                    and CusGroup.CUS_ID = @CusID 
                           where CusGroupDef.GRP_INTTYPE = 1 
                             and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(CusGroupDef.GRP_FROM), date(@DeliveryDateFrom)) < date(@DeliveryDateFrom, '+1 day')))
                             and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(CusGroupDef.GRP_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
                        ) 
                     ) 
                ) 
            and (    ProdDiscountBaseST.TER_ID is null
                 or (exists(select 1
                              from Territory as ProdDiscountTerritory 
                             where (   (     ProdDiscountBaseST.PRDDST_ApplyToTerSubhierarchy = 1
                                         and ProdDiscountTerritory.TER_IDPath like TerritoryBaseST.TER_IDPath || '%')
                                    or (ProdDiscountTerritory.TER_ID = TerritoryBaseST.TER_ID)
                                   )
                               and exists(select 1
                                            from CusTerr as CustomerTerr
                                           where CustomerTerr.CUS_ID = CustomerBaseST.CUS_ID
                                             and CustomerTerr.TER_ID = ProdDiscountTerritory.TER_ID)
                           )
                    )
                )
            and Coalesce(ProdDiscountBase.CUS_CL1, CustomerBase.CUS_CL1, 0) = Coalesce(CustomerBase.CUS_CL1, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL2, CustomerBase.CUS_CL2, 0) = Coalesce(CustomerBase.CUS_CL2, 0)  
            and Coalesce(ProdDiscountBase.CUS_CL3, CustomerBase.CUS_CL3, 0) = Coalesce(CustomerBase.CUS_CL3, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL4, CustomerBase.CUS_CL4, 0) = Coalesce(CustomerBase.CUS_CL4, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL5, CustomerBase.CUS_CL5, 0) = Coalesce(CustomerBase.CUS_CL5, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL6, CustomerBase.CUS_CL6, 0) = Coalesce(CustomerBase.CUS_CL6, 0)
            and Coalesce(ProdDiscountBase.CUS_CL7, CustomerBase.CUS_CL7, 0) = Coalesce(CustomerBase.CUS_CL7, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL8, CustomerBase.CUS_CL8, 0) = Coalesce(CustomerBase.CUS_CL8, 0)  
            and Coalesce(ProdDiscountBase.CUS_CL9, CustomerBase.CUS_CL9, 0) = Coalesce(CustomerBase.CUS_CL9, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL10, CustomerBase.CUS_CL10, 0) = Coalesce(CustomerBase.CUS_CL10, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL11, CustomerBase.CUS_CL11, 0) = Coalesce(CustomerBase.CUS_CL11, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL12, CustomerBase.CUS_CL12, 0) = Coalesce(CustomerBase.CUS_CL12, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL1, CustomerBaseST.CST_CL1, 0) = Coalesce(CustomerBaseST.CST_CL1, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL2, CustomerBaseST.CST_CL2, 0) = Coalesce(CustomerBaseST.CST_CL2, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL3, CustomerBaseST.CST_CL3, 0) = Coalesce(CustomerBaseST.CST_CL3, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL4, CustomerBaseST.CST_CL4, 0) = Coalesce(CustomerBaseST.CST_CL4, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL5, CustomerBaseST.CST_CL5, 0) = Coalesce(CustomerBaseST.CST_CL5, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL6, CustomerBaseST.CST_CL6, 0) = Coalesce(CustomerBaseST.CST_CL6, 0)
            and Coalesce(ProdDiscountBaseST.CST_CL7, CustomerBaseST.CST_CL7, 0) = Coalesce(CustomerBaseST.CST_CL7, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL8, CustomerBaseST.CST_CL8, 0) = Coalesce(CustomerBaseST.CST_CL8, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL9, CustomerBaseST.CST_CL9, 0) = Coalesce(CustomerBaseST.CST_CL9, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL10, CustomerBaseST.CST_CL10, 0) = Coalesce(CustomerBaseST.CST_CL10, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL11, CustomerBaseST.CST_CL11, 0) = Coalesce(CustomerBaseST.CST_CL11, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL12, CustomerBaseST.CST_CL12, 0) = Coalesce(CustomerBaseST.CST_CL12, 0)
            and (   (not exists (select 1
                                   from ProdDiscountDocumentST
                                        join ProdDiscountDocumentType
                                          on ProdDiscountDocumentType.PDDST_ID = ProdDiscountDocumentST.PDDST_ID
                                         and ProdDiscountDocumentType.PDDT_DocumentIntType = @orderIntType 
                                  where ProdDiscountDocumentST.PRDD_ID = ProdDiscountBase.PRDD_ID)
                    )
                 or (exists (select 1
                               from ProdDiscountDocumentST
                                    join ProdDiscountDocumentType
                                      on ProdDiscountDocumentType.PDDST_ID = ProdDiscountDocumentST.PDDST_ID
                                     and ProdDiscountDocumentType.PDDT_DocumentIntType = @orderIntType 
                                     and Coalesce(ProdDiscountDocumentType.PDDT_DocumentType, cast(@OrdType as integer), 0) = Coalesce(cast(@OrdType as smallint), 0)
                              where ProdDiscountDocumentST.PRDD_ID = ProdDiscountBase.PRDD_ID
                                and ProdDiscountDocumentST.ST_ID = @StID)                                                             
                    )
                )
            and Coalesce(ProdDiscountBase.PT_ID, cast(@PaymentTerm as integer), 0) = Coalesce(cast(@PaymentTerm as smallint), 0)
         order by ProdDiscountBase.PRDD_PRIORITY asc, ManualDiscount asc";

        internal const string ProdDiscountOrderCampaignStatement = @"
         select distinct ProdDiscountBase.PRDD_ID as DiscountInternalId, 
   	          ProdDiscountBase.PRDD_FLAGS & 8 as ManualDiscount 
           from ProdDiscount as ProdDiscountBase
              left outer join Customer as CustomerBase 
       		     on CustomerBase.CUS_ID = @CusID 
              left outer join CustomerST as CustomerBaseST 
       		     on CustomerBaseST.CUS_ID = CustomerBase.CUS_ID
                and (   @StID is null 
                     or CustomerBaseST.ST_ID = @StID)
              join ProdDiscountST as ProdDiscountBaseST 
                 on (    ProdDiscountBaseST.PRDD_ID = ProdDiscountBase.PRDD_ID 
                     and ProdDiscountBaseST.ST_ID = CustomerBaseST.ST_ID 
                    )
              left outer join Territory as TerritoryBaseST
                 on TerritoryBaseST.TER_ID = ProdDiscountBaseST.TER_ID
                and TerritoryBaseST.ST_ID = CustomerBaseST.ST_ID
              left outer join CustomerST as HqCustomerST 
                on (    HqCustomerST.CUS_ID = ProdDiscountBase.CUS_ID
                    and (   @StID is null 
                         or HqCustomerST.ST_ID = @StID)
                    and ProdDiscountBase.PRDD_FLAGS & 416 = 32 
                    and CustomerBaseST.CST_IDPath like (HqCustomerST.CST_IDPath || '%') 
                   )
         where ( 
                    ProdDiscountBase.PRDD_INTTYPE = @SellPriceDiscount 
                 or (    ProdDiscountBase.PRDD_INTTYPE = @HeaderDiscount 
                     and (   @itemDeliveryDateAllowed = 0 
                          or ManualDiscount = 0))
                 or ProdDiscountBase.PRDD_INTTYPE = @GroupDiscount 
                 or ProdDiscountBase.PRDD_INTTYPE = @RoundingDifference 
                 or ProdDiscountBase.PRDD_INTTYPE = @Subtotals 
                )  
            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdDiscountBase.PRDD_FROM), date(@DeliveryDateFrom)) <= date(@DeliveryDateFrom)))
            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdDiscountBase.PRDD_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
            and (   (ProdDiscountBase.PRDD_ProductAssignment <> @ProductGroupProductAssignment) 
                 or (cast(ProdDiscountBase.GRP_IDPRD as integer) in 
                        ( 
                         select ProdGroupDef.GRP_ID 
                           from GroupDefinition as ProdGroupDef 
                                join GroupDefinitionST as GroupDefinitionST 
                                  on    GroupDefinitionST.GRP_ID = ProdGroupDef.GRP_ID 
                                    and (   @StID is null 
                                         or GroupDefinitionST.ST_ID = @StID)
                          where ProdGroupDef.GRP_INTTYPE = 2 
                            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdGroupDef.GRP_FROM), date(@DeliveryDateFrom)) < date(@DeliveryDateFrom, '+1 day')))
                            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdGroupDef.GRP_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
                        ) 
                     ) 
                 )
            and ProdDiscountBase.MA_ID = @campaignId
            and (    ProdDiscountBase.CUS_ID is null 
                 or ( ProdDiscountBase.CUS_ID = @CusID and ProdDiscountBase.PRDD_FLAGS & 384 = 0 ) 
                 or ( ProdDiscountBase.CUS_ID = @PayerID and ProdDiscountBase.PRDD_FLAGS & 384 = 128 ) 
                 or ( ProdDiscountBase.CUS_ID = @ShipToID and ProdDiscountBase.PRDD_FLAGS & 384 = 256 ) 
                 or HqCustomerST.CST_IDPath is not null 
                ) 
            and (   (ProdDiscountBase.GRP_IDCUS is null) 
                 or (cast(ProdDiscountBase.GRP_IDCUS as integer) in 
                        ( 
                         select CusGroupDef.GRP_ID as DynGrpID 
                           from GroupDefinition as CusGroupDef 
                                left outer join GroupDefinitionST 
                                  on    GroupDefinitionST.GRP_ID = CusGroupDef.GRP_ID 
                                    and GroupDefinitionST.ST_ID = CustomerBaseST.ST_ID
                                join CusGroup 
                                  on     CusGroup.GRP_ID = GroupDefinitionST.GRP_ID 
                                    and CusGroup.CUS_ID = @CusID 
                           where CusGroupDef.GRP_INTTYPE = 1 
                             and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(CusGroupDef.GRP_FROM), date(@DeliveryDateFrom)) < date(@DeliveryDateFrom, '+1 day')))
                             and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(CusGroupDef.GRP_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
                        ) 
                     ) 
                ) 
            and (    ProdDiscountBaseST.TER_ID is null
                 or (exists(select 1
                              from Territory as ProdDiscountTerritory 
                             where (   (     ProdDiscountBaseST.PRDDST_ApplyToTerSubhierarchy = 1
                                         and ProdDiscountTerritory.TER_IDPath like TerritoryBaseST.TER_IDPath || '%')
                                    or (ProdDiscountTerritory.TER_ID = TerritoryBaseST.TER_ID)
                                   )
                               and exists(select 1
                                            from CusTerr as CustomerTerr
                                           where CustomerTerr.CUS_ID = CustomerBaseST.CUS_ID
                                             and CustomerTerr.TER_ID = ProdDiscountTerritory.TER_ID)
                           )
                    )
                )
            and Coalesce(ProdDiscountBase.CUS_CL1, CustomerBase.CUS_CL1, 0) = Coalesce(CustomerBase.CUS_CL1, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL2, CustomerBase.CUS_CL2, 0) = Coalesce(CustomerBase.CUS_CL2, 0)  
            and Coalesce(ProdDiscountBase.CUS_CL3, CustomerBase.CUS_CL3, 0) = Coalesce(CustomerBase.CUS_CL3, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL4, CustomerBase.CUS_CL4, 0) = Coalesce(CustomerBase.CUS_CL4, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL5, CustomerBase.CUS_CL5, 0) = Coalesce(CustomerBase.CUS_CL5, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL6, CustomerBase.CUS_CL6, 0) = Coalesce(CustomerBase.CUS_CL6, 0)
            and Coalesce(ProdDiscountBase.CUS_CL7, CustomerBase.CUS_CL7, 0) = Coalesce(CustomerBase.CUS_CL7, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL8, CustomerBase.CUS_CL8, 0) = Coalesce(CustomerBase.CUS_CL8, 0)  
            and Coalesce(ProdDiscountBase.CUS_CL9, CustomerBase.CUS_CL9, 0) = Coalesce(CustomerBase.CUS_CL9, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL10, CustomerBase.CUS_CL10, 0) = Coalesce(CustomerBase.CUS_CL10, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL11, CustomerBase.CUS_CL11, 0) = Coalesce(CustomerBase.CUS_CL11, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL12, CustomerBase.CUS_CL12, 0) = Coalesce(CustomerBase.CUS_CL12, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL1, CustomerBaseST.CST_CL1, 0) = Coalesce(CustomerBaseST.CST_CL1, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL2, CustomerBaseST.CST_CL2, 0) = Coalesce(CustomerBaseST.CST_CL2, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL3, CustomerBaseST.CST_CL3, 0) = Coalesce(CustomerBaseST.CST_CL3, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL4, CustomerBaseST.CST_CL4, 0) = Coalesce(CustomerBaseST.CST_CL4, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL5, CustomerBaseST.CST_CL5, 0) = Coalesce(CustomerBaseST.CST_CL5, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL6, CustomerBaseST.CST_CL6, 0) = Coalesce(CustomerBaseST.CST_CL6, 0)
            and Coalesce(ProdDiscountBaseST.CST_CL7, CustomerBaseST.CST_CL7, 0) = Coalesce(CustomerBaseST.CST_CL7, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL8, CustomerBaseST.CST_CL8, 0) = Coalesce(CustomerBaseST.CST_CL8, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL9, CustomerBaseST.CST_CL9, 0) = Coalesce(CustomerBaseST.CST_CL9, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL10, CustomerBaseST.CST_CL10, 0) = Coalesce(CustomerBaseST.CST_CL10, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL11, CustomerBaseST.CST_CL11, 0) = Coalesce(CustomerBaseST.CST_CL11, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL12, CustomerBaseST.CST_CL12, 0) = Coalesce(CustomerBaseST.CST_CL12, 0)
            and (   (not exists (select 1
                                   from ProdDiscountDocumentST
                                        join ProdDiscountDocumentType
                                          on ProdDiscountDocumentType.PDDST_ID = ProdDiscountDocumentST.PDDST_ID
                                         and ProdDiscountDocumentType.PDDT_DocumentIntType = @orderIntType 
                                  where ProdDiscountDocumentST.PRDD_ID = ProdDiscountBase.PRDD_ID)
                    )
                 or (exists (select 1
                               from ProdDiscountDocumentST
                                    join ProdDiscountDocumentType
                                      on ProdDiscountDocumentType.PDDST_ID = ProdDiscountDocumentST.PDDST_ID
                                     and ProdDiscountDocumentType.PDDT_DocumentIntType = @orderIntType 
                                     and Coalesce(ProdDiscountDocumentType.PDDT_DocumentType, cast(@OrdType as integer), 0) = Coalesce(cast(@OrdType as smallint), 0)
                              where ProdDiscountDocumentST.PRDD_ID = ProdDiscountBase.PRDD_ID
                                and ProdDiscountDocumentST.ST_ID = @StID)                                                             
                    )
                )
            and Coalesce(ProdDiscountBase.PT_ID, cast(@PaymentTerm as integer), 0) = Coalesce(cast(@PaymentTerm as smallint), 0)
         order by ProdDiscountBase.PRDD_PRIORITY asc, ManualDiscount asc";

        internal const string ProdDiscountCampaignCustomerStatement = @"
         select distinct ProdDiscountBase.PRDD_ID as DiscountInternalId, 
   	          ProdDiscountBase.PRDD_FLAGS & 8 as ManualDiscount 
           from ProdDiscount as ProdDiscountBase
              left outer join Customer as CustomerBase 
       		     on CustomerBase.CUS_ID = @CusID 
              left outer join CustomerST as CustomerBaseST 
       		     on CustomerBaseST.CUS_ID = CustomerBase.CUS_ID
                and (   @StID is null 
                     or CustomerBaseST.ST_ID = @StID)
              join ProdDiscountST as ProdDiscountBaseST 
                 on (    ProdDiscountBaseST.PRDD_ID = ProdDiscountBase.PRDD_ID 
                     and ProdDiscountBaseST.ST_ID = CustomerBaseST.ST_ID 
                    )
              left outer join Territory as TerritoryBaseST
                 on TerritoryBaseST.TER_ID = ProdDiscountBaseST.TER_ID
                and TerritoryBaseST.ST_ID = CustomerBaseST.ST_ID
              left outer join CustomerST as HqCustomerST 
                on (    HqCustomerST.CUS_ID = ProdDiscountBase.CUS_ID
                    and (   @StID is null 
                         or HqCustomerST.ST_ID = @StID)
                    and ProdDiscountBase.PRDD_FLAGS & 416 = 32 
                    and CustomerBaseST.CST_IDPath like (HqCustomerST.CST_IDPath || '%') 
                   )
         where ( 
                    ProdDiscountBase.PRDD_INTTYPE = @SellPriceDiscount 
                 or (    ProdDiscountBase.PRDD_INTTYPE = @HeaderDiscount 
                     and (   @itemDeliveryDateAllowed = 0 
                          or ManualDiscount = 0))
                 or ProdDiscountBase.PRDD_INTTYPE = @GroupDiscount 
                 or ProdDiscountBase.PRDD_INTTYPE = @RoundingDifference 
                 or ProdDiscountBase.PRDD_INTTYPE = @Subtotals 
                )  
            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdDiscountBase.PRDD_FROM), date(@DeliveryDateFrom)) <= date(@DeliveryDateFrom)))
            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdDiscountBase.PRDD_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
            and (   (ProdDiscountBase.PRDD_ProductAssignment <> @ProductGroupProductAssignment) 
                 or (cast(ProdDiscountBase.GRP_IDPRD as integer) in 
                        ( 
                         select ProdGroupDef.GRP_ID 
                           from GroupDefinition as ProdGroupDef 
                                join GroupDefinitionST as GroupDefinitionST 
                                  on    GroupDefinitionST.GRP_ID = ProdGroupDef.GRP_ID 
                                    and (   @StID is null 
                                         or GroupDefinitionST.ST_ID = @StID)
                          where ProdGroupDef.GRP_INTTYPE = 2 
                            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdGroupDef.GRP_FROM), date(@DeliveryDateFrom)) < date(@DeliveryDateFrom, '+1 day')))
                            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdGroupDef.GRP_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
                        ) 
                     ) 
                 )
            and ProdDiscountBase.MA_ID = @campaignId
            and (    ProdDiscountBase.CUS_ID is null 
                 or ( ProdDiscountBase.CUS_ID = @CusID and ProdDiscountBase.PRDD_FLAGS & 384 = 0 ) 
                 or HqCustomerST.CST_IDPath is not null 
                ) 
            and (   (ProdDiscountBase.GRP_IDCUS is null) 
                 or (cast(ProdDiscountBase.GRP_IDCUS as integer) in 
                        ( 
                         select CusGroupDef.GRP_ID as DynGrpID 
                           from GroupDefinition as CusGroupDef 
                                left outer join GroupDefinitionST 
                                  on    GroupDefinitionST.GRP_ID = CusGroupDef.GRP_ID 
                                    and GroupDefinitionST.ST_ID = CustomerBaseST.ST_ID
                                join CusGroup 
                                  on     CusGroup.GRP_ID = GroupDefinitionST.GRP_ID 
                                    and CusGroup.CUS_ID = @CusID 
                           where CusGroupDef.GRP_INTTYPE = 1 
                             and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(CusGroupDef.GRP_FROM), date(@DeliveryDateFrom)) < date(@DeliveryDateFrom, '+1 day')))
                             and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(CusGroupDef.GRP_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
                        ) 
                     ) 
                ) 
            and (    ProdDiscountBaseST.TER_ID is null
                 or (exists(select 1
                              from Territory as ProdDiscountTerritory 
                             where (   (     ProdDiscountBaseST.PRDDST_ApplyToTerSubhierarchy = 1
                                         and ProdDiscountTerritory.TER_IDPath like TerritoryBaseST.TER_IDPath || '%')
                                    or (ProdDiscountTerritory.TER_ID = TerritoryBaseST.TER_ID)
                                   )
                               and exists(select 1
                                            from CusTerr as CustomerTerr
                                           where CustomerTerr.CUS_ID = CustomerBaseST.CUS_ID
                                             and CustomerTerr.TER_ID = ProdDiscountTerritory.TER_ID)
                           )
                    )
                )
            and Coalesce(ProdDiscountBase.CUS_CL1, CustomerBase.CUS_CL1, 0) = Coalesce(CustomerBase.CUS_CL1, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL2, CustomerBase.CUS_CL2, 0) = Coalesce(CustomerBase.CUS_CL2, 0)  
            and Coalesce(ProdDiscountBase.CUS_CL3, CustomerBase.CUS_CL3, 0) = Coalesce(CustomerBase.CUS_CL3, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL4, CustomerBase.CUS_CL4, 0) = Coalesce(CustomerBase.CUS_CL4, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL5, CustomerBase.CUS_CL5, 0) = Coalesce(CustomerBase.CUS_CL5, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL6, CustomerBase.CUS_CL6, 0) = Coalesce(CustomerBase.CUS_CL6, 0)
            and Coalesce(ProdDiscountBase.CUS_CL7, CustomerBase.CUS_CL7, 0) = Coalesce(CustomerBase.CUS_CL7, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL8, CustomerBase.CUS_CL8, 0) = Coalesce(CustomerBase.CUS_CL8, 0)  
            and Coalesce(ProdDiscountBase.CUS_CL9, CustomerBase.CUS_CL9, 0) = Coalesce(CustomerBase.CUS_CL9, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL10, CustomerBase.CUS_CL10, 0) = Coalesce(CustomerBase.CUS_CL10, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL11, CustomerBase.CUS_CL11, 0) = Coalesce(CustomerBase.CUS_CL11, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL12, CustomerBase.CUS_CL12, 0) = Coalesce(CustomerBase.CUS_CL12, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL1, CustomerBaseST.CST_CL1, 0) = Coalesce(CustomerBaseST.CST_CL1, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL2, CustomerBaseST.CST_CL2, 0) = Coalesce(CustomerBaseST.CST_CL2, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL3, CustomerBaseST.CST_CL3, 0) = Coalesce(CustomerBaseST.CST_CL3, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL4, CustomerBaseST.CST_CL4, 0) = Coalesce(CustomerBaseST.CST_CL4, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL5, CustomerBaseST.CST_CL5, 0) = Coalesce(CustomerBaseST.CST_CL5, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL6, CustomerBaseST.CST_CL6, 0) = Coalesce(CustomerBaseST.CST_CL6, 0)
            and Coalesce(ProdDiscountBaseST.CST_CL7, CustomerBaseST.CST_CL7, 0) = Coalesce(CustomerBaseST.CST_CL7, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL8, CustomerBaseST.CST_CL8, 0) = Coalesce(CustomerBaseST.CST_CL8, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL9, CustomerBaseST.CST_CL9, 0) = Coalesce(CustomerBaseST.CST_CL9, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL10, CustomerBaseST.CST_CL10, 0) = Coalesce(CustomerBaseST.CST_CL10, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL11, CustomerBaseST.CST_CL11, 0) = Coalesce(CustomerBaseST.CST_CL11, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL12, CustomerBaseST.CST_CL12, 0) = Coalesce(CustomerBaseST.CST_CL12, 0)
         order by ProdDiscountBase.PRDD_PRIORITY asc, ManualDiscount asc";

        internal const string ProdDiscountCampaignStatement = @"
         select distinct ProdDiscountBase.PRDD_ID as DiscountInternalId, 
   	          ProdDiscountBase.PRDD_FLAGS & 8 as ManualDiscount 
           from ProdDiscount as ProdDiscountBase
         where ( 
                    ProdDiscountBase.PRDD_INTTYPE = @SellPriceDiscount 
                 or (    ProdDiscountBase.PRDD_INTTYPE = @HeaderDiscount 
                     and (   @itemDeliveryDateAllowed = 0 
                          or ManualDiscount = 0))
                 or ProdDiscountBase.PRDD_INTTYPE = @GroupDiscount 
                 or ProdDiscountBase.PRDD_INTTYPE = @RoundingDifference 
                 or ProdDiscountBase.PRDD_INTTYPE = @Subtotals 
                )  
            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdDiscountBase.PRDD_FROM), date(@DeliveryDateFrom)) <= date(@DeliveryDateFrom)))
            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdDiscountBase.PRDD_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
            and (   (ProdDiscountBase.PRDD_ProductAssignment <> @ProductGroupProductAssignment) 
                 or (cast(ProdDiscountBase.GRP_IDPRD as integer) in 
                        ( 
                         select ProdGroupDef.GRP_ID 
                           from GroupDefinition as ProdGroupDef 
                                join GroupDefinitionST as GroupDefinitionST 
                                  on    GroupDefinitionST.GRP_ID = ProdGroupDef.GRP_ID 
                                    and (   @StID is null 
                                         or GroupDefinitionST.ST_ID = @StID)
                          where ProdGroupDef.GRP_INTTYPE = 2 
                            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdGroupDef.GRP_FROM), date(@DeliveryDateFrom)) < date(@DeliveryDateFrom, '+1 day')))
                            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdGroupDef.GRP_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
                        ) 
                     ) 
                 )
            and ProdDiscountBase.MA_ID = @campaignId
         order by ProdDiscountBase.PRDD_PRIORITY asc, ManualDiscount asc";

        #endregion

        #region Partial Statements

        /// <summary>
        /// select distinct removes the duplicate rows that the outer joins can create, for example
        /// one row per matching headquarters row. ManualDiscount is taken from the same row's flags
        /// (the flags masked with 8, so the value is either 0 or 8). This means each PRDD_ID
        /// appears only once, which GetAllDiscount depends on when it adds ids as dictionary keys.
        /// </summary>
        private const string ProdDiscountBaseDataSourceStatement = @"
         select distinct ProdDiscountBase.PRDD_ID as DiscountInternalId, 
   	          ProdDiscountBase.PRDD_FLAGS & 8 as ManualDiscount 
           from ProdDiscount as ProdDiscountBase";

        private const string ProdDiscountBaseConditionStatement = @"
         where ( 
                    ProdDiscountBase.PRDD_INTTYPE = @SellPriceDiscount 
                 or (    ProdDiscountBase.PRDD_INTTYPE = @HeaderDiscount 
                     and (   @itemDeliveryDateAllowed = 0 
                          or ManualDiscount = 0))
                 or ProdDiscountBase.PRDD_INTTYPE = @GroupDiscount 
                 or ProdDiscountBase.PRDD_INTTYPE = @RoundingDifference 
                 or ProdDiscountBase.PRDD_INTTYPE = @Subtotals 
                )  
            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdDiscountBase.PRDD_FROM), date(@DeliveryDateFrom)) <= date(@DeliveryDateFrom)))
            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdDiscountBase.PRDD_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
            and (   (ProdDiscountBase.PRDD_ProductAssignment <> @ProductGroupProductAssignment) 
                 or (cast(ProdDiscountBase.GRP_IDPRD as integer) in 
                        ( 
                         select ProdGroupDef.GRP_ID 
                           from GroupDefinition as ProdGroupDef 
                                join GroupDefinitionST as GroupDefinitionST 
                                  on    GroupDefinitionST.GRP_ID = ProdGroupDef.GRP_ID 
                                    and (   @StID is null 
                                         or GroupDefinitionST.ST_ID = @StID)
                          where ProdGroupDef.GRP_INTTYPE = 2 
                            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdGroupDef.GRP_FROM), date(@DeliveryDateFrom)) < date(@DeliveryDateFrom, '+1 day')))
                            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdGroupDef.GRP_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
                        ) 
                     ) 
                 )";

        /// <summary>
        /// HqCustomerST matches only when the flag bits under mask 416 equal exactly 32, which
        /// means bit 32 is set and bits 128 and 256 are clear. It also requires the order
        /// customer's CST_IDPath to start with the bound customer's path. For example, a bound path
        /// "A/B/" matches a customer path "A/B/C/". TerritoryBaseST is found only when the
        /// discount's territory belongs to the customer's sales team; otherwise the territory check
        /// later gets nulls and fails.
        /// </summary>
        private const string ProdDiscountJoinCustomerStatement = @"
              left outer join Customer as CustomerBase 
       		     on CustomerBase.CUS_ID = @CusID 
              left outer join CustomerST as CustomerBaseST 
       		     on CustomerBaseST.CUS_ID = CustomerBase.CUS_ID
                and (   @StID is null 
                     or CustomerBaseST.ST_ID = @StID)
              join ProdDiscountST as ProdDiscountBaseST 
                 on (    ProdDiscountBaseST.PRDD_ID = ProdDiscountBase.PRDD_ID 
                     and ProdDiscountBaseST.ST_ID = CustomerBaseST.ST_ID 
                    )
              left outer join Territory as TerritoryBaseST
                 on TerritoryBaseST.TER_ID = ProdDiscountBaseST.TER_ID
                and TerritoryBaseST.ST_ID = CustomerBaseST.ST_ID
              left outer join CustomerST as HqCustomerST 
                on (    HqCustomerST.CUS_ID = ProdDiscountBase.CUS_ID
                    and (   @StID is null 
                         or HqCustomerST.ST_ID = @StID)
                    and ProdDiscountBase.PRDD_FLAGS & 416 = 32 
                    and CustomerBaseST.CST_IDPath like (HqCustomerST.CST_IDPath || '%') 
                   )";

        private const string ProdDiscountOnlyCustomerWithOrderStatement = @"
            and (    ProdDiscountBase.CUS_ID is null 
                 or ( ProdDiscountBase.CUS_ID = @CusID and ProdDiscountBase.PRDD_FLAGS & 384 = 0 ) 
                 or ( ProdDiscountBase.CUS_ID = @PayerID and ProdDiscountBase.PRDD_FLAGS & 384 = 128 ) 
                 or ( ProdDiscountBase.CUS_ID = @ShipToID and ProdDiscountBase.PRDD_FLAGS & 384 = 256 ) 
                 or HqCustomerST.CST_IDPath is not null 
                ) ";

        /// <summary>
        /// Version of the binding filter used without an order: it checks only the direct customer
        /// (both bits clear) and the headquarters path, and does not check payer or ship-to.
        /// </summary>
        private const string ProdDiscountOnlyCustomerWithoutOrderStatement = @"
            and (    ProdDiscountBase.CUS_ID is null 
                 or ( ProdDiscountBase.CUS_ID = @CusID and ProdDiscountBase.PRDD_FLAGS & 384 = 0 ) 
                 or HqCustomerST.CST_IDPath is not null 
                ) ";

        private const string ProdDiscountOnlyCustomerStatement = @"
            and (   (ProdDiscountBase.GRP_IDCUS is null) 
                 or (cast(ProdDiscountBase.GRP_IDCUS as integer) in 
                        ( 
                         select CusGroupDef.GRP_ID as DynGrpID 
                           from GroupDefinition as CusGroupDef 
                                left outer join GroupDefinitionST 
                                  on    GroupDefinitionST.GRP_ID = CusGroupDef.GRP_ID 
                                    and GroupDefinitionST.ST_ID = CustomerBaseST.ST_ID
                                join CusGroup 
                                  on     CusGroup.GRP_ID = GroupDefinitionST.GRP_ID 
                                    and CusGroup.CUS_ID = @CusID 
                           where CusGroupDef.GRP_INTTYPE = 1 
                             and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(CusGroupDef.GRP_FROM), date(@DeliveryDateFrom)) < date(@DeliveryDateFrom, '+1 day')))
                             and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(CusGroupDef.GRP_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
                        ) 
                     ) 
                ) 
            and (    ProdDiscountBaseST.TER_ID is null
                 or (exists(select 1
                              from Territory as ProdDiscountTerritory 
                             where (   (     ProdDiscountBaseST.PRDDST_ApplyToTerSubhierarchy = 1
                                         and ProdDiscountTerritory.TER_IDPath like TerritoryBaseST.TER_IDPath || '%')
                                    or (ProdDiscountTerritory.TER_ID = TerritoryBaseST.TER_ID)
                                   )
                               and exists(select 1
                                            from CusTerr as CustomerTerr
                                           where CustomerTerr.CUS_ID = CustomerBaseST.CUS_ID
                                             and CustomerTerr.TER_ID = ProdDiscountTerritory.TER_ID)
                           )
                    )
                )
            and Coalesce(ProdDiscountBase.CUS_CL1, CustomerBase.CUS_CL1, 0) = Coalesce(CustomerBase.CUS_CL1, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL2, CustomerBase.CUS_CL2, 0) = Coalesce(CustomerBase.CUS_CL2, 0)  
            and Coalesce(ProdDiscountBase.CUS_CL3, CustomerBase.CUS_CL3, 0) = Coalesce(CustomerBase.CUS_CL3, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL4, CustomerBase.CUS_CL4, 0) = Coalesce(CustomerBase.CUS_CL4, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL5, CustomerBase.CUS_CL5, 0) = Coalesce(CustomerBase.CUS_CL5, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL6, CustomerBase.CUS_CL6, 0) = Coalesce(CustomerBase.CUS_CL6, 0)
            and Coalesce(ProdDiscountBase.CUS_CL7, CustomerBase.CUS_CL7, 0) = Coalesce(CustomerBase.CUS_CL7, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL8, CustomerBase.CUS_CL8, 0) = Coalesce(CustomerBase.CUS_CL8, 0)  
            and Coalesce(ProdDiscountBase.CUS_CL9, CustomerBase.CUS_CL9, 0) = Coalesce(CustomerBase.CUS_CL9, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL10, CustomerBase.CUS_CL10, 0) = Coalesce(CustomerBase.CUS_CL10, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL11, CustomerBase.CUS_CL11, 0) = Coalesce(CustomerBase.CUS_CL11, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL12, CustomerBase.CUS_CL12, 0) = Coalesce(CustomerBase.CUS_CL12, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL1, CustomerBaseST.CST_CL1, 0) = Coalesce(CustomerBaseST.CST_CL1, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL2, CustomerBaseST.CST_CL2, 0) = Coalesce(CustomerBaseST.CST_CL2, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL3, CustomerBaseST.CST_CL3, 0) = Coalesce(CustomerBaseST.CST_CL3, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL4, CustomerBaseST.CST_CL4, 0) = Coalesce(CustomerBaseST.CST_CL4, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL5, CustomerBaseST.CST_CL5, 0) = Coalesce(CustomerBaseST.CST_CL5, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL6, CustomerBaseST.CST_CL6, 0) = Coalesce(CustomerBaseST.CST_CL6, 0)
            and Coalesce(ProdDiscountBaseST.CST_CL7, CustomerBaseST.CST_CL7, 0) = Coalesce(CustomerBaseST.CST_CL7, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL8, CustomerBaseST.CST_CL8, 0) = Coalesce(CustomerBaseST.CST_CL8, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL9, CustomerBaseST.CST_CL9, 0) = Coalesce(CustomerBaseST.CST_CL9, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL10, CustomerBaseST.CST_CL10, 0) = Coalesce(CustomerBaseST.CST_CL10, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL11, CustomerBaseST.CST_CL11, 0) = Coalesce(CustomerBaseST.CST_CL11, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL12, CustomerBaseST.CST_CL12, 0) = Coalesce(CustomerBaseST.CST_CL12, 0)";

        private const string ProdDiscountOnlyOrderStatement = @"
            and (   (not exists (select 1
                                   from ProdDiscountDocumentST
                                        join ProdDiscountDocumentType
                                          on ProdDiscountDocumentType.PDDST_ID = ProdDiscountDocumentST.PDDST_ID
                                         and ProdDiscountDocumentType.PDDT_DocumentIntType = @orderIntType 
                                  where ProdDiscountDocumentST.PRDD_ID = ProdDiscountBase.PRDD_ID)
                    )
                 or (exists (select 1
                               from ProdDiscountDocumentST
                                    join ProdDiscountDocumentType
                                      on ProdDiscountDocumentType.PDDST_ID = ProdDiscountDocumentST.PDDST_ID
                                     and ProdDiscountDocumentType.PDDT_DocumentIntType = @orderIntType 
                                     and Coalesce(ProdDiscountDocumentType.PDDT_DocumentType, cast(@OrdType as integer), 0) = Coalesce(cast(@OrdType as smallint), 0)
                              where ProdDiscountDocumentST.PRDD_ID = ProdDiscountBase.PRDD_ID
                                and ProdDiscountDocumentST.ST_ID = @StID)                                                             
                    )
                )
            and Coalesce(ProdDiscountBase.PT_ID, cast(@PaymentTerm as integer), 0) = Coalesce(cast(@PaymentTerm as smallint), 0)";

        private const string ProdDiscountOnlyCampaignStatement = @"
            and ProdDiscountBase.MA_ID = @campaignId";

        /// <summary>
        /// Discounts are sorted by ascending priority. Within the same priority, a ManualDiscount
        /// value of 0 sorts before 8, so non-manual discounts come first.
        /// </summary>
        private const string ProdDiscountOrderByStatement = @"
         order by ProdDiscountBase.PRDD_PRIORITY asc, ManualDiscount asc";

        internal const string ProdDiscountStatement = @"
         select ProdDiscount.PRDD_ID as DiscountInternalId,
                ProdDiscount.PRDD_INTTYPE as IntType,
                ProdDiscount.PRDD_Desc as Description,
                ProdDiscount.PRDD_ProductAssignment as ProductAssignment,
                ProdDiscount.PRD_ID as ProductId,
                ProdDiscount.PRC_ID as ProductCategoryId,
                ProdDiscount.GRP_IDPrd as ProductGroupId,
                ProdDiscount.GRP_IDCUS as CustomerGroupId, 
                ProdDiscount.PRDD_FROM as ValidFrom,
                ProdDiscount.PRDD_TILL as ValidTill,
                ProdDiscount.ComboPRD_ID as ComboProductId,
                ProdDiscount.PRDD_Disc as Disc,
                ProdDiscount.PRDD_Price as Price,
                ProdDiscount.PRDD_OtherLimitation as OtherLimitation,
                ProdDiscount.PRDD_PriceQty as PriceQty,
                ProdDiscount.PRDD_PriceQtyUnit as PriceQtyUnit,
                ProdDiscount.PRDD_Priority as Priority,
                ProdDiscount.PRDD_FromPriority as FromPriority,
                ProdDiscount.PRDD_ToPriority as ToPriority,
                ProdDiscount.PRDD_GoToPriority as GoToPriority,
                ProdDiscount.PRDD_MinPrice as MinPrice,
                ProdDiscount.PRDD_MaxPrice as MaxPrice,
                ProdDiscount.PRDD_MinQty as MinQty,
                ProdDiscount.PRDD_MaxQty as MaxQty,
                ProdDiscount.PRDD_QtyUnit as QtyUnit,
                ProdDiscount.PRDD_Subtotal as Subtotal,
                ProdDiscount.PRDD_Initialized as Initialized,
                ProdDiscount.PRDD_SetSkipLabel as SetSkipLabel,
                ProdDiscount.PRDD_ApplySkipLabel as ApplySkipLabel,
                ProdDiscount.MA_ID as CampaignInternalId,
                ProdDiscount.PRD_CL1 as ProductCodelist1,
                ProdDiscount.PRD_CL2 as ProductCodelist2,
                ProdDiscount.PRD_CL3 as ProductCodelist3,
                ProdDiscount.PRD_CL4 as ProductCodelist4,
                ProdDiscount.PRD_CL5 as ProductCodelist5,
                ProdDiscount.PRD_CL6 as ProductCodelist6,
                ProdDiscount.PRD_CL7 as ProductCodelist7,
                ProdDiscount.PRD_CL8 as ProductCodelist8,
                ProdDiscount.PRD_CL9 as ProductCodelist9,
                ProdDiscount.PRD_CL10 as ProductCodelist10,
                ProdDiscount.PRD_CL11 as ProductCodelist11,
                ProdDiscount.PRD_CL12 as ProductCodelist12,
                ProdDiscountST.PST_CL1 as ProductSTCodelist1,
                ProdDiscountST.PST_CL2 as ProductSTCodelist2,
                ProdDiscountST.PST_CL3 as ProductSTCodelist3,
                ProdDiscountST.PST_CL4 as ProductSTCodelist4,
                ProdDiscountST.PST_CL5 as ProductSTCodelist5,
                ProdDiscountST.PST_CL6 as ProductSTCodelist6,
                ProdDiscountST.PST_CL7 as ProductSTCodelist7,
                ProdDiscountST.PST_CL8 as ProductSTCodelist8,
                ProdDiscountST.PST_CL9 as ProductSTCodelist9,
                ProdDiscountST.PST_CL10 as ProductSTCodelist10,
                ProdDiscountST.PST_CL11 as ProductSTCodelist11,
                ProdDiscountST.PST_CL12 as ProductSTCodelist12,
                case when ((ProdDiscount.PRDD_FLAGS & 1) = 1) then 1 else 0 end as PromotionalDiscount,
                case when ((ProdDiscount.PRDD_FLAGS & 8) = 8) then 1 else 0 end as ManualDiscount,
                case when ((ProdDiscount.PRDD_FLAGS & 4) = 4) then 1 else 0 end as RelativeDiscount,
                case when ((ProdDiscount.PRDD_FLAGS & 64) = 64) then 1 else 0 end as ProductCategoryHierarchy,
                case when ((ProdDiscount.PRDD_FLAGS & 512) = 512) then 1 else 0 end as CustomerAdvantage,
                ProdCat.PRC_IDPath as CategoryIdPath
           from ProdDiscount
                left outer join ProdDiscountST
                  on    ProdDiscountST.PRDD_ID = ProdDiscount.PRDD_ID 
                    and ProdDiscountST.ST_ID = @salesTeamId
                left outer join ProdCat
                  on ProdCat.PRC_ID = ProdDiscount.PRC_ID
          where ProdDiscount.PRDD_ID = @discountId";

        /// <summary>
        /// Reads the code lists of every sales-team row of a discount. SetDiscount uses it when no
        /// sales team is given, so the discount gets data for all of its teams.
        /// </summary>
        internal const string ProdDiscountSalesTeeamsStatement = @"
         select ProdDiscountST.ST_ID as SalesTeamInternalId,
                ProdDiscountST.PST_CL1 as ProductSTCodelist1,
                ProdDiscountST.PST_CL2 as ProductSTCodelist2,
                ProdDiscountST.PST_CL3 as ProductSTCodelist3,
                ProdDiscountST.PST_CL4 as ProductSTCodelist4,
                ProdDiscountST.PST_CL5 as ProductSTCodelist5,
                ProdDiscountST.PST_CL6 as ProductSTCodelist6,
                ProdDiscountST.PST_CL7 as ProductSTCodelist7,
                ProdDiscountST.PST_CL8 as ProductSTCodelist8,
                ProdDiscountST.PST_CL9 as ProductSTCodelist9,
                ProdDiscountST.PST_CL10 as ProductSTCodelist10,
                ProdDiscountST.PST_CL11 as ProductSTCodelist11,
                ProdDiscountST.PST_CL12 as ProductSTCodelist12
           from ProdDiscountST
          where ProdDiscountST.PRDD_ID = @discountId";

        internal const string ProdDiscountRowTypeStatement = @"
         select ProdDiscountDocumentType.PDDT_DocumentRowType as DocumentRowType
           from ProdDiscountDocumentST
                join ProdDiscountDocumentType
                  on ProdDiscountDocumentType.PDDST_ID = ProdDiscountDocumentST.PDDST_ID
                 and ProdDiscountDocumentType.PDDT_DocumentRowType is not null
                 and ProdDiscountDocumentType.PDDT_DocumentIntType = @orderIntType 
                 and Coalesce(ProdDiscountDocumentType.PDDT_DocumentType, cast(@OrdType as integer), 0) = Coalesce(cast(@OrdType as smallint), 0)
          where ProdDiscountDocumentST.PRDD_ID = @discountId
            and ProdDiscountDocumentST.ST_ID = @StID";

        /// <summary>
        /// Lists the product ids attached to one discount. There is no order by, so the order of
        /// the rows is whatever the database returns.
        /// </summary>
        internal const string ProductAssignmentStatement = @" 
         select ProdDiscountProductAssignment.PRD_ID as ProductInternalId
           from ProdDiscountProductAssignment 
          where ProdDiscountProductAssignment.PRDD_ID = @prodDiscountId";

        /// <summary>
        /// Lists the groups that contain the customer and are linked to the given sales team.
        /// Validity dates are returned but not used as a filter, unlike the customer-group check
        /// inside the discount queries. Rows are sorted by ascending group id.
        /// </summary>
        internal const string CustomerGroupDefStatement = @" 
         select CusGroupDef.GRP_ID as GroupInternalId,
                CusGroupDef.GRP_FROM as ValidForm,
                CusGroupDef.GRP_TILL as ValidTill
           from GroupDefinition as CusGroupDef 
                join GroupDefinitionST as GroupDefinitionST 
                  on GroupDefinitionST.GRP_ID = CusGroupDef.GRP_ID 
                 and GroupDefinitionST.ST_ID = @salesTeamId
                join CusGroup as CusGroup 
                  on    CusGroup.GRP_ID = CusGroupDef.GRP_ID 
                    and CusGroup.CUS_ID = @customerInternalId 
          order by CusGroupDef.GRP_ID asc ";

        #endregion

        #region Private Fields

        /// <summary>
        /// Cache of (group id, valid from, valid till) for the customer and sales team of the last
        /// GetAllDiscount call. A null value means it still has to be loaded, and GetAllDiscount
        /// resets it to null each time.
        /// </summary>
        private List<Tuple<int, DateTime?, DateTime?>> _customerGroupIds;
        
        /// <summary>
        /// Settings of the most recent GetAllDiscount call. GetCustomerGroupIds reads its customer
        /// and sales-team ids from here.
        /// </summary>
        private DocumentSettings _documentSettings;

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the matching discounts keyed by their internal id, with each value fully filled
        /// by SetDiscount. If cancellation is requested part way through the loop, it returns only
        /// the discounts read so far and does not throw. The dictionary is created before the lock,
        /// so every return path gives back a non-null instance.
        /// </summary>
        public Dictionary<int, Discount> GetAllDiscount(DocumentSettings documentSettings, PricingCancellationToken cancelTokenSource)
        {
            Dictionary<int, Discount> discounts = new Dictionary<int, Discount>();
            lock (_readAllDiscountLock)
            {
                // Clears the cached customer groups so that the next GetCustomerGroupIds call
                // reads them for the customer and sales team of these settings, not the previous
                // ones.
                _customerGroupIds = null;
                _documentSettings = documentSettings;

                // One converter instance serves two purposes: it supplies the database value for
                // product-group assignment as a query parameter, and SetDiscount uses it to turn
                // each row's assignment text back into the enum.
                var discountProductAssignmentTypeToDbValueConverter = new DiscountProductAssignmentTypeToDbValueConverter();

                string cmdText;
                DateTime? priceDate, deliveryDate;
                // Picks the query this way. With all three ids set, it uses the
                // order-plus-campaign query. With no document but a customer and a campaign, it
                // uses the campaign-customer query. With only a campaign, it uses the
                // campaign-only query. Every other combination, including any case with no
                // campaign, falls through to the plain order query.
                if (documentSettings.TemporaryDocumentId != null && documentSettings.CustomerInternalId != null && documentSettings.CampaignInternalId != null)
                {
                    cmdText = ProdDiscountOrderCampaignStatement;
                    priceDate = documentSettings.DeliveryDate;
                    deliveryDate = documentSettings.DeliveryDate;
                }
                else if (documentSettings.TemporaryDocumentId == null && documentSettings.CustomerInternalId != null && documentSettings.CampaignInternalId != null)
                {
                    cmdText = ProdDiscountCampaignCustomerStatement;
                    // Without a document, a missing delivery date is replaced by extremes. FROM is
                    // set to one day below DateTime.MaxValue, so Coalesce(PRDD_FROM, FROM) <= FROM
                    // accepts any start date. TILL is set to DateTime.MinValue, so any end date is
                    // >= TILL. The group subqueries add one day to FROM.
                    priceDate = documentSettings.DeliveryDate ?? DateTime.MaxValue.AddDays(-1);
                    deliveryDate = documentSettings.DeliveryDate ?? DateTime.MinValue;
                }
                else if (documentSettings.TemporaryDocumentId == null && documentSettings.CustomerInternalId == null && documentSettings.CampaignInternalId != null)
                {
                    cmdText = ProdDiscountCampaignStatement;
                    priceDate = documentSettings.DeliveryDate ?? DateTime.MaxValue.AddDays(-1);
                    deliveryDate = documentSettings.DeliveryDate ?? DateTime.MinValue;
                }
                else
                {
                    // Order-based queries use the delivery date as both ends of the window. A
                    // discount or group must therefore be valid on that one day.
                    cmdText = ProdDiscountOrderStatement;
                    priceDate = documentSettings.DeliveryDate;
                    deliveryDate = documentSettings.DeliveryDate;
                }


                // All parameters are always passed. Each statement references only the ones it
                // needs; for example, the campaign-only text uses neither @CusID nor @PayerID. The
                // discount type parameters are the integer values of the DiscountIntType members,
                // which are compared with PRDD_INTTYPE.
                using (DbDataReader reader = DatabaseContext.Current.Database.ExecuteQuery(cmdText,
                    false,
                    new DbIntParameter("@StID", documentSettings.SalesTeamInternalId),
                    new DbIntParameter("@CusID", documentSettings.CustomerInternalId),
                    new DbBoolParamter("@itemDeliveryDateAllowed", documentSettings.IsDocumentItemDeliveryDateAllowed),
                    new DbDateParameter("@DeliveryDateFrom", priceDate),
                    new DbDateParameter("@DeliveryDateTill", deliveryDate),
                    new DbIntParameter("@PayerID", documentSettings.PayerInternalId),
                    new DbIntParameter("@ShipToID", documentSettings.ShipToInternalId),
                    new DbIntParameter("@OrdType", documentSettings.OrderTypeId),
                    new DbIntParameter("@PaymentTerm", documentSettings.PaymentTermInternalId),
                    new DbIntParameter("@campaignId", documentSettings.CampaignInternalId),
                    new DbStringParameter("@orderIntType", "Order", true),
                    new DbStringParameter("ProductGroupProductAssignment", discountProductAssignmentTypeToDbValueConverter.Convert(DiscountProductAssignmentType.ProductGroup), true),
                    new DbIntParameter("@SellPriceDiscount", (int)DiscountIntType.SellPriceDiscount),
                    new DbIntParameter("@HeaderDiscount", (int)DiscountIntType.HeaderDiscount),
                    new DbIntParameter("@GroupDiscount", (int)DiscountIntType.GroupDiscount),
                    new DbIntParameter("@RoundingDifference", (int)DiscountIntType.RoundingDifference),
                    new DbIntParameter("@Subtotals", (int)DiscountIntType.Subtotals)))
                {
                    foreach (DbDataReaderData data in reader)
                    {
                        // Cancellation is checked before each row is processed, so a row's
                        // SetDiscount queries either run completely or do not start.
                        if (cancelTokenSource.IsCancellationInitializeRequested)
                        {
                            return discounts;
                        }
                        // A null id is read as 0.
                        int discountId = data.GetIntValue("DiscountInternalId") ?? 0;
                        // Each Discount is given a reference to this repository. SetDiscount then
                        // fills it with three more queries per discount, so the total number of
                        // queries grows with the number of matched rows.
                        Discount discount = new Discount(discountId, this);
                        SetDiscount(discount, documentSettings.SalesTeamInternalId, documentSettings.OrderTypeId, discountProductAssignmentTypeToDbValueConverter);
                        // Dictionary.Add throws on a repeated key. The distinct select keeps each
                        // PRDD_ID once, because ManualDiscount comes from the same row.
                        discounts.Add(discountId, discount);
                    }
                }
            }
            return discounts;
        }

        /// <summary>
        /// Runs the query on every call with no caching, and does not depend on state set by
        /// GetAllDiscount. It returns an empty list when the discount has no assigned products. A
        /// null product id becomes 0, and duplicates are kept.
        /// </summary>
        public List<int> GetProductAssignmentIds(Discount discount)
        {
            List<int> reval = new List<int>();
            using (DbDataReader reader = DatabaseContext.Current.Database.ExecuteQuery(ProductAssignmentStatement,
                    true,
                    new DbIntParameter("@prodDiscountId", discount.DiscountInternalId)))
            {
                foreach (DbDataReaderData data in reader)
                {
                    int prodInternalId = data.GetIntValue("ProductInternalId") ?? 0;
                    reval.Add(prodInternalId);
                }
            }
            return reval;
        }

        /// <summary>
        /// Returns the customer's groups for the stored settings. The list is built only once per
        /// GetAllDiscount call, and the same list instance is returned on later calls.
        /// </summary>
        public List<Tuple<int, DateTime?, DateTime?>> GetCustomerGroupIds()
        {
            // The cache is tested for null, not for emptiness. A customer with no groups therefore
            // gets an empty list that is cached and not read again.
            if (_customerGroupIds == null)
            {
                _customerGroupIds = new List<Tuple<int, DateTime?, DateTime?>>();
                
                lock (_readGroupIdsLock)
                {
                    // Reads the customer and sales team stored by GetAllDiscount. If no
                    // GetAllDiscount call has happened on this instance, _documentSettings is null
                    // and these property reads throw a NullReferenceException.
                    using (DbDataReader reader = DatabaseContext.Current.Database.ExecuteQuery(CustomerGroupDefStatement,
                            true,
                            new DbIntParameter("@salesTeamId", _documentSettings.SalesTeamInternalId),
                            new DbIntParameter("@customerInternalId", _documentSettings.CustomerInternalId)))
                    {
                        foreach (DbDataReaderData data in reader)
                        {
                            // A null group id is stored as 0. The dates are stored as read, and
                            // null means that end of the validity period is open.
                            _customerGroupIds.Add(new Tuple<int, DateTime?, DateTime?>(data.GetIntValue("GroupInternalId") ?? 0, data.GetDateTimeValue("ValidForm"), data.GetDateTimeValue("ValidTill")));
                        }
                    }
                }
            }
            return _customerGroupIds;
        }

        #endregion

        #region private Methods

        /// <summary>
        /// Fills the given Discount from three queries: its main row joined with one sales team,
        /// its sales-team code lists, and its allowed document row types. If the main row is
        /// missing, only DocumentItemTypeIds is set.
        /// </summary>
        private void SetDiscount(Discount discount, int? salesTeamInternalId, int? orderTypeId, DiscountProductAssignmentTypeToDbValueConverter discountProductAssignmentTypeToDbValueConverter)
        {
            using (DbDataReaderRow discountReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(ProdDiscountStatement,
                    true,
                    new DbIntParameter("@discountId", discount.DiscountInternalId),
                    new DbIntParameter("@salesTeamId", salesTeamInternalId)))
            {
                // ExecuteQueryTopOne yields null when the query returns no row. In that case every
                // property except the row types keeps the value the Discount constructor gave it.
                if (discountReader != null)
                {
                    discount.Description = discountReader.GetStringValue("Description");
                    // A null type becomes enum value 0.
                    discount.IntType = (DiscountIntType)(discountReader.GetIntValue("IntType") ?? 0);
                    // Converts the stored assignment text back to the enum with the same converter
                    // that produced the query parameter.
                    discount.ProductAssignment = discountProductAssignmentTypeToDbValueConverter.Convert(discountReader.GetStringValue("ProductAssignment"));
                    discount.ProductId = discountReader.GetIntValue("ProductId");
                    discount.ProductCategoryId = discountReader.GetIntValue("ProductCategoryId");
                    discount.ProductGroupId = discountReader.GetIntValue("ProductGroupId");
                    discount.CustomerGroupId = discountReader.GetIntValue("CustomerGroupId");
                    discount.ComboProductId = discountReader.GetIntValue("ComboProductId");
                    discount.Disc = discountReader.GetDecimalValue("Disc");
                    discount.Price = discountReader.GetDecimalValue("Price");
                    discount.OtherLimitation = discountReader.GetDecimalValue("OtherLimitation");
                    discount.ValidFrom = discountReader.GetDateTimeValue("ValidFrom");
                    discount.ValidTill = discountReader.GetDateTimeValue("ValidTill");
                    // ValueType rule: a rounding difference is always Relative. Otherwise, any
                    // non-null Disc makes it Percentage, even when the relative flag is set. With
                    // Disc null, flag bit 4 chooses Relative, and its absence chooses Absolute.
                    // For example, Disc null with flags 4 gives Relative, and Disc 10 with flags 4
                    // gives Percentage.
                    if (discount.IntType.Equals(DiscountIntType.RoundingDifference))
                    {
                        discount.ValueType = DiscountValueType.Relative;
                    }
                    else if (discount.Disc != null)
                    {
                        discount.ValueType = DiscountValueType.Percentage;
                    }
                    else
                    {
                        discount.ValueType = discountReader.GetBoolValue("RelativeDiscount") == true ? DiscountValueType.Relative : DiscountValueType.Absolute;
                    }

                    discount.PriceQty = discountReader.GetDecimalValue("PriceQty");
                    discount.PriceQtyUnit = discountReader.GetStringValue("PriceQtyUnit");
                    // Priority is read as a big integer and null becomes 0. The from, to and go-to
                    // priorities stay nullable.
                    discount.Priority = discountReader.GetBigIntValue("Priority") ?? 0;
                    discount.FromPriority = discountReader.GetBigIntValue("FromPriority");
                    discount.ToPriority = discountReader.GetBigIntValue("ToPriority");
                    discount.GoToPriority = discountReader.GetBigIntValue("GoToPriority");
                    discount.MinPrice = discountReader.GetDecimalValue("MinPrice");
                    discount.MaxPrice = discountReader.GetDecimalValue("MaxPrice");
                    discount.MinQty = discountReader.GetDecimalValue("MinQty");
                    discount.MaxQty = discountReader.GetDecimalValue("MaxQty");
                    discount.QtyUnit = discountReader.GetStringValue("QtyUnit");
                    discount.Subtotal = discountReader.GetIntValue("Subtotal");
                    // The Initialized, CustomerAdvantage, ManualDiscount and other bool flags are
                    // compared with true, so a null column reads as false.
                    discount.Initialized = discountReader.GetBoolValue("Initialized") == true;
                    discount.SetSkipLabel = discountReader.GetIntValue("SetSkipLabel");
                    discount.ApplySkipLabel = discountReader.GetIntValue("ApplySkipLabel");
                    discount.CustomerAdvantage = discountReader.GetBoolValue("CustomerAdvantage") == true;
                    discount.CampaignInternalId = discountReader.GetIntValue("CampaignInternalId");
                    discount.ProductCodelist1 = discountReader.GetIntValue("ProductCodelist1");
                    discount.ProductCodelist2 = discountReader.GetIntValue("ProductCodelist2");
                    discount.ProductCodelist3 = discountReader.GetIntValue("ProductCodelist3");
                    discount.ProductCodelist4 = discountReader.GetIntValue("ProductCodelist4");
                    discount.ProductCodelist5 = discountReader.GetIntValue("ProductCodelist5");
                    discount.ProductCodelist6 = discountReader.GetIntValue("ProductCodelist6");
                    discount.ProductCodelist7 = discountReader.GetIntValue("ProductCodelist7");
                    discount.ProductCodelist8 = discountReader.GetIntValue("ProductCodelist8");
                    discount.ProductCodelist9 = discountReader.GetIntValue("ProductCodelist9");
                    discount.ProductCodelist10 = discountReader.GetIntValue("ProductCodelist10");
                    discount.ProductCodelist11 = discountReader.GetIntValue("ProductCodelist11");
                    discount.ProductCodelist12 = discountReader.GetIntValue("ProductCodelist12");
                    discount.ManualDiscount = discountReader.GetBoolValue("ManualDiscount") == true;
                    discount.PromotionalDiscount = discountReader.GetBoolValue("PromotionalDiscount") == true;
                    discount.ProductCategoryHierarchy = discountReader.GetBoolValue("ProductCategoryHierarchy") == true;
                    discount.CategoryIdPath = discountReader.GetStringValue("CategoryIdPath");

                    // When a sales team is given, its code lists come from the left-joined columns
                    // of the main row. A DiscountSTData is added even when no ProdDiscountST row
                    // exists, and in that case all its code lists are null.
                    if (salesTeamInternalId != null)
                    {
                        // The null check above makes this cast succeed.
                        DiscountSTData discountSTData = new DiscountSTData((int)salesTeamInternalId);
                        discountSTData.ProductSTCodelist1 = discountReader.GetIntValue("ProductSTCodelist1");
                        discountSTData.ProductSTCodelist2 = discountReader.GetIntValue("ProductSTCodelist2");
                        discountSTData.ProductSTCodelist3 = discountReader.GetIntValue("ProductSTCodelist3");
                        discountSTData.ProductSTCodelist4 = discountReader.GetIntValue("ProductSTCodelist4");
                        discountSTData.ProductSTCodelist5 = discountReader.GetIntValue("ProductSTCodelist5");
                        discountSTData.ProductSTCodelist6 = discountReader.GetIntValue("ProductSTCodelist6");
                        discountSTData.ProductSTCodelist7 = discountReader.GetIntValue("ProductSTCodelist7");
                        discountSTData.ProductSTCodelist8 = discountReader.GetIntValue("ProductSTCodelist8");
                        discountSTData.ProductSTCodelist9 = discountReader.GetIntValue("ProductSTCodelist9");
                        discountSTData.ProductSTCodelist10 = discountReader.GetIntValue("ProductSTCodelist10");
                        discountSTData.ProductSTCodelist11 = discountReader.GetIntValue("ProductSTCodelist11");
                        discountSTData.ProductSTCodelist12 = discountReader.GetIntValue("ProductSTCodelist12");
                        discount.SalesTeamData.Add(discountSTData);
                    }
                    else
                    {
                        // Without a sales team, one extra query loads every ST row of the discount
                        // and adds one DiscountSTData per row. Rows whose team id reads as null
                        // are skipped.
                        using (DbDataReader stReader = DatabaseContext.Current.Database.ExecuteQuery(ProdDiscountSalesTeeamsStatement,
                                true,
                                new DbIntParameter("@discountId", discount.DiscountInternalId)))
                        {
                            foreach (DbDataReaderData data in stReader)
                            {
                                int? salesTeamId = data.GetIntValue("SalesTeamInternalId");
                                if (salesTeamId != null)
                                {
                                    DiscountSTData discountSTData = new DiscountSTData((int)salesTeamId);
                                    discountSTData.ProductSTCodelist1 = data.GetIntValue("ProductSTCodelist1");
                                    discountSTData.ProductSTCodelist2 = data.GetIntValue("ProductSTCodelist2");
                                    discountSTData.ProductSTCodelist3 = data.GetIntValue("ProductSTCodelist3");
                                    discountSTData.ProductSTCodelist4 = data.GetIntValue("ProductSTCodelist4");
                                    discountSTData.ProductSTCodelist5 = data.GetIntValue("ProductSTCodelist5");
                                    discountSTData.ProductSTCodelist6 = data.GetIntValue("ProductSTCodelist6");
                                    discountSTData.ProductSTCodelist7 = data.GetIntValue("ProductSTCodelist7");
                                    discountSTData.ProductSTCodelist8 = data.GetIntValue("ProductSTCodelist8");
                                    discountSTData.ProductSTCodelist9 = data.GetIntValue("ProductSTCodelist9");
                                    discountSTData.ProductSTCodelist10 = data.GetIntValue("ProductSTCodelist10");
                                    discountSTData.ProductSTCodelist11 = data.GetIntValue("ProductSTCodelist11");
                                    discountSTData.ProductSTCodelist12 = data.GetIntValue("ProductSTCodelist12");
                                    discount.SalesTeamData.Add(discountSTData);
                                }
                            }
                        }
                    }
                }
            }

            // Runs even when the main discount row was missing. The order type and sales team are
            // the same ones passed to the discount queries.
            using (DbDataReader reader = DatabaseContext.Current.Database.ExecuteQuery(ProdDiscountRowTypeStatement,
                    true,
                    new DbIntParameter("@discountId", discount.DiscountInternalId),
                    new DbIntParameter("@StID", salesTeamInternalId),
                    new DbIntParameter("@OrdType", orderTypeId),
                    new DbStringParameter("@orderIntType", "Order", true)))
            {
                // Replaces any earlier list, so repeated calls on the same Discount do not pile up
                // entries.
                discount.DocumentItemTypeIds = new List<int>();
                foreach (DbDataReaderData data in reader)
                {
                    // A null row type becomes 0, and the Contains check keeps each value only
                    // once. For example, rows 2, 2, 5 produce the list 2, 5.
                    int documentRowType = data.GetIntValue("DocumentRowType") ?? 0;
                    if (!discount.DocumentItemTypeIds.Contains(documentRowType))
                    {
                        discount.DocumentItemTypeIds.Add(documentRowType);
                    }
                }
            }
        }

        #endregion
    }
}
