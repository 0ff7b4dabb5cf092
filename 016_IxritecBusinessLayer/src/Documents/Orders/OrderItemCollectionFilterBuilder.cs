/*
 * Builds the optional conditions for a query over temporary order items and their products. Most
 * filter methods append an "and ..." SQL fragment, with its named integer parameters, through
 * AddFilter. The customer listing, wholesaler listing, minimum must-list and full-text requests
 * only record a flag or the search text. SetParametersForFilters later receives the customer,
 * wholesaler and sales team, inserts helper rows where needed and adds those filters, so it must
 * run after the requests and before the query runs. The budget-discount filter has two parts: a
 * recursive WITH clause kept in WithStatement and read back by GetWithStatement, and a condition
 * that uses the rows it produces.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Products.Filters;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    /// <summary>
    /// Derives from BusinessObjectCollectionFilterBuilder, whose AddFilter collects every filter
    /// added here. The flags and the search text below are part of each instance's state and are
    /// read by SetParametersForFilters.
    /// </summary>
    public class OrderItemCollectionFilterBuilder:BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Each fragment starts with "and" because it is appended after an existing condition. The
        /// fragments refer to tables by the names Product, ProductST and TemporaryOrderItem, so the
        /// surrounding query must provide those names.
        /// </summary>
        private const string OnlyProductStatement = @"
         and Product.PRD_ID = @productId";

        private const string OnlyOrderProductsWhereCodelist1Statement = @"
         and Product.PRD_CL1 = @codelist1";

        private const string OnlyOrderProductsWhereCodelist2Statement = @"
         and Product.PRD_CL2 = @codelist2";
        
        private const string OnlyOrderProductsWhereCodelist3Statement = @"
         and Product.PRD_CL3 = @codelist3";

        private const string OnlyOrderProductsWhereCodelist4Statement = @"
         and Product.PRD_CL4 = @codelist4";
        
        private const string OnlyOrderProductsWhereCodelist5Statement = @"
         and Product.PRD_CL5 = @codelist5";
        
        private const string OnlyOrderProductsWhereCodelist6Statement = @"
         and Product.PRD_CL6 = @codelist6";

        private const string OnlyOrderProductsWhereCodelist7Statement = @"
         and Product.PRD_CL7 = @codelist7";

        private const string OnlyOrderProductsWhereCodelist8Statement = @"
         and Product.PRD_CL8 = @codelist8";

        private const string OnlyOrderProductsWhereCodelist9Statement = @"
         and Product.PRD_CL9 = @codelist9";

        private const string OnlyOrderProductsWhereCodelist10Statement = @"
         and Product.PRD_CL10 = @codelist10";

        private const string OnlyOrderProductsWhereCodelist11Statement = @"
         and Product.PRD_CL11 = @codelist11";

        private const string OnlyOrderProductsWhereCodelist12Statement = @"
         and Product.PRD_CL12 = @codelist12";

        private const string OnlyOrderProductsWhereSTCodelist1Statement = @"
         and ProductST.PST_CL1 = @stCodelist1";

        private const string OnlyOrderProductsWhereSTCodelist2Statement = @"
         and ProductST.PST_CL2 = @stCodelist2";

        private const string OnlyOrderProductsWhereSTCodelist3Statement = @"
         and ProductST.PST_CL3 = @stCodelist3";

        private const string OnlyOrderProductsWhereSTCodelist4Statement = @"
         and ProductST.PST_CL4 = @stCodelist4";

        private const string OnlyOrderProductsWhereSTCodelist5Statement = @"
         and ProductST.PST_CL5 = @stCodelist5";

        private const string OnlyOrderProductsWhereSTCodelist6Statement = @"
         and ProductST.PST_CL6 = @stCodelist6";

        private const string OnlyOrderProductsWhereSTCodelist7Statement = @"
         and ProductST.PST_CL7 = @stCodelist7";

        private const string OnlyOrderProductsWhereSTCodelist8Statement = @"
         and ProductST.PST_CL8 = @stCodelist8";

        private const string OnlyOrderProductsWhereSTCodelist9Statement = @"
         and ProductST.PST_CL9 = @stCodelist9";

        private const string OnlyOrderProductsWhereSTCodelist10Statement = @"
         and ProductST.PST_CL10 = @stCodelist10";

        private const string OnlyOrderProductsWhereSTCodelist11Statement = @"
         and ProductST.PST_CL11 = @stCodelist11";

        private const string OnlyOrderProductsWhereSTCodelist12Statement = @"
         and ProductST.PST_CL12 = @stCodelist12";

        /// <summary>
        /// Compares with the literal 1, so no parameter is needed.
        /// </summary>
        private const string OnlyComboProductStatement = @"
         and Product.PRD_ComboProduct = 1";

        /// <summary>
        /// A bit test: masking PRD_FLAGS with the flag and comparing the result to the flag keeps
        /// products that have all of the flag's bits set. Example with a flag of 4: PRD_FLAGS 6
        /// gives 6 &amp; 4 = 4 and matches, while PRD_FLAGS 3 gives 0 and is excluded.
        /// </summary>
        private const string OnlyPOSMaterialStatement = @"
         and ((Product.PRD_FLAGS & @flagPosMaterial) = @flagPosMaterial)";

        private const string OnlyOrderItemWithBudgetDiscountStatement1 =
        @"
         WITH splitDiscDescRow(DiscountId, DiscDescRow, RowId, hascomma) AS (
            WITH splitDiscDesc(DiscDescRow, DiscDesc, RowId, hascomma) AS (
               select '', TemporaryOrderItem.DiscountDesc, TemporaryOrderItem.OrderItemInternalId, 1
                 from TemporaryOrderItem
                where TemporaryOrderItem.OrderInternalId = @orderInternalId
               union all 
               select substr(DiscDesc, 0, case when instr(DiscDesc, char(10))
                                            then instr(DiscDesc, char(10))
                                            else length(DiscDesc)+1 
                                          end),                                
                      ltrim(substr(DiscDesc, instr(DiscDesc, char(10))), char(10)),                 
                      RowId,
                      instr(DiscDesc, char(10))
                from splitDiscDesc
               where hascomma)
            select '', substr(ltrim(substr(trim(splitDiscDesc.DiscDescRow), instr(trim(splitDiscDesc.DiscDescRow), char(9))), char(9)), 0, instr(ltrim(substr(trim(splitDiscDesc.DiscDescRow), instr(trim(splitDiscDesc.DiscDescRow), char(9))), char(9)), char(9))), splitDiscDesc.RowId, 1
              from splitDiscDesc
             where splitDiscDesc.DiscDescRow != ''
            union all
            select substr(DiscDescRow, 0, case when instr(DiscDescRow, char(9))
                                            then instr(DiscDescRow, char(9))
                                            else length(DiscDescRow)+1 
                                          end),                                
                   ltrim(substr(DiscDescRow, instr(DiscDescRow, char(9))), char(9)),                 
                   RowId,
                   instr(DiscDescRow, char(9))
              from splitDiscDescRow
             where hascomma)";

        /// <summary>
        /// Keeps items for which a non-empty DiscountId matches a ProdDiscount row with budget
        /// backing. For 'SingleBudget', BUD_ID must be set; for any other PRDD_BudgetAssignment
        /// value, at least one ProdDiscountBudgetAssignment row must exist. A line with fewer than
        /// two tabs yields an empty DiscountId and is dropped here. The condition names
        /// splitDiscDescRow, so the query must start with the WITH clause above.
        /// </summary>
        private const string OnlyOrderItemWithBudgetDiscountStatement2 =
        @"
          and TemporaryOrderItem.OrderItemInternalId in (select splitDiscDescRow.RowId 
                                                           from splitDiscDescRow 
                                                              join ProdDiscount
                                                                on ProdDiscount.PRDD_ID = splitDiscDescRow.DiscountId
                                                               and case when (ProdDiscount.PRDD_BudgetAssignment = 'SingleBudget')
                                                                     then ProdDiscount.BUD_ID is not null
                                                                     else exists (select 1 
                                                                                    from ProdDiscountBudgetAssignment
                                                                                   where ProdDiscountBudgetAssignment.PRDD_ID = ProdDiscount.PRDD_ID)
                                                                   end
                                                          where splitDiscDescRow.DiscountId != '')";

        /// <summary>
        /// The campaign product and condition product fragments use different parameter names,
        /// including the camOrd and conOrd pair below. As a result, a single-product campaign
        /// filter and a whole-campaign filter can be combined in one query.
        /// </summary>
        private const string OnlyOrderedCampaignProduct = @"
          and Product.PRD_ID = @campaignProductId
          and TemporaryOrderItem.CampaignInternalId = @camPrdCampaignId
          and TemporaryOrderItem.CampaignItemType = 'CampaignProduct'";

        private const string OnlyOrderedCampaignConditionProduct = @"
          and Product.PRD_ID = @conditionProductId
          and TemporaryOrderItem.CampaignInternalId = @conPrdCampaignId
          and TemporaryOrderItem.CampaignItemType = 'ConditionProduct'";

        private const string OnlyOrderedCampaignProducts = @"
          and TemporaryOrderItem.CampaignInternalId = @camOrdPrdCampaignId
          and TemporaryOrderItem.CampaignItemType = 'CampaignProduct'";

        private const string OnlyOrderedCampaignConditionProducts = @"
          and TemporaryOrderItem.CampaignInternalId = @conOrdPrdCampaignId
          and TemporaryOrderItem.CampaignItemType = 'ConditionProduct'";

        private const string OnlyOrderItemWithItemTypeStatement =
            @"
         and TemporaryOrderItem.OrderItemType = @filterOrderItemType";

        /// <summary>
        /// Keeps products that have a ProductReturnable row pointing at the given returnable
        /// product id.
        /// </summary>
        private const string OnlyProductsWithReturnablesStatement =
@"
         and exists (select 1 
                       from ProductReturnable               
                      where ProductReturnable.PR_ProductID = Product.PRD_ID
                        and ProductReturnable.PR_ReturnableID = @productReturnableID)";

        /// <summary>
        /// These flags record requests only. The matching filters are built in
        /// SetParametersForFilters, because they need the customer, wholesaler and sales team.
        /// </summary>
        private bool _isListedCustomerListingFilterApplied = false;
        private bool _isListedWholesalerListingFilterApplied = false;
        private bool _isMinimumMustListFilterApplied = false;

        /// <summary>
        /// Null means no full-text filter; any non-null value, even an empty string, makes
        /// SetParametersForFilters add one.
        /// </summary>
        private string _fullTextSearch = null;

        /// <summary>
        /// Stays null until FilterOrderItemsWithBudgetDiscount assigns it. Being protected, it can
        /// also be read or replaced by derived builders.
        /// </summary>
        protected string WithStatement;

        /// <summary>
        /// Read when FilerOnlyOrdered is called, so an override in a derived builder changes which
        /// items count as ordered. Here only a quantity above zero counts, which excludes both zero
        /// and negative quantities.
        /// </summary>
        protected virtual string OnlyOrderedItemsWithStatement
        {
            get
            {
                return " and TemporaryOrderItem.Quantity > 0";
            }
        }

        /// <summary>
        /// Reads the product's id directly, so a null product throws NullReferenceException. The
        /// same holds for the other methods that read a property of their argument.
        /// </summary>
        public void FilterOrderItemsWhereProductIs(Product product)
        {
            AddFilter(new Filter(OnlyProductStatement,
                                 new DbIntParameter("productId", product.ProductInternalId)));
        }

        /// <summary>
        /// Matches the product id, the campaign and the 'CampaignProduct' item type together. The
        /// same product ordered as a plain item, or under another campaign, is therefore not
        /// matched.
        /// </summary>
        public void FilterOrderItemsWhereProductIs(CampaignProduct product)
        {
            AddFilter(new Filter(OnlyOrderedCampaignProduct,
                                 new DbIntParameter("campaignProductId", product.ProductInternalId),
                                 new DbIntParameter("camPrdCampaignId", product.CampaignInternalId)));
        }

        /// <summary>
        /// Same as the campaign product overload, but for items of type 'ConditionProduct', with
        /// its own parameter names.
        /// </summary>
        public void FilterOrderItemsWhereProductIs(CampaignConditionProduct product)
        {
            AddFilter(new Filter(OnlyOrderedCampaignConditionProduct,
                                 new DbIntParameter("conditionProductId", product.ProductInternalId),
                                 new DbIntParameter("conPrdCampaignId", product.CampaignInternalId)));
        }

        /// <summary>
        /// Keeps every condition-product item of the campaign, whatever its product.
        /// </summary>
        public void FilerOrderItemsWhereCampaignConditionProductsIsInCampaign(Campaign campaign)
        {
            AddFilter(new Filter(OnlyOrderedCampaignConditionProducts,
                                 new DbIntParameter("conOrdPrdCampaignId", campaign.CampaignInternalId)));
        }

        /// <summary>
        /// Keeps every campaign-product item of the campaign, whatever its product.
        /// </summary>
        public void FilerOrderItemsWhereCampaignProductsIsInCampaign(Campaign campaign)
        {
            AddFilter(new Filter(OnlyOrderedCampaignProducts,
                                 new DbIntParameter("camOrdPrdCampaignId", campaign.CampaignInternalId)));
        }

        public void FilterOrderItemsWhereProductsCategoryIs(ProductCategory productCategory)
        {
            // Category filtering is delegated to CategoryProductsFilter, built from the category's
            // IdPath and told which column holds the product id.
            AddFilter(new CategoryProductsFilter(productCategory.IdPath, "Product.PRD_ID"));
        }

        public void FilterOrderItemsWhereProductsBrandIs(ProductBrand productBrand)
        {
            // The brand filter receives the brand hierarchy id as well as the path, together with
            // the same product id column.
            AddFilter(new BrandProductsFilter(productBrand.BrandHierarchyInternalId, productBrand.IdPath, "Product.PRD_ID"));
        }
        
        public void FilterOrderItemsWhereProductsCodelist1ValueIs(CodelistItem codelist1Value)
        {
            // Guards that the item belongs to product codelist 1, throwing an ArgumentException
            // with no message otherwise. Without it, an item id from another codelist would be
            // compared with PRD_CL1. Methods 2 to 12 repeat this check against their own codelist.
            if (codelist1Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist1)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist1Statement,
                                 new DbIntParameter("codelist1", codelist1Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsCodelist2ValueIs(CodelistItem codelist2Value)
        {
            if (codelist2Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist2)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist2Statement,
                                 new DbIntParameter("codelist2", codelist2Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsCodelist3ValueIs(CodelistItem codelist3Value)
        {
            if (codelist3Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist3)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist3Statement,
                                 new DbIntParameter("codelist3", codelist3Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsCodelist4ValueIs(CodelistItem codelist4Value)
        {
            if (codelist4Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist4)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist4Statement,
                                 new DbIntParameter("codelist4", codelist4Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsCodelist5ValueIs(CodelistItem codelist5Value)
        {
            if (codelist5Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist5)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist5Statement,
                                 new DbIntParameter("codelist5", codelist5Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsCodelist6ValueIs(CodelistItem codelist6Value)
        {
            if (codelist6Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist6)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist6Statement,
                                 new DbIntParameter("codelist6", codelist6Value.CodelistItemInternalId)));        
        }

        public void FilterOrderItemsWhereProductsCodelist7ValueIs(CodelistItem codelist7Value)
        {
            if (codelist7Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist7)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist7Statement,
                                 new DbIntParameter("codelist7", codelist7Value.CodelistItemInternalId)));        
        }

        public void FilterOrderItemsWhereProductsCodelist8ValueIs(CodelistItem codelist8Value)
        {
            if (codelist8Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist8)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist8Statement,
                                 new DbIntParameter("codelist8", codelist8Value.CodelistItemInternalId)));        
        }
        
        public void FilterOrderItemsWhereProductsCodelist9ValueIs(CodelistItem codelist9Value)
        {
            if (codelist9Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist9)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist9Statement,
                                 new DbIntParameter("codelist9", codelist9Value.CodelistItemInternalId)));        
        }
        
        public void FilterOrderItemsWhereProductsCodelist10ValueIs(CodelistItem codelist10Value)
        {
            if (codelist10Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist10)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist10Statement,
                                 new DbIntParameter("codelist10", codelist10Value.CodelistItemInternalId)));        
        }
        
        public void FilterOrderItemsWhereProductsCodelist11ValueIs(CodelistItem codelist11Value)
        {
            if (codelist11Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist11)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist11Statement,
                                 new DbIntParameter("codelist11", codelist11Value.CodelistItemInternalId)));        
        }

        public void FilterOrderItemsWhereProductsCodelist12ValueIs(CodelistItem codelist12Value)
        {
            if (codelist12Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist12)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereCodelist12Statement,
                                 new DbIntParameter("codelist12", codelist12Value.CodelistItemInternalId)));        
        }

        public void FilterOrderItemsWhereProductsSalesTeamCodelist1ValueIs(CodelistItem salesTeamCodelist1Value)
        {
            // The sales-team variant checks against ProductSTCodelist1 and filters on the
            // ProductST column. Methods 2 to 12 below follow the same pattern.
            if (salesTeamCodelist1Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist1)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist1Statement,
                new DbIntParameter("stCodelist1", salesTeamCodelist1Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsSalesTeamCodelist2ValueIs(CodelistItem salesTeamCodelist2Value)
        {
            if (salesTeamCodelist2Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist2)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist2Statement,
                new DbIntParameter("stCodelist2", salesTeamCodelist2Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsSalesTeamCodelist3ValueIs(CodelistItem salesTeamCodelist3Value)
        {
            if (salesTeamCodelist3Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist3)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist3Statement,
                new DbIntParameter("stCodelist3", salesTeamCodelist3Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsSalesTeamCodelist4ValueIs(CodelistItem salesTeamCodelist4Value)
        {
            if (salesTeamCodelist4Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist4)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist4Statement,
                new DbIntParameter("stCodelist4", salesTeamCodelist4Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsSalesTeamCodelist5ValueIs(CodelistItem salesTeamCodelist5Value)
        {
            if (salesTeamCodelist5Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist5)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist5Statement,
                new DbIntParameter("stCodelist5", salesTeamCodelist5Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsSalesTeamCodelist6ValueIs(CodelistItem salesTeamCodelist6Value)
        {
            if (salesTeamCodelist6Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist6)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist6Statement,
                new DbIntParameter("stCodelist6", salesTeamCodelist6Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsSalesTeamCodelist7ValueIs(CodelistItem salesTeamCodelist7Value)
        {
            if (salesTeamCodelist7Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist7)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist7Statement,
                new DbIntParameter("stCodelist7", salesTeamCodelist7Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsSalesTeamCodelist8ValueIs(CodelistItem salesTeamCodelist8Value)
        {
            if (salesTeamCodelist8Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist8)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist8Statement,
                new DbIntParameter("stCodelist8", salesTeamCodelist8Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsSalesTeamCodelist9ValueIs(CodelistItem salesTeamCodelist9Value)
        {
            if (salesTeamCodelist9Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist9)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist9Statement,
                new DbIntParameter("stCodelist9", salesTeamCodelist9Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsSalesTeamCodelist10ValueIs(CodelistItem salesTeamCodelist10Value)
        {
            if (salesTeamCodelist10Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist10)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist10Statement,
                new DbIntParameter("stCodelist10", salesTeamCodelist10Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsSalesTeamCodelist11ValueIs(CodelistItem salesTeamCodelist11Value)
        {
            if (salesTeamCodelist11Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist11)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist11Statement,
                new DbIntParameter("stCodelist11", salesTeamCodelist11Value.CodelistItemInternalId)));
        }

        public void FilterOrderItemsWhereProductsSalesTeamCodelist12ValueIs(CodelistItem salesTeamCodelist12Value)
        {
            if (salesTeamCodelist12Value.CodelistInternalId != (int)CodelistItemId.ProductSTCodelist12)
            {
                throw new ArgumentException();
            }

            AddFilter(new Filter(OnlyOrderProductsWhereSTCodelist12Statement,
                new DbIntParameter("stCodelist12", salesTeamCodelist12Value.CodelistItemInternalId)));
        }

        public void FilterComboProducts()
        {
            // Adds a fragment with no parameters.
            AddFilter(new Filter(OnlyComboProductStatement));
        }

        public void FilterOrderItemsWhereProductIsListedForCustomer()
        {
            // Only sets a flag; nothing is filtered until SetParametersForFilters runs, and that
            // call then needs a customer and a sales team.
            _isListedCustomerListingFilterApplied = true;
        }

        public void FilterOrderItemsWhereProductIsListedForWholesaler()
        {
            // Only sets a flag; SetParametersForFilters then needs a wholesaler and a sales team.
            _isListedWholesalerListingFilterApplied = true;
        }

        public void FilterOrderItemsWhereProductIsOnMinimumMustList()
        {
            // Only sets a flag; SetParametersForFilters then needs a customer and a sales team.
            _isMinimumMustListFilterApplied = true;
        }

        public void FilterOrderItemsWhereProductIsInCampaign(Campaign campaign)
        {
            // Filters on the product id column. The FilerOrderItemsWhere...InCampaign methods
            // instead test TemporaryOrderItem.CampaignInternalId.
            AddFilter(new CampaignProductFilter(campaign.CampaignInternalId, "Product.PRD_ID"));
        }

        public void FilterOrderItemsWhereProductIsPOSMaterial()
        {
            // Product.FlagPosMaterial supplies the mask that is bound to both occurrences of
            // @flagPosMaterial.
            AddFilter(new Filter(OnlyPOSMaterialStatement,
                                 new DbIntParameter("flagPosMaterial", Product.FlagPosMaterial)));
        }

        public void FilterOrderProductsUsingFulltext(string searchText)
        {
            // Stores the text only, and a later call overwrites an earlier one. The filter is
            // added in SetParametersForFilters.
            _fullTextSearch = searchText;
        }

        public void FilerOnlyOrdered()
        {
            // Uses the property at call time, so the fragment comes from the most derived
            // override.
            AddFilter(new Filter(OnlyOrderedItemsWithStatement));
        }

        internal virtual void FilterOrderItemsWithBudgetDiscount()
        {
            // The WITH clause is stored by assignment, replacing any earlier value. The condition
            // is added to the filter list, so the query must use both parts.
            WithStatement = OnlyOrderItemWithBudgetDiscountStatement1;

            AddFilter(new Filter(OnlyOrderItemWithBudgetDiscountStatement2));
        }

        internal void FilterOnlyOrderItemWithItemType(CodelistItem itemType)
        {
            // Compares OrderItemType with the item's CodelistItemInternalId. Unlike the codelist
            // methods, the item's codelist is not checked here.
            AddFilter(new Filter(OnlyOrderItemWithItemTypeStatement,
                                 new DbIntParameter("filterOrderItemType", itemType.CodelistItemInternalId)));
        }

        internal void FilterProductsWithReturnableProduct(Product product)
        {
            // The product passed in is the returnable one; the filter keeps the products that list
            // it.
            AddFilter(new Filter(OnlyProductsWithReturnablesStatement,
                                 new DbIntParameter("productReturnableID", product.ProductInternalId)));
        }


        internal string GetWithStatement()
        {
            // Returns null when no budget-discount filter was requested, so the caller must handle
            // a missing WITH clause.
            return WithStatement;
        }

        /// <summary>
        /// Must run after the filter requests and before the query runs, since the listing,
        /// must-list and full-text filters only exist after it. The wholesaler is read only for the
        /// wholesaler listing. The customer and sales team are read by the listing and must-list
        /// branches and passed on to the full-text search. With no request made, all three
        /// arguments may be null.
        /// </summary>
        internal void SetParametersForFilters(Customer customer, Customer wholesaler, SalesTeam salesTeam)
        {
            #region --- PRODUCT LISTING ---

            if (_isListedCustomerListingFilterApplied)
            {
                // Listed-product rows are inserted for this customer and sales team first. A
                // listing filter for the same customer and sales team, with kind "C", is then
                // added.
                ListedProducts.InsertListedProducts(customer.CustomerInternalId, salesTeam.SalesTeamInternalId);

                AddFilter(new ListingProductFilter(customer.CustomerInternalId,
                                                   "Product.PRD_ID",
                                                   "C", 
                                                   new SalesTeam[] { salesTeam },
                                                   false));
            }

            if (_isListedWholesalerListingFilterApplied)
            {
                // The same two steps for the wholesaler, using the wholesaler's id and kind "W".
                // The sales team is still the one passed in.
                ListedProducts.InsertListedProducts(wholesaler.CustomerInternalId, salesTeam.SalesTeamInternalId);

                AddFilter(new ListingProductFilter(wholesaler.CustomerInternalId,
                                                   "Product.PRD_ID",
                                                   "W", 
                                                   new SalesTeam[] {salesTeam},
                                                   false));
            }

            #endregion


            #region --- MINIMUM MUSTLIST ---

            if (_isMinimumMustListFilterApplied)
            {
                // Must-list rows are inserted by customer id only, although the filter added next
                // also receives the sales team.
                MinimumMustListProducts.InsertMinimumMustListProducts(customer.CustomerInternalId);

                AddFilter(new MinimumMustListProductsFilter(customer.CustomerInternalId, 
                                                            new SalesTeam[] { salesTeam },
                                                            "Product.PRD_ID"));
            }

            #endregion



            #region --- FULLTEXT SEARCH ---

            if (_fullTextSearch != null)
            {
                // The shared FullTextSearchProduct instance builds the filter from the stored
                // text, the product id column, the customer and the sales team.
                FullTextSearchProduct searchProducts = FullTextSearchProduct.Instance;

                AddFilter(searchProducts.GetFilter(_fullTextSearch, "Product.PRD_ID", customer, salesTeam));
            }

            #endregion
        }
    }
}
