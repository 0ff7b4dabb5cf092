/*
 * Builds and runs SQL that decides which products belong to a customer's monitoring answer, and
 * counts them. GetMonitoringInitProductType picks one of nine product sources from the definition:
 * digital merchandising scene types, a product group, a campaign or a hierarchy node, each
 * optionally narrowed to listed products, or plain listed products. Private builders assemble each
 * query by replacing macro placeholders in text fragments and append their named parameters to a
 * list the caller owns. Each builder has two forms. One returns rows keyed by a Guid for the
 * answer's working data; the other returns one distinct ProductId column, which the count methods
 * wrap in a union. Each of the nine source queries leaves out combo products and products
 * restricted for the monitoring and customer.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.Repository
{
   /// <summary>
   /// Holds no state apart from the optional answer. Every call builds new strings and parameter
   /// objects, so concurrent callers share only that answer reference and the database.
   /// </summary>
   internal class MonitoringProductRepository
   {
      /// <summary>
      /// Placeholder in each source fragment. It is replaced either by nothing or by
      /// JoinListedStatement, and string.Replace swaps every occurrence.
      /// </summary>
      private const string JoinMacro = "%JOINMACRO%";
      /// <summary>
      /// Placeholder for the product id column in SelectProductForInsertStatement. It appears three
      /// times: the selected column, the category subquery and the brand subquery. A single Replace
      /// call therefore fills all three with the same column.
      /// </summary>
      private const string ProductIdMacro = "%PRODUCTMACRO%";
      /// <summary>
      /// Placeholder inside JoinListedStatement for the column that ListedProducts.ProductId must
      /// equal. For example, it becomes ProdGroup.PRD_ID for group sources and MarkActRow.PRD_ID
      /// for campaign sources.
      /// </summary>
      private const string JoinListedProductIdMacro = "%LISTEDPRODUCTIDMACRO%";
      /// <summary>
      /// Placeholder in both count templates. A source's single-column ProductId select is inlined
      /// here as the first member of the union.
      /// </summary>
      private const string SelectProductCountMacro = "%SELECTPRODUCTCOUNTMACRO%";

      //AddListedProductsJoinTemplate
      private const string JoinListedStatement = @"
         join ListedProducts
           on ListedProducts.CustomerId = @customerId
          and ListedProducts.SalesTeamId = @salesTeamId
          and ListedProducts.ProductId = " + JoinListedProductIdMacro + " ";

      //GetDigitalMerchandisingProductsForList
      private const string SelectDigitalMerchandisingProductForListProductStatement = @"
         select distinct SceneTypeProductList.PRD_ID as ProductId";

      //GetDigitalMerchandisingProductsTmpMonitoringRows
      private const string SelectDigitalMerchandisingProductTmpMonitoringRowsStatement = @"
           from MonitoringDefSceneTypes 
                join SceneType 
                  on SceneType.SCT_ID = MonitoringDefSceneTypes.SCT_ID
                join SceneTypeProductList
                  on SceneTypeProductList.SCT_ID = SceneType.SCT_ID 
                join Product
                  on Product.PRD_ID = SceneTypeProductList.PRD_ID 
                  
         and Product.PRD_ComboProduct = 0
                left outer join CusGroup as CusGroup 
                  on CusGroup.GRP_ID = SceneType.GRP_IDCus 
                 and CusGroup.CUS_ID = @customerId
                left outer join CustomerST as CustomerSTHQ
                  on CustomerSTHQ.CUS_ID = SceneType.SCT_CustomerHQ
                 and CustomerSTHQ.ST_ID = @salesTeamId
                left outer join CustomerST as HQChildCustomerST
                  on HQChildCustomerST.CST_IDPath like CustomerSTHQ.CST_IDPath || '%'
                 and HQChildCustomerST.CUS_ID = @customerId
                 and HQChildCustomerST.ST_ID = @salesTeamId
                left outer join SceneTypeCustomerList
                  on SceneTypeCustomerList.SCT_ID = MonitoringDefSceneTypes.SCT_ID
                 and SceneTypeCustomerList.CUS_ID = @customerId
                  " + JoinMacro + @"
                left outer join MonitoringRestrictedProduct
                  on MonitoringRestrictedProduct.MTD_ID = @mtdId
                 and MonitoringRestrictedProduct.CUS_ID = @customerId
                 and MonitoringRestrictedProduct.PRD_ID = SceneTypeProductList.PRD_ID
                 and MonitoringRestrictedProduct.MTA_ID is not @answerId
          where MonitoringDefSceneTypes.MTD_ID = @mtdId
            and ((SceneType.SCT_CustomerHQ is null)
                 or
                 (HQChildCustomerST.CUS_ID is not null)) 
            and ((SceneType.GRP_IDCus is null) 
                 or 
                 (CusGroup.CUS_ID is not null))
            and ((not exists(select 1
                               from SceneTypeCustomerList 
                              where SceneTypeCustomerList.SCT_ID = MonitoringDefSceneTypes.SCT_ID)) 
                 or 
                 (SceneTypeCustomerList.CUS_ID is not null))
            and MonitoringRestrictedProduct.PRD_ID is null";

      //GetProductGroupProductsForList
      private const string SelectProductGroupProductForListProductStatement = @"
         select distinct ProdGroup.PRD_ID as ProductId";

      private const string SelectProductForInsertStatement = @"
         select distinct @guId,
                " + ProductIdMacro + @",
                @initPrd,
                @productList,
                (select MonitoringProdCat.PRC_IDPath
                                    from Product
                                      join ProdCat as MonitoringProdCat
                                        on MonitoringProdCat.PRC_ID = Product.PRC_ID
                                   where Product.PRD_ID = " + ProductIdMacro + @"),
                (select Brand.HIN_IDPath
                                    from Hierarchy
                                         join Prod2Hierarchy as ProductBrand
                                            on Hierarchy.HIE_ID = ProductBrand.HIE_ID
                                           and (ProductBrand.P2H_VALIDFROM is Null or date(ProductBrand.P2H_VALIDFROM) <= date(@currentDateTimeBrand)) 
                                           and (ProductBrand.P2H_VALIDTILL is Null or date(ProductBrand.P2H_VALIDTILL) >= date(@currentDateTimeBrand))
                                         join HierarchyNode as Brand
                                            on Brand.HIN_ID = ProductBrand.HIN_ID
                                               and Brand.HIE_ID = ProductBrand.HIE_ID
                                   where ProductBrand.PRD_ID = " + ProductIdMacro + @"
                                     and Hierarchy.HIE_IntType = @brandHierarchyType)";

      //GetProductGroupProductsTmpMonitoringRows
      private const string SelectProductGroupProductTmpMonitoringRowsStatement = @"
           from ProdGroup 
            " + JoinMacro + @"
                join Product
                  on Product.PRD_ID = ProdGroup.PRD_ID
                  
         and Product.PRD_ComboProduct = 0
                left outer join MonitoringRestrictedProduct
                  on MonitoringRestrictedProduct.MTD_ID = @mtdId
                 and MonitoringRestrictedProduct.CUS_ID = @customerId
                 and MonitoringRestrictedProduct.PRD_ID = ProdGroup.PRD_ID
                 and MonitoringRestrictedProduct.MTA_ID is not @answerId
                join GroupDefinition
                  on GroupDefinition.GRP_ID = ProdGroup.GRP_ID
          where ProdGroup.GRP_ID = @grpId
            and MonitoringRestrictedProduct.PRD_ID is null
             and Coalesce(date(GroupDefinition.GRP_From), date(@groupCurrentDateTime)) <= date(@groupCurrentDateTime) 
             and Coalesce(date(GroupDefinition.GRP_Till), date(@groupCurrentDateTime)) >= date(@groupCurrentDateTime)";

      //GetCampaignProductsForList
      private const string SelectCampaignProductForListProductStatement = @"
         select distinct MarkActRow.PRD_ID as ProductId";

      //GetCampaignProductsTmpMonitoringRows
      private const string SelectCampaignProductTmpMonitoringRowsStatement = @"
           from MarkActRow
            " + JoinMacro + @"
                join Product
                  on Product.PRD_ID = MarkActRow.PRD_ID
                  
         and Product.PRD_ComboProduct = 0
                left outer join MonitoringRestrictedProduct
                  on MonitoringRestrictedProduct.MTD_ID = @mtdId
                 and MonitoringRestrictedProduct.CUS_ID = @customerId
                 and MonitoringRestrictedProduct.PRD_ID = MarkActRow.PRD_ID
                 and MonitoringRestrictedProduct.MTA_ID is not @answerId
          where MarkActRow.MA_ID = @maId
            and MonitoringRestrictedProduct.PRD_ID is null";

      //GetListedProductsForList
      private const string SelectListedProductForListProductStatement = @"
         select distinct ListedProducts.ProductId as ProductId";

      //GetListedProductsTmpMonitoringRows
      private const string SelectListedProductTmpMonitoringRowsStatement = @"
           from ListedProducts " + JoinMacro + @"
                join Product
                  on Product.PRD_ID = ListedProducts.ProductId
                  
         and Product.PRD_ComboProduct = 0
                left outer join MonitoringRestrictedProduct
                  on MonitoringRestrictedProduct.MTD_ID = @mtdId
                 and MonitoringRestrictedProduct.CUS_ID = @customerId
                 and MonitoringRestrictedProduct.PRD_ID = ListedProducts.ProductId
                 and MonitoringRestrictedProduct.MTA_ID is not @answerId
          where ListedProducts.CustomerId = @customerId
            and ListedProducts.SalesTeamId = @salesTeamId
            and MonitoringRestrictedProduct.PRD_ID is null";

      //GetAddedProductsTmpMonitoringRows
      private const string SelectAddedProductTmpMonitoringRowsStatement = @"
           from MonitoringExtendedProductList
                join Product
                  on Product.PRD_ID = MonitoringExtendedProductList.PRD_ID
                  
         and Product.PRD_ComboProduct = 0
          where MonitoringExtendedProductList.MTD_ID = @mtdId
            and MonitoringExtendedProductList.CUS_ID = @customerId
            and MonitoringExtendedProductList.MTA_ID is not @answerId
            and not exists (select 1 
                              from TemporaryMonitoringAnswerRows as ExistsTemporaryMonitoringAnswerRows
                             where ExistsTemporaryMonitoringAnswerRows.GuID = @guId
                               and ExistsTemporaryMonitoringAnswerRows.ProductID = MonitoringExtendedProductList.PRD_ID)
            and not exists (select 1
                             from TemporaryMonitoringAvailableProducts
                            where TemporaryMonitoringAvailableProducts.GuID = @guId
                              and TemporaryMonitoringAvailableProducts.ProductID = MonitoringExtendedProductList.PRD_ID)";

      //GetHistoricalMonitoredProductsCount
      private const string HistoricalMonitoredProductsCountStatement = @"
         select Count(distinct MonitoringAnsRow.PRD_ID) as CountProduct
           from MonitoringAnsRow
          where MonitoringAnsRow.MTA_ID = @mtaId";

      //GetEditableMonitoredProductsCount
      private const string EditableMonitoredProductsCountStatement = @"
         select count(distinct TemporaryMonitoringAnswerRows.ProductID) as CountProduct
           from TemporaryMonitoringAnswerRows
          where TemporaryMonitoringAnswerRows.GuID = @guId
            and (   TemporaryMonitoringAnswerRows.Answer is not null
                 or TemporaryMonitoringAnswerRows.AutomaticAnswer is not null)";

      //GetEditableMonitoringProductsCount
      private const string EditableMonitoringProductsCountStatement = @"
         select count(distinct TemporaryMonitoringAvailableProducts.ProductID) as CountProduct
           from TemporaryMonitoringAvailableProducts
          where TemporaryMonitoringAvailableProducts.GuID = @guId";

      //GetMonitoringProductsCount
      private const string SelectMonitoringProductsCountStatement = @"
         select count(distinct ProductId) 
           from (" + SelectProductCountMacro + @" 
                 union 
                 select distinct MonitoringAnsRow.PRD_ID as ProductId
                   from MonitoringAnsRow
                  where MonitoringAnsRow.MTA_ID = @productCountMtaInternalId
                 union
                 select distinct MonitoringExtendedProductList.PRD_ID as ProductId
                   from MonitoringExtendedProductList
                  where MonitoringExtendedProductList.MTD_ID = @mtdIdExtended
                    and MonitoringExtendedProductList.CUS_ID = @customerIdExtended
                    and MonitoringExtendedProductList.MTA_ID is not @answerIdExtended
                )";

      //GetMonitoringProductsCount
      private const string SelectMonitoringProductsCount2Statement = @"
         select count(distinct ProductId) 
           from (" + SelectProductCountMacro + @" 
                 union
                 select distinct MonitoringExtendedProductList.PRD_ID as ProductId
                   from MonitoringExtendedProductList
                  where MonitoringExtendedProductList.MTD_ID = @mtdIdExtended
                    and MonitoringExtendedProductList.CUS_ID = @customerIdExtended
                )";

      //GetPowerProductsForList
      private const string SelectPowerProductForListProductStatement = @"
         select distinct Prod2Hierarchy.PRD_ID as ProductId";

      //GetPowerProductsTmpMonitoringRows
      private const string SelectPowerProductTmpMonitoringRowsStatement = @"
           from HierarchyNode
           join Hierarchy 
             on Hierarchy.HIE_ID = HierarchyNode.HIE_ID
            and Hierarchy.HIE_INTTYPE = @initType
left outer join Cus2Hierarchy
             on HierarchyNode.HIE_ID = Cus2Hierarchy.HIE_ID
            and HierarchyNode.HIN_ID = Cus2Hierarchy.HIN_ID
            and (   Cus2Hierarchy.C2H_VALIDFROM is NULL
                 or date(Cus2Hierarchy.C2H_VALIDFROM) <= date(@currentDateTime)
                )
            and (   Cus2Hierarchy.C2H_VALIDTILL is NULL
                 or date(Cus2Hierarchy.C2H_VALIDTILL) >= date(@currentDateTime)
                )
            and Cus2Hierarchy.CUS_ID = @customerId
left outer join CustomerST as CustomerHQST
             on HierarchyNode.HIN_CustomerHQ = CustomerHQST.CUS_ID    
            and CustomerHQST.ST_ID = Hierarchy.ST_ID
left outer join CustomerST
             on    CustomerST.CUS_ID = @customerId
            and CustomerST.CST_IDPath like CustomerHQST.CST_IDPath || '%'
            and CustomerST.ST_ID = Hierarchy.ST_ID
           join Prod2Hierarchy
             on HierarchyNode.HIE_ID = Prod2Hierarchy.HIE_ID
            and HierarchyNode.HIN_ID = Prod2Hierarchy.HIN_ID
            and (   Prod2Hierarchy.P2H_ValidFrom is NULL
                or date(Prod2Hierarchy.P2H_ValidFrom) <= date(@currentDateTime)
                )
            and (   Prod2Hierarchy.P2H_ValidTill is NULL
                or date(Prod2Hierarchy.P2H_ValidTill) >= date(@currentDateTime)
                )
			" + JoinMacro + @"
                join Product
                  on Product.PRD_ID = Prod2Hierarchy.PRD_ID
                  
         and Product.PRD_ComboProduct = 0
                left outer join MonitoringRestrictedProduct
                  on MonitoringRestrictedProduct.MTD_ID = @mtdId
                 and MonitoringRestrictedProduct.CUS_ID = @customerId
                 and MonitoringRestrictedProduct.PRD_ID = Prod2Hierarchy.PRD_ID
                 and MonitoringRestrictedProduct.MTA_ID is not @answerId
          where (   (HierarchyNode.HIN_CustomerHQ is not null and CustomerST.CUS_ID is not null)
                or (HierarchyNode.HIN_CustomerHQ is null and Cus2Hierarchy.CUS_ID is not null)
                ) 
            and (   HierarchyNode.HIN_ValidFrom is NULL
                or date(HierarchyNode.HIN_ValidFrom) <= date(@currentDateTime)
                )
            and (   HierarchyNode.HIN_ValidTill is NULL
                or date(HierarchyNode.HIN_ValidTill) >= date(@currentDateTime)
                )
            and MonitoringRestrictedProduct.PRD_ID is null
            and HierarchyNode.HIE_ID = @hieId
            and HierarchyNode.HIN_IDPath like (select HierarchyNode2.HIN_IDPath 
			                                        from HierarchyNode as HierarchyNode2
												            where HierarchyNode2.HIE_ID = @hieId
												              and HierarchyNode2.HIN_ID = @hinId) || '%'";

      /// <summary>
      /// Set only by the second constructor. When it is present, the listed builders call its
      /// SetListedProductsForMonitorings(false) instead of ListedProducts.InsertListedProducts.
      /// </summary>
      private IMonitoringAnswerInternal _monitoringAnswerInternal;

      /// <summary>
      /// Leaves the answer null, so every listed source goes through
      /// ListedProducts.InsertListedProducts with the customer and sales team ids passed to the
      /// builder.
      /// </summary>
      internal MonitoringProductRepository()
      {
      }

      /// <summary>
      /// No null check is made. Passing null behaves exactly like the parameterless constructor,
      /// because each builder tests the field at call time.
      /// </summary>
      internal MonitoringProductRepository(IMonitoringAnswerInternal monitoringAnswerInternal)
      {
         _monitoringAnswerInternal = monitoringAnswerInternal;
      }

      /// <summary>
      /// Counts distinct products in an editable answer that already carry an answer value.
      /// </summary>
      internal int GetMonitoredProductsCount(EditableMonitoringAnswer editableMonitoringAnswer)
      {
         // Stays 0 when the products are not loaded and the answer has never been saved.
         int monitoredProductsCount = 0;

         // Once the answer's products are loaded, the working rows keyed by
         // TemporaryAnswerInternalId are what gets counted. Only rows with a manual Answer or an
         // AutomaticAnswer qualify, so a product appearing in two answered rows still counts once.
         if (editableMonitoringAnswer.MonitoringProducts.IsLoaded)
         {
            monitoredProductsCount = DatabaseContext.Current.Database.ExecuteScalar<int>(EditableMonitoredProductsCountStatement, true, new DbGuidParameter("@guId", editableMonitoringAnswer.TemporaryAnswerInternalId));
         }
         else
         {
            // Without loaded rows, the stored answer rows are the only source. An answer without a
            // MonitoringAnswerInternalId has none, so the method returns 0 without querying.
            if (editableMonitoringAnswer.MonitoringAnswerInternalId != null)
            {
               // Counts every distinct product in MonitoringAnsRow for the stored answer, with no
               // test on the answer values themselves.
               monitoredProductsCount = DatabaseContext.Current.Database.ExecuteScalar<int>(HistoricalMonitoredProductsCountStatement, true, new DbIntParameter("@mtaId", editableMonitoringAnswer.MonitoringAnswerInternalId));
            }
         }

         return monitoredProductsCount;
      }

      /// <summary>
      /// Counts the distinct products an editable answer offers, whether or not they have been
      /// answered yet.
      /// </summary>
      internal int GetMonitoringProductsCount(EditableMonitoringAnswer editableMonitoringAnswer)
      {
         int monitoringProductsCount = 0;

         // With loaded products, the count is simply the distinct products in
         // TemporaryMonitoringAvailableProducts under the answer's Guid.
         if (editableMonitoringAnswer.MonitoringProducts.IsLoaded)
         {
            monitoringProductsCount = DatabaseContext.Current.Database.ExecuteScalar<int>(EditableMonitoringProductsCountStatement, true, new DbGuidParameter("@guId", editableMonitoringAnswer.TemporaryAnswerInternalId));
         }
         else
         {
            string selectMonitoringProductsCountStatement = null;
            // Collects the source builder's parameters first; the count-specific ones are appended
            // after the switch.
            List<DbParameter> parameters = new List<DbParameter>();
            // Rebuilds the product set from the definition. The group, campaign and hierarchy ids
            // come from the same definition whose non-null ids made GetMonitoringInitProductType
            // choose that case, so GetValueOrDefault does not fall back to 0 in these branches.
            switch (GetMonitoringInitProductType(editableMonitoringAnswer.MonitoringDefinition))
            {
               case MonitoringInitProductType.DigitalMerchandisingProducts:
                  selectMonitoringProductsCountStatement = GetDigitalMerchandisingProducts(editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, editableMonitoringAnswer.Customer.CustomerInternalId, editableMonitoringAnswer.MonitoringDefinition.SalesTeamInternalId, parameters);
                  break;
               case MonitoringInitProductType.GroupProducts:
                  selectMonitoringProductsCountStatement = GetProductGroupProducts(editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, editableMonitoringAnswer.MonitoringDefinition.ProductGroupId.GetValueOrDefault(), editableMonitoringAnswer.Customer.CustomerInternalId, parameters);
                  break;
               case MonitoringInitProductType.CampaignProducts:
                  selectMonitoringProductsCountStatement = GetCampaignProducts(editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, editableMonitoringAnswer.MonitoringDefinition.CampaignId.GetValueOrDefault(), editableMonitoringAnswer.Customer.CustomerInternalId, parameters);
                  break;
               case MonitoringInitProductType.DigitalMerchandisingListedProducts:
                  selectMonitoringProductsCountStatement = GetListedProductDigitalMerchandisingProducts(editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, editableMonitoringAnswer.Customer.CustomerInternalId, editableMonitoringAnswer.MonitoringDefinition.SalesTeamInternalId, parameters);
                  break;
               case MonitoringInitProductType.GroupListedProducts:
                  selectMonitoringProductsCountStatement = GetListedProductGroupProducts(editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, editableMonitoringAnswer.Customer.CustomerInternalId, editableMonitoringAnswer.MonitoringDefinition.SalesTeamInternalId, editableMonitoringAnswer.MonitoringDefinition.ProductGroupId.GetValueOrDefault(), parameters);
                  break;
               case MonitoringInitProductType.CampaignListedProducts:
                  selectMonitoringProductsCountStatement = GetListedCampaignProducts(editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, editableMonitoringAnswer.Customer.CustomerInternalId, editableMonitoringAnswer.MonitoringDefinition.SalesTeamInternalId, editableMonitoringAnswer.MonitoringDefinition.CampaignId.GetValueOrDefault(), parameters);
                  break;
               case MonitoringInitProductType.PowerListedProducts:
                  selectMonitoringProductsCountStatement = GetPowerListedProducts(editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, editableMonitoringAnswer.Customer.CustomerInternalId, editableMonitoringAnswer.MonitoringDefinition.SalesTeamInternalId, editableMonitoringAnswer.MonitoringDefinition.HierarchyId.GetValueOrDefault(),
                     editableMonitoringAnswer.MonitoringDefinition.HierarchyNodeId.GetValueOrDefault(), parameters);
                  break;
               case MonitoringInitProductType.PowerProducts:
                  selectMonitoringProductsCountStatement = GetPowerProducts(editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, editableMonitoringAnswer.Customer.CustomerInternalId, editableMonitoringAnswer.MonitoringDefinition.HierarchyId.GetValueOrDefault(),
                     editableMonitoringAnswer.MonitoringDefinition.HierarchyNodeId.GetValueOrDefault(), parameters);
                  break;
               case MonitoringInitProductType.ListedProducts:
                  selectMonitoringProductsCountStatement = GetListedProducts(editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, editableMonitoringAnswer.Customer.CustomerInternalId, editableMonitoringAnswer.MonitoringDefinition.SalesTeamInternalId, parameters);
                  break;
            }
            // Guards the wrapping and the execution: when no source text was produced, the method
            // returns the initial 0.
            if (selectMonitoringProductsCountStatement != null)
            {
               // Inlines the source select as the first union member. The union removes duplicates
               // across members, and count(distinct) counts each product once. Example: source
               // {10, 11}, saved answer rows {11, 12} and extended list {12} give 3.
               selectMonitoringProductsCountStatement = SelectMonitoringProductsCountStatement.Replace(SelectProductCountMacro, selectMonitoringProductsCountStatement);
               // Read by the restriction join inside the source fragment. The join uses `is not`,
               // which treats two nulls as equal, so a restriction row hides a product only when
               // its MTA_ID differs from this answer. With a null id, restriction rows whose
               // MTA_ID is null are ignored as well.
               parameters.Add(new DbIntParameter("@answerId", editableMonitoringAnswer.MonitoringAnswerInternalId));
               // The Extended names feed the MonitoringExtendedProductList member.
               // @productCountMtaInternalId feeds the MonitoringAnsRow member. Their values repeat
               // those of the source parameters, but the names keep each parameter unique within
               // one list.
               parameters.Add(new DbIntParameter("@customerIdExtended", editableMonitoringAnswer.Customer.CustomerInternalId));
               parameters.Add(new DbIntParameter("@mtdIdExtended", editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId));
               parameters.Add(new DbIntParameter("@answerIdExtended", editableMonitoringAnswer.MonitoringAnswerInternalId));
               parameters.Add(new DbIntParameter("@productCountMtaInternalId", editableMonitoringAnswer.MonitoringAnswerInternalId));               
               // One round trip returns the whole count. The union runs entirely in the database,
               // so no product ids are materialised here.
               monitoringProductsCount = DatabaseContext.Current.Database.ExecuteScalar<int>(selectMonitoringProductsCountStatement, true, parameters.ToArray());
            }

            return monitoringProductsCount;
         }

         return monitoringProductsCount;
      }

      /// <summary>
      /// Unlike the editable overload, there is no loaded or unsaved branching: this counts the
      /// distinct MonitoringAnsRow products for the answer id as given.
      /// </summary>
      internal int GetMonitoredProductsCount(HistoricalMonitoringAnswer historicalMonitoringAnswer)
      {
         return DatabaseContext.Current.Database.ExecuteScalar<int>(HistoricalMonitoredProductsCountStatement, true, new DbIntParameter("@mtaId", historicalMonitoringAnswer.MonitoringAnswerInternalId));

      }

      /// <summary>
      /// Counts the products a definition would offer its customer before any answer exists. It
      /// unions the source select with the extended list but has no saved-answer member.
      /// </summary>
      internal int GetMonitoringProductsCount(MonitoringDefinition monitoringDefinition)
      {
         int monitoringProductsCount = 0;

         // Stays null only if the switch below matches nothing, in which case 0 is returned.
         string selectMonitoringProductsCountStatement = null;
         List<DbParameter> parameters = new List<DbParameter>();
         // Same dispatch as the editable overload, but the customer comes from the definition's
         // own Customer and the sales team from the definition.
         MonitoringInitProductType monitoringInitProductType = GetMonitoringInitProductType(monitoringDefinition);
         switch (monitoringInitProductType)
         {
            case MonitoringInitProductType.DigitalMerchandisingProducts:
               selectMonitoringProductsCountStatement = GetDigitalMerchandisingProducts(monitoringDefinition.MonitoringDefinitionInternalId, monitoringDefinition.Customer.CustomerInternalId, monitoringDefinition.SalesTeamInternalId, parameters);
               break;
            case MonitoringInitProductType.GroupProducts:
               selectMonitoringProductsCountStatement = GetProductGroupProducts(monitoringDefinition.MonitoringDefinitionInternalId, monitoringDefinition.ProductGroupId.GetValueOrDefault(), monitoringDefinition.Customer.CustomerInternalId, parameters);
               break;
            case MonitoringInitProductType.CampaignProducts:
               selectMonitoringProductsCountStatement = GetCampaignProducts(monitoringDefinition.MonitoringDefinitionInternalId, monitoringDefinition.CampaignId.GetValueOrDefault(), monitoringDefinition.Customer.CustomerInternalId, parameters);
               break;
            case MonitoringInitProductType.DigitalMerchandisingListedProducts:
               selectMonitoringProductsCountStatement = GetListedProductDigitalMerchandisingProducts(monitoringDefinition.MonitoringDefinitionInternalId, monitoringDefinition.Customer.CustomerInternalId, monitoringDefinition.SalesTeamInternalId, parameters);
               break;
            case MonitoringInitProductType.GroupListedProducts:
               selectMonitoringProductsCountStatement = GetListedProductGroupProducts(monitoringDefinition.MonitoringDefinitionInternalId, monitoringDefinition.Customer.CustomerInternalId, monitoringDefinition.SalesTeamInternalId, monitoringDefinition.ProductGroupId.GetValueOrDefault(), parameters);
               break;
            case MonitoringInitProductType.CampaignListedProducts:
               selectMonitoringProductsCountStatement = GetListedCampaignProducts(monitoringDefinition.MonitoringDefinitionInternalId, monitoringDefinition.Customer.CustomerInternalId, monitoringDefinition.SalesTeamInternalId, monitoringDefinition.CampaignId.GetValueOrDefault(), parameters);
               break;
            case MonitoringInitProductType.PowerListedProducts:
               selectMonitoringProductsCountStatement = GetPowerListedProducts(monitoringDefinition.MonitoringDefinitionInternalId, monitoringDefinition.Customer.CustomerInternalId, monitoringDefinition.SalesTeamInternalId,
                  monitoringDefinition.HierarchyId.GetValueOrDefault(), monitoringDefinition.HierarchyNodeId.GetValueOrDefault(), parameters);
               break;
            case MonitoringInitProductType.PowerProducts:
               selectMonitoringProductsCountStatement = GetPowerProducts(monitoringDefinition.MonitoringDefinitionInternalId, monitoringDefinition.Customer.CustomerInternalId, monitoringDefinition.HierarchyId.GetValueOrDefault(),
                  monitoringDefinition.HierarchyNodeId.GetValueOrDefault(), parameters);
               break;
            case MonitoringInitProductType.ListedProducts:
               selectMonitoringProductsCountStatement = GetListedProducts(monitoringDefinition.MonitoringDefinitionInternalId, monitoringDefinition.Customer.CustomerInternalId, monitoringDefinition.SalesTeamInternalId, parameters);
               break;
         }
         // Mirrors the editable path. Only the template differs and there is no answer id to bind
         // beyond null.
         if (selectMonitoringProductsCountStatement != null)
         {
            // Count2 unions the source with every MonitoringExtendedProductList row for this
            // definition and customer, whatever that row's MTA_ID is.
            selectMonitoringProductsCountStatement = SelectMonitoringProductsCount2Statement.Replace(SelectProductCountMacro, selectMonitoringProductsCountStatement);
            // With a null id, restriction rows that carry any MTA_ID still hide their product in
            // the source member, as explained for the editable count.
            parameters.Add(new DbIntParameter("@answerId", null));
            parameters.Add(new DbIntParameter("mtdIdExtended", monitoringDefinition.MonitoringDefinitionInternalId));
            parameters.Add(new DbIntParameter("customerIdExtended", monitoringDefinition.Customer.CustomerInternalId));
            monitoringProductsCount = DatabaseContext.Current.Database.ExecuteScalar<int>(selectMonitoringProductsCountStatement, true, parameters.ToArray());
         }

         return monitoringProductsCount;
      }

      internal string GetSelectInitProductsForInsertStatement(IMonitoringAnswerInternal monitoringAnswer, List<DbParameter> parameters)
      {
         string selectProductStatement = null;

         // Sales team, group and campaign ids come from the answer itself, while the hierarchy ids
         // come from its definition. A null group or campaign id on the answer is passed as 0.
         switch (GetMonitoringInitProductType(monitoringAnswer.MonitoringDefinition))
         {
            case MonitoringInitProductType.DigitalMerchandisingProducts:
               selectProductStatement = GetDigitalMerchandisingProducts(monitoringAnswer.TemporaryAnswerInternalId, monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, monitoringAnswer.Customer.CustomerInternalId, monitoringAnswer.MonitoringSalesTeamId, parameters);
               break;
            case MonitoringInitProductType.GroupProducts:
               selectProductStatement = GetProductGroupProducts(monitoringAnswer.TemporaryAnswerInternalId, monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, monitoringAnswer.Customer.CustomerInternalId, monitoringAnswer.ProductGroupId.GetValueOrDefault(), parameters);
               break;
            case MonitoringInitProductType.CampaignProducts:
               selectProductStatement = GetCampaignProducts(monitoringAnswer.TemporaryAnswerInternalId, monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, monitoringAnswer.Customer.CustomerInternalId, monitoringAnswer.CampaignId.GetValueOrDefault(), parameters);
               break;
            case MonitoringInitProductType.DigitalMerchandisingListedProducts:
               selectProductStatement = GetListedProductDigitalMerchandisingProducts(monitoringAnswer.TemporaryAnswerInternalId, monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, monitoringAnswer.Customer.CustomerInternalId, monitoringAnswer.MonitoringSalesTeamId, parameters);
               break;
            case MonitoringInitProductType.GroupListedProducts:
               selectProductStatement = GetListedProductGroupProducts(monitoringAnswer.TemporaryAnswerInternalId, monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, monitoringAnswer.Customer.CustomerInternalId, monitoringAnswer.MonitoringSalesTeamId, monitoringAnswer.ProductGroupId.GetValueOrDefault(), parameters);
               break;
            case MonitoringInitProductType.CampaignListedProducts:
               selectProductStatement = GetListedCampaignProducts(monitoringAnswer.TemporaryAnswerInternalId, monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, monitoringAnswer.Customer.CustomerInternalId, monitoringAnswer.MonitoringSalesTeamId, monitoringAnswer.CampaignId.GetValueOrDefault(), parameters);
               break;
            case MonitoringInitProductType.PowerListedProducts:
               selectProductStatement = GetPowerListedProducts(monitoringAnswer.TemporaryAnswerInternalId, monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, monitoringAnswer.Customer.CustomerInternalId, monitoringAnswer.MonitoringSalesTeamId, monitoringAnswer.MonitoringDefinition.HierarchyId.GetValueOrDefault(),
                  monitoringAnswer.MonitoringDefinition.HierarchyNodeId.GetValueOrDefault(), parameters);
               break;
            case MonitoringInitProductType.PowerProducts:
               selectProductStatement = GetPowerProducts(monitoringAnswer.TemporaryAnswerInternalId, monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, monitoringAnswer.Customer.CustomerInternalId, 
                  monitoringAnswer.MonitoringDefinition.HierarchyId.GetValueOrDefault(), monitoringAnswer.MonitoringDefinition.HierarchyNodeId.GetValueOrDefault(), parameters);
               break;
            case MonitoringInitProductType.ListedProducts:
               selectProductStatement = GetListedProducts(monitoringAnswer.TemporaryAnswerInternalId, monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, monitoringAnswer.Customer.CustomerInternalId, monitoringAnswer.MonitoringSalesTeamId, parameters);
               break;
         }

         // Added after the switch because no Guid builder adds them. The brand pair serves the
         // SelectProductForInsertStatement head, and @answerId serves the restriction join that
         // each of the nine sources has.
         parameters.Add(new DbIntParameter("@brandHierarchyType", ProductBrand.IntType));
         parameters.Add(new DbDateParameter("@currentDateTimeBrand", CurrentDateTime.Instance.Get()));
         parameters.Add(new DbIntParameter("@answerId", monitoringAnswer.MonitoringAnswerInternalId));

         return selectProductStatement;
      }

      internal string GetSelectAddedProductsForInsertStatement(IMonitoringAnswerInternal monitoringAnswer, List<DbParameter> parameters)
      {
         string selectProductStatement = GetAddedProduct(monitoringAnswer.TemporaryAnswerInternalId, monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, monitoringAnswer.Customer.CustomerInternalId, monitoringAnswer.MonitoringAnswerInternalId, parameters);

         parameters.Add(new DbIntParameter("@brandHierarchyType", ProductBrand.IntType));
         parameters.Add(new DbDateParameter("@currentDateTimeBrand", CurrentDateTime.Instance.Get()));

         return selectProductStatement;
      }

      /// <summary>
      /// Chooses the source by precedence: digital merchandising, then a product group, then a
      /// campaign, then a hierarchy (which needs both hierarchy and node id), and otherwise plain
      /// listed products. In the first four, the InitiateListedProducts flag selects the listed
      /// variant. Example: a definition with IsDigitalMerchandising true and a ProductGroupId set
      /// yields a digital merchandising type, and its group id is not used.
      /// </summary>
      internal MonitoringInitProductType GetMonitoringInitProductType(MonitoringDefinition monitoringDefinition)
      {
         // Starting value, also returned when none of the four source ids applies.
         MonitoringInitProductType result = MonitoringInitProductType.ListedProducts;

         //A monitoring initialization can performed in more than one way and the way is defined by the set definition and the flags
         if (monitoringDefinition.IsDigitalMerchandising)
         {
            //It has an active definition for Digital Merchandising.
            if (monitoringDefinition.Flags.IsSet(EditableMonitoringAnswer.InitiateListedProducts))
            {
               //The initialization should create list of products according to product sales ranking list where the hq and the depositary have a link.
               result = MonitoringInitProductType.DigitalMerchandisingListedProducts;
            }
            else
            {
               //The initialization should create list of all products being in a product group the hq need to monitor sales results
               result = MonitoringInitProductType.DigitalMerchandisingProducts;
            }
         }
         else if (monitoringDefinition.ProductGroupId != null)
         {
            //It has an active definition for a product group.
            if (monitoringDefinition.Flags.IsSet(EditableMonitoringAnswer.InitiateListedProducts))
            {
               //The initialization should create list of products according to product sales ranking list where the hq and the depositary have a link.
               result = MonitoringInitProductType.GroupListedProducts;
            }
            else
            {
               //The initialization should create list of all products being in all product groups the hq need to monitor sales results
               result = MonitoringInitProductType.GroupProducts;
            }
         }
         else if (monitoringDefinition.CampaignId != null)
         {
            //It has an active definition box for action.
            if (monitoringDefinition.Flags.IsSet(EditableMonitoringAnswer.InitiateListedProducts))
            {
               //The initialization should create list of products according to product sales ranking list where the hq and the depositary have a link.
               result = MonitoringInitProductType.CampaignListedProducts;
            }
            else
            {
               //The initialization should create list of all products being in action the hq wants to promote
               result = MonitoringInitProductType.CampaignProducts;
            }
         }
         else if (monitoringDefinition.HierarchyId != null && monitoringDefinition.HierarchyNodeId != null)
         {
            //It has an active definition for Power.
            if (monitoringDefinition.Flags.IsSet(EditableMonitoringAnswer.InitiateListedProducts))
            {
               //The initialization should create list of products according to product sales ranking list where the hq and the depositary have a link.
               result = MonitoringInitProductType.PowerListedProducts;
            }
            else
            {
               //The initialization should create list of all products connected to hierarchy nodes the hq are interested in from start
               result = MonitoringInitProductType.PowerProducts;
            }
         }
         else
         {
            // The result is ListedProducts whether or not this flag is set, since that is also the
            // starting value.
            if (monitoringDefinition.Flags.IsSet(EditableMonitoringAnswer.InitiateListedProducts))
            {
               //The initialization should create list of products according to product sales ranking list where the hq and the depositary have a link.
               result = MonitoringInitProductType.ListedProducts;
            }
         }
         return result;
      }

      /// <summary>
      /// Shared by the added-products path only. It always produces the Guid-keyed form; there is
      /// no list-shaped counterpart.
      /// </summary>
      private string GetAddedProduct(Guid guId, int monitoringId, int customerId, int? monitoringAnswerId, List<DbParameter> parameters)
      {
         // Selects extended-list entries for the definition and customer. It skips entries whose
         // MTA_ID equals this answer (null-safe `is not`) and any product already present under
         // @guId in TemporaryMonitoringAnswerRows or TemporaryMonitoringAvailableProducts. A
         // product in either working table is therefore not selected again.
         string selectProductStatement = SelectAddedProductTmpMonitoringRowsStatement;

         parameters.Add(new DbGuidParameter("@guId", guId));
         // Binds @initPrd to false, whereas every Guid-keyed source builder binds true. The value
         // ends up in the third column of each row.
         parameters.Add(new DbBoolParamter("@initPrd", false));
         parameters.Add(new DbBoolParamter("@productList", true));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));
         parameters.Add(new DbIntParameter("@answerId", monitoringAnswerId));
         parameters.Add(new DbIntParameter("@customerId", customerId));

         // Only the product column differs between builders. Concatenating the head before the
         // fragment works because each fragment starts with a line break before its from clause.
         return SelectProductForInsertStatement.Replace(ProductIdMacro, "MonitoringExtendedProductList.PRD_ID") + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Tenant Products from assortments for initialisation of a monitoring.
      /// </summary>
      /// <returns>A SQL query statement</returns>
      private string GetDigitalMerchandisingProducts(Guid guId, int monitoringId, int customerId, int salesTeamId, List<DbParameter> parameters)
      {
         // Scene types linked to the definition supply products through SceneTypeProductList. A
         // scene type tied to an HQ customer counts only when this customer's CustomerST path in
         // the sales team starts with the HQ's path. One tied to a customer group counts only when
         // the customer is in that group. One with a customer list counts only when the customer
         // is on it.
         string selectProductStatement = SelectDigitalMerchandisingProductTmpMonitoringRowsStatement;

         //Product Group don't has any restricted place by an assortment.
         selectProductStatement = selectProductStatement.Replace(JoinMacro, string.Empty);

         // @salesTeamId is needed even without the listed join, because the HQ lookups in this
         // fragment filter CustomerST by sales team.
         parameters.Add(new DbGuidParameter("@guId", guId));
         parameters.Add(new DbBoolParamter("@initPrd", true));
         parameters.Add(new DbBoolParamter("@productList", true));
         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@salesTeamId", salesTeamId));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));

         // Uses SceneTypeProductList.PRD_ID as the product column, matching the column the
         // fragment's restriction join compares.
         return SelectProductForInsertStatement.Replace(ProductIdMacro, "SceneTypeProductList.PRD_ID") + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Tenant Products from assortment and the listed products for the tenant for initialisation of a monitoring.
      /// </summary>
      /// <returns>A SQL query statement</returns>
      private string GetListedProductDigitalMerchandisingProducts(Guid guId, int monitoringId, int customerId, int salesTeamId, List<DbParameter> parameters)
      {
         // Listed variants first trigger the listed-product step. They use the held answer's
         // SetListedProductsForMonitorings(false) when one was given, and otherwise
         // ListedProducts.InsertListedProducts for this customer and sales team. This happens
         // while the query is only being built, so it runs even if the caller never executes the
         // statement.
         if (_monitoringAnswerInternal != null)
         {
            //Initiate that new filter has to be done
            _monitoringAnswerInternal.SetListedProductsForMonitorings(false);
         }
         else
         {
            ListedProducts.InsertListedProducts(customerId, salesTeamId);
         }

         string selectProductStatement = SelectDigitalMerchandisingProductTmpMonitoringRowsStatement;

         // Matches ListedProducts rows for @customerId and @salesTeamId to the scene type's
         // product. Because this is an inner join, products with no listing for this customer and
         // sales team drop out.
         string listedProductJoin = JoinListedStatement.Replace(JoinListedProductIdMacro, "SceneTypeProductList.PRD_ID");

         selectProductStatement = selectProductStatement.Replace(JoinMacro, listedProductJoin);

         // Same parameters as the unlisted form. The listed join reuses @customerId and
         // @salesTeamId, so it needs no names of its own.
         parameters.Add(new DbGuidParameter("@guId", guId));
         parameters.Add(new DbBoolParamter("@initPrd", true));
         parameters.Add(new DbBoolParamter("@productList", true));
         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@salesTeamId", salesTeamId));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));

         return SelectProductForInsertStatement.Replace(ProductIdMacro, "SceneTypeProductList.PRD_ID") + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Tenant Products from all product group products defined for initialisation of a monitoring.
      /// </summary>
      /// <returns>A SQL query statement</returns>
      private string GetProductGroupProducts(Guid guId, int monitoringId, int customerId, int groupId, List<DbParameter> parameters)
      {
         // Members of ProdGroup @grpId whose GroupDefinition is valid on the current date. A null
         // GRP_From or GRP_Till is coalesced to the current date itself and so never excludes.
         // Example: with GRP_From null and GRP_Till yesterday, the first test passes and the
         // second fails, so the group yields nothing.
         string selectProductStatement = SelectProductGroupProductTmpMonitoringRowsStatement;

         //Product Group don't has any restricted place by sales team.
         selectProductStatement = selectProductStatement.Replace(JoinMacro, string.Empty);

         parameters.Add(new DbGuidParameter("@guId", guId));
         parameters.Add(new DbBoolParamter("@initPrd", true));
         parameters.Add(new DbBoolParamter("@productList", true));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));
         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@grpId", groupId));
         // One timestamp is taken per build. The SQL compares only its date() part against the
         // group's bounds.
         parameters.Add(new DbDateParameter("groupCurrentDateTime", CurrentDateTime.Instance.Get()));
         // Appends the question data-type parameters. Of all the builders, only this Guid group
         // builder adds them.
         parameters.AddRange(GetQuestionParameters());

         return SelectProductForInsertStatement.Replace(ProductIdMacro, "ProdGroup.PRD_ID") + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Tenant Products from all product groups products for a tenant for initialisation of a monitoring.
      /// </summary>
      /// <returns>A product query</returns>
      private string GetListedProductGroupProducts(Guid guId, int monitoringId, int customerId, int salesTeamId, int groupId, List<DbParameter> parameters)
      {
         // Same listed-product step as the other listed builders, run before the statement text is
         // assembled.
         if (_monitoringAnswerInternal != null)
         {
            //Initiate that new filter has to be done
            _monitoringAnswerInternal.SetListedProductsForMonitorings(false);
         }
         else
         {
            ListedProducts.InsertListedProducts(customerId, salesTeamId);
         }

         string selectProductStatement = SelectProductGroupProductTmpMonitoringRowsStatement;

         // Matches listings to the group member's product, so only group products listed for the
         // customer and sales team remain.
         string listedProductJoin = JoinListedStatement.Replace(JoinListedProductIdMacro, "ProdGroup.PRD_ID");

         selectProductStatement = selectProductStatement.Replace(JoinMacro, listedProductJoin);

         parameters.Add(new DbGuidParameter("@guId", guId));
         parameters.Add(new DbBoolParamter("@initPrd", true));
         parameters.Add(new DbBoolParamter("@productList", true));
         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@salesTeamId", salesTeamId));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));
         parameters.Add(new DbIntParameter("@grpId", groupId));
         // The group validity test still applies in the listed form, so an expired group yields
         // nothing even for listed products.
         parameters.Add(new DbDateParameter("groupCurrentDateTime", CurrentDateTime.Instance.Get()));

         return SelectProductForInsertStatement.Replace(ProductIdMacro, "ProdGroup.PRD_ID") + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Tenant Products within action x for initialisation of a monitoring.
      /// </summary>
      /// <returns>A SQL query statement</returns>
      private string GetCampaignProducts(Guid guId, int monitoringId, int customerId, int campaignId, List<DbParameter> parameters)
      {
         // Products come from the MarkActRow rows of campaign @maId. The only other conditions are
         // the non-combo test and the restriction join; there is no date or customer-group test.
         string selectProductStatement = SelectCampaignProductTmpMonitoringRowsStatement;

         //Campaigns don't has any restricted place by sales team.
         selectProductStatement = selectProductStatement.Replace(JoinMacro, string.Empty);

         parameters.Add(new DbGuidParameter("@guId", guId));
         parameters.Add(new DbBoolParamter("@initPrd", true));
         parameters.Add(new DbBoolParamter("@productList", true));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));
         parameters.Add(new DbIntParameter("@customerId", customerId));
         // @maId carries the campaign id; the fragment matches it against MarkActRow.MA_ID.
         parameters.Add(new DbIntParameter("@maId", campaignId));

         return SelectProductForInsertStatement.Replace(ProductIdMacro, "MarkActRow.PRD_ID") + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Tenant Products included in product actions for a tenant for initialisation of a monitoring.
      /// </summary>
      /// <returns>A product query</returns>
      private string GetListedCampaignProducts(Guid guId, int monitoringId, int customerId, int salesTeamId, int campaignId, List<DbParameter> parameters)
      {
         // Same listed-product step as the other listed builders; which call it makes depends on
         // the constructor used.
         if (_monitoringAnswerInternal != null)
         {
            //Initiate that new filter has to be done
            _monitoringAnswerInternal.SetListedProductsForMonitorings(false);
         }
         else
         {
            ListedProducts.InsertListedProducts(customerId, salesTeamId);
         }

         string selectProductStatement = SelectCampaignProductTmpMonitoringRowsStatement;

         // Matches listings to the campaign row's product column.
         string listedProductJoin = JoinListedStatement.Replace(JoinListedProductIdMacro, "MarkActRow.PRD_ID");

         selectProductStatement = selectProductStatement.Replace(JoinMacro, listedProductJoin);

         parameters.Add(new DbGuidParameter("@guId", guId));
         parameters.Add(new DbBoolParamter("@initPrd", true));
         parameters.Add(new DbBoolParamter("@productList", true));
         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@salesTeamId", salesTeamId));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));
         parameters.Add(new DbIntParameter("@maId", campaignId));

         return SelectProductForInsertStatement.Replace(ProductIdMacro, "MarkActRow.PRD_ID") + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting distinct Tenant Products within defined box for action x for initialisation of a monitoring.
      /// </summary>
      /// <returns>A SQL query statement</returns>
      private string GetListedProducts(Guid guId, int monitoringId, int customerId, int salesTeamId, List<DbParameter> parameters)
      {
         // Needed here too, because the whole source is ListedProducts: without this step the
         // query reads whatever listings already exist.
         if (_monitoringAnswerInternal != null)
         {
            //Initiate that new filter has to be done
            _monitoringAnswerInternal.SetListedProductsForMonitorings(false);
         }
         else
         {
            ListedProducts.InsertListedProducts(customerId, salesTeamId);
         }

         // The source table is ListedProducts itself, filtered by customer and sales team in the
         // where clause, so the macro is replaced by nothing rather than by the listed join.
         string selectProductStatement = SelectListedProductTmpMonitoringRowsStatement;

         //Listed Products don't has any restricted place by sales team.
         selectProductStatement = selectProductStatement.Replace(JoinMacro, string.Empty);

         parameters.Add(new DbGuidParameter("@guId", guId));
         parameters.Add(new DbBoolParamter("@initPrd", true));
         parameters.Add(new DbBoolParamter("@productList", true));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));
         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@salesTeamId", salesTeamId));

         // Uses ListedProducts.ProductId, since this fragment has no PRD_ID column of its own.
         return SelectProductForInsertStatement.Replace(ProductIdMacro, "ListedProducts.ProductId") + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Products within the defined box which are intended to initiate prizes and campaigns
      /// </summary>
      /// <returns>A query</returns>
      private string GetDigitalMerchandisingProducts(int monitoringId, int customerId, int salesTeamId, List<DbParameter> parameters)
      {
         // List-shaped form. It uses the same fragment and filters as the Guid form but starts
         // with a single distinct ProductId column. It omits @guId, @initPrd and @productList
         // because the count templates read only that column.
         string selectProductStatement = SelectDigitalMerchandisingProductTmpMonitoringRowsStatement;

         //Product Group don't has any restricted place by an assortment.
         selectProductStatement = selectProductStatement.Replace(JoinMacro, string.Empty);

         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@salesTeamId", salesTeamId));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));

         // The result is valid on its own as a select and is spliced into a union by the count
         // methods.
         return SelectDigitalMerchandisingProductForListProductStatement + selectProductStatement;
      }

      /// <summary>
      /// List-shaped counterpart of the Guid digital merchandising listed builder. It runs the same
      /// listed-product step before building.
      /// </summary>
      private string GetListedProductDigitalMerchandisingProducts(int monitoringId, int customerId, int salesTeamId, List<DbParameter> parameters)
      {
         if (_monitoringAnswerInternal != null)
         {
            //Initiate that new filter has to be done
            _monitoringAnswerInternal.SetListedProductsForMonitorings(false);
         }
         else
         {
            ListedProducts.InsertListedProducts(customerId, salesTeamId);
         }

         string selectProductStatement = SelectDigitalMerchandisingProductTmpMonitoringRowsStatement;

         // Same listed join as the Guid form, on SceneTypeProductList.PRD_ID.
         string listedProductJoin = JoinListedStatement.Replace(JoinListedProductIdMacro, "SceneTypeProductList.PRD_ID");

         selectProductStatement = selectProductStatement.Replace(JoinMacro, listedProductJoin);

         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@salesTeamId", salesTeamId));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));

         return SelectDigitalMerchandisingProductForListProductStatement + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Tenant Products from all product group products defined for initialisation of a monitoring.
      /// </summary>
      /// <returns>A SQL query statement</returns>
      private string GetProductGroupProducts(int monitoringId, int groupId, int customerId, List<DbParameter> parameters)
      {
         // The parameter order differs from the Guid overload: group id comes before customer id
         // here, after it there. Swapping them would filter the group by the customer id.
         string selectProductStatement = SelectProductGroupProductTmpMonitoringRowsStatement;

         //Product Group don't has any restricted place by sales team.
         selectProductStatement = selectProductStatement.Replace(JoinMacro, string.Empty);

         parameters.Add(new DbIntParameter("@grpId", groupId));
         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));
         // Needed because the group validity test in the fragment reads it; the list-shaped form
         // does not skip the date check.
         parameters.Add(new DbDateParameter("groupCurrentDateTime", CurrentDateTime.Instance.Get()));

         return SelectProductGroupProductForListProductStatement + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Tenant Products from all product groups products for a tenant for initialisation of a monitoring.
      /// </summary>
      /// <returns>A product query</returns>
      private string GetListedProductGroupProducts(int monitoringId, int customerId, int salesTeamId, int groupId, List<DbParameter> parameters)
      {
         // Listed-product step, as in the Guid listed group builder.
         if (_monitoringAnswerInternal != null)
         {
            //Initiate that new filter has to be done
            _monitoringAnswerInternal.SetListedProductsForMonitorings(false);
         }
         else
         {
            ListedProducts.InsertListedProducts(customerId, salesTeamId);
         }

         string selectProductStatement = SelectProductGroupProductTmpMonitoringRowsStatement;

         // Narrows group members to products listed for the customer and sales team.
         string listedProductJoin = JoinListedStatement.Replace(JoinListedProductIdMacro, "ProdGroup.PRD_ID");

         selectProductStatement = selectProductStatement.Replace(JoinMacro, listedProductJoin);

         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@salesTeamId", salesTeamId));
         parameters.Add(new DbIntParameter("@grpId", groupId));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));
         parameters.Add(new DbDateParameter("groupCurrentDateTime", CurrentDateTime.Instance.Get()));

         return SelectProductGroupProductForListProductStatement + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Tenant Products within action x for initialisation of a monitoring.
      /// </summary>
      /// <returns>A SQL query statement</returns>
      private string GetCampaignProducts(int monitoringId, int campaignId, int customerId, List<DbParameter> parameters)
      {
         // Campaign id comes before customer id, unlike the Guid overload, where it comes after.
         string selectProductStatement = SelectCampaignProductTmpMonitoringRowsStatement;

         //Campaigns don't has any restricted place by sales team.
         selectProductStatement = selectProductStatement.Replace(JoinMacro, string.Empty);

         parameters.Add(new DbIntParameter("@maId", campaignId));
         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));

         return SelectCampaignProductForListProductStatement + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Tenant Products included in product actions for a tenant for initialisation of a monitoring.
      /// </summary>
      /// <returns>A product query</returns>
      private string GetListedCampaignProducts(int monitoringId, int customerId, int salesTeamId, int campaignId, List<DbParameter> parameters)
      {
         // Listed-product step, as in the other listed builders.
         if (_monitoringAnswerInternal != null)
         {
            //Initiate that new filter has to be done
            _monitoringAnswerInternal.SetListedProductsForMonitorings(false);
         }
         else
         {
            ListedProducts.InsertListedProducts(customerId, salesTeamId);
         }

         string selectProductStatement = SelectCampaignProductTmpMonitoringRowsStatement;

         // Narrows campaign products to those listed for the customer and sales team.
         string listedProductJoin = JoinListedStatement.Replace(JoinListedProductIdMacro, "MarkActRow.PRD_ID");

         selectProductStatement = selectProductStatement.Replace(JoinMacro, listedProductJoin);

         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@salesTeamId", salesTeamId));
         parameters.Add(new DbIntParameter("@maId", campaignId));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));

         return SelectCampaignProductForListProductStatement + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting distinct Tenant Products within defined box for action x for initialisation of a monitoring.
      /// </summary>
      /// <returns>A SQL query statement</returns>
      private string GetListedProducts(int monitoringId, int customerId, int salesTeamId, List<DbParameter> parameters)
      {
         // Listed-product step; for this source it determines the entire product set.
         if (_monitoringAnswerInternal != null)
         {
            //Initiate that new filter has to be done
            _monitoringAnswerInternal.SetListedProductsForMonitorings(false);
         }
         else
         {
            ListedProducts.InsertListedProducts(customerId, salesTeamId);
         }

         // Uses the listed fragment directly; its where clause already filters by customer and
         // sales team.
         string selectProductStatement = SelectListedProductTmpMonitoringRowsStatement;

         //Listed Products don't has any restricted place by sales team.
         selectProductStatement = selectProductStatement.Replace(JoinMacro, string.Empty);

         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@salesTeamId", salesTeamId));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));

         return SelectListedProductForListProductStatement + selectProductStatement;
      }

      /// <summary>
      /// Returns an SQL query statement selecting a Products within the defined box of a Power and which are internally intended to initiate the monitoring
      /// </summary>
      /// <returns>A query</returns>
      private string GetPowerListedProducts(int monitoringId, int customerId, int salesTeamId, int hierarchyId, int hierarchyNodeId, List<DbParameter> parameters)
      {
         // Listed-product step. The power fragment then also requires a listing for each hierarchy
         // product.
         if (_monitoringAnswerInternal != null)
         {
            //Initiate that new filter has to be done
            _monitoringAnswerInternal.SetListedProductsForMonitorings(false);
         }
         else
         {
            ListedProducts.InsertListedProducts(customerId, salesTeamId);
         }

         // Takes nodes of hierarchy @hieId whose Hierarchy has HIE_INTTYPE equal to @initType and
         // that are valid on the date. They must lie in the subtree of @hinId: each node's
         // HIN_IDPath must start with the chosen node's path, including the node itself. A node
         // counts for the customer through a valid Cus2Hierarchy link. When the node names an HQ
         // customer, it counts instead when the customer's CustomerST path in the hierarchy's
         // sales team starts with the HQ's path.
         string selectProductStatement = SelectPowerProductTmpMonitoringRowsStatement;

         // Matches listings to the product linked to the hierarchy node.
         string listedProductJoin = JoinListedStatement.Replace(JoinListedProductIdMacro, "Prod2Hierarchy.PRD_ID");

         selectProductStatement = selectProductStatement.Replace(JoinMacro, listedProductJoin);

         parameters.Add(new DbIntParameter("@mtdId", monitoringId));
         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@salesTeamId", salesTeamId));
         parameters.Add(new DbIntParameter("@hieId", hierarchyId));
         parameters.Add(new DbIntParameter("@hinId", hierarchyNodeId));
         // Restricts the fragment to hierarchies whose type is MinimumMustList.IntType; other
         // hierarchies sharing @hieId's node rows never match.
         parameters.Add(new DbIntParameter("@initType", MinimumMustList.IntType));
         // Passes only the date part. The SQL also wraps both sides in date(), so every validity
         // window is compared by calendar day.
         parameters.Add(new DbDateParameter("@currentDateTime", CurrentDateTime.Instance.Get().Date));

         return SelectPowerProductForListProductStatement + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Tenant Power Products defined for initialisation of a monitoring.
      /// </summary>
      /// <returns>A SQL query statement</returns>
      private string GetPowerProducts(int monitoringId, int customerId, int hierarchyId, int hierarchyNodeId, List<DbParameter> parameters)
      {
         // Unlisted power source. It needs no sales team parameter, because the HQ lookup takes
         // the sales team from Hierarchy.ST_ID.
         string selectProductStatement = SelectPowerProductTmpMonitoringRowsStatement;

         // No listed join is spliced in, so every valid product of the subtree qualifies.
         selectProductStatement = selectProductStatement.Replace(JoinMacro, string.Empty);

         parameters.Add(new DbIntParameter("@mtdId", monitoringId));
         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@hieId", hierarchyId));
         parameters.Add(new DbIntParameter("@hinId", hierarchyNodeId));
         parameters.Add(new DbIntParameter("@initType", MinimumMustList.IntType));
         parameters.Add(new DbDateParameter("@currentDateTime", CurrentDateTime.Instance.Get().Date));

         return SelectPowerProductForListProductStatement + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Tenant Power Products defined for initialisation of a monitoring.
      /// </summary>
      /// <returns>A SQL query statement</returns>
      private string GetPowerProducts(Guid guId, int monitoringId, int customerId, int hierarchyId, int hierarchyNodeId, List<DbParameter> parameters)
      {
         // Guid-keyed power source. It has the same filters as the list-shaped form plus the
         // @guId, @initPrd and @productList columns.
         string selectProductStatement = SelectPowerProductTmpMonitoringRowsStatement;

         selectProductStatement = selectProductStatement.Replace(JoinMacro, string.Empty);

         parameters.Add(new DbGuidParameter("@guId", guId));
         parameters.Add(new DbBoolParamter("@initPrd", true));
         parameters.Add(new DbBoolParamter("@productList", true));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));
         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@hieId", hierarchyId));
         parameters.Add(new DbIntParameter("@hinId", hierarchyNodeId));
         parameters.Add(new DbIntParameter("@initType", MinimumMustList.IntType));
         parameters.Add(new DbDateParameter("@currentDateTime", CurrentDateTime.Instance.Get().Date));

         // Uses Prod2Hierarchy.PRD_ID as the product column for the category and brand lookups.
         return SelectProductForInsertStatement.Replace(ProductIdMacro, "Prod2Hierarchy.PRD_ID") + selectProductStatement;
      }

      /// <summary>
      /// Returns a query statement selecting Tenant Power Products and the listed products defined for initialisation of a monitoring.
      /// </summary>
      /// <returns>A SQL query statement</returns>
      private string GetPowerListedProducts(Guid guId, int monitoringId, int customerId, int salesTeamId, int hierarchyId, int hierarchyNodeId, List<DbParameter> parameters)
      {
         // Listed-product step, run before the power fragment is assembled.
         if (_monitoringAnswerInternal != null)
         {
            //Initiate that new filter has to be done
            _monitoringAnswerInternal.SetListedProductsForMonitorings(false);
         }
         else
         {
            ListedProducts.InsertListedProducts(customerId, salesTeamId);
         }

         string selectProductStatement = SelectPowerProductTmpMonitoringRowsStatement;

         // Matches listings to Prod2Hierarchy.PRD_ID, keeping only hierarchy products listed for
         // the customer and sales team.
         string listedProductJoin = JoinListedStatement.Replace(JoinListedProductIdMacro, "Prod2Hierarchy.PRD_ID");

         selectProductStatement = selectProductStatement.Replace(JoinMacro, listedProductJoin);

         parameters.Add(new DbGuidParameter("@guId", guId));
         parameters.Add(new DbBoolParamter("@initPrd", true));
         parameters.Add(new DbBoolParamter("@productList", true));
         parameters.Add(new DbIntParameter("@customerId", customerId));
         parameters.Add(new DbIntParameter("@salesTeamId", salesTeamId));
         parameters.Add(new DbIntParameter("@mtdId", monitoringId));
         parameters.Add(new DbIntParameter("@hieId", hierarchyId));
         parameters.Add(new DbIntParameter("@hinId", hierarchyNodeId));
         parameters.Add(new DbIntParameter("@initType", MinimumMustList.IntType));
         // Date-only value, as in the other power builders; the brand date in the head is added
         // separately by the caller.
         parameters.Add(new DbDateParameter("@currentDateTime", CurrentDateTime.Instance.Get().Date));

         return SelectProductForInsertStatement.Replace(ProductIdMacro, "Prod2Hierarchy.PRD_ID") + selectProductStatement;
      }


      /// <summary>
      /// It gets list of parameters to object cus group questions
      /// </summary>
      /// <returns>List of parameters</returns>
      private List<DbParameter> GetQuestionParameters()
      {
         // Builds a new list on each call, with one int parameter per question data type. Each is
         // named @Q plus the type and holds the enum member's numeric value, so repeated calls
         // never share parameter objects.
         return new List<DbParameter>{new DbIntParameter("@QText", (int)MonitoringQuestionDataType.Text),
            new DbIntParameter("@QDecimal", (int)MonitoringQuestionDataType.Decimal),
            new DbIntParameter("@QInteger", (int)MonitoringQuestionDataType.Integer),
            new DbIntParameter("@QLogical", (int)MonitoringQuestionDataType.Logical),
            new DbIntParameter("@QDate", (int)MonitoringQuestionDataType.Date),
            new DbIntParameter("@QOneFromMany", (int)MonitoringQuestionDataType.OneFromMany),
            new DbIntParameter("@QImage", (int)MonitoringQuestionDataType.Image),
            new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
            new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
            new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
            new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
            new DbIntParameter("@QShelfLevelCompliance", (int)MonitoringQuestionDataType.ShelfLevelCompliance),
            new DbIntParameter("@QPrice", (int)MonitoringQuestionDataType.Price)};

      }
   }
}
