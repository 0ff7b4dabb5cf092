/*
 * Builds SQL filter fragments that narrow a query over a brand hierarchy, whose current row is
 * aliased Brands, to the brand nodes whose subtree holds products or answers of one monitoring
 * session. Each public method appends one fragment through the inherited AddFilter. Every fragment
 * starts with "and", so several calls combine as a conjunction. Only the question filters bind a
 * parameter here (questionId). The fragments also reference @guId and @currentDateTimeBrand, which
 * none of these methods bind, so the query that receives the filters has to supply both.
 */
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Holds no state of its own: the SQL texts are constants, and the accumulated filters live in
    /// the base builder, so the order of calls does not change the combined condition.
    /// </summary>
    public class MonitoringProductBrandCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// A node passes when it or any descendant has a row in
        /// TemporaryMonitoringAnswerProductBrandRows for this session and question. The descendant
        /// test is a LIKE prefix match on HIN_IDPath within the same hierarchy, so the node itself
        /// always matches its own path. A row counts as answered when either Answer or
        /// AutomaticAnswer is non-null; a row where both are null does not count.
        /// </summary>
        private const string OnlyWhereProductIsAnsweredStatement = /*lang=SQLite*/@"
      and exists (select 1
                    from BrandsHierarchyNode as ChildNode
                   where ChildNode.HIE_ID = Brands.HIE_ID
                     and ChildNode.HIN_IDPath like Brands.HIN_IDPath || '%'
                     and exists (select 1 
                                   from TemporaryMonitoringAnswerProductBrandRows               
                                  where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId
                                    and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = ChildNode.HIE_ID
                                    and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = ChildNode.HIN_ID
                                    and TemporaryMonitoringAnswerProductBrandRows.QuestionID = @questionId
                                    and (TemporaryMonitoringAnswerProductBrandRows.Answer is not null
                                         or TemporaryMonitoringAnswerProductBrandRows.AutomaticAnswer is not null)
                                )
                 )";

        /// <summary>
        /// A node passes when some node in its subtree is linked through Prod2Hierarchy to a
        /// product listed in TemporaryMonitoringAvailableProducts for this session. The link must
        /// be valid on the given date. A null VALIDFROM or VALIDTILL leaves that side open. Because
        /// both sides go through date(), the time of day is ignored, so a link valid until a given
        /// day still counts on that whole day.
        /// </summary>
        private const string OnlyMonitoringProductsInMonitoringStatement = /*lang=SQLite*/@"
      and exists (select 1
                    from BrandsHierarchyNode as ChildNode
                   where ChildNode.HIE_ID = Brands.HIE_ID
                     and ChildNode.HIN_IDPath like Brands.HIN_IDPath || '%'
                     and exists (select 1 
                                   from Prod2Hierarchy as ProductBrand
                                  where ProductBrand.HIE_ID = ChildNode.HIE_ID 
                                    and ProductBrand.HIN_ID = ChildNode.HIN_ID
                                    and (date(ProductBrand.P2H_VALIDFROM) <= date(@currentDateTimeBrand) or ProductBrand.P2H_VALIDFROM is Null) 
                                    and (date(ProductBrand.P2H_VALIDTILL) >= date(@currentDateTimeBrand) or ProductBrand.P2H_VALIDTILL is Null)
                                    and Exists (select 1
                                                  from TemporaryMonitoringAvailableProducts               
                                                 where TemporaryMonitoringAvailableProducts.GuID = @guId
                                                   and TemporaryMonitoringAvailableProducts.ProductID = ProductBrand.PRD_ID)
                               )
                 )";

        /// <summary>
        /// Same subtree and validity test as the in-monitoring fragment, but the session product
        /// row must also have InitializedProduct = 1.
        /// </summary>
        private const string OnlyInitialMonitoringProductsStatement = /*lang=SQLite*/@"
      and exists (select 1
                    from BrandsHierarchyNode as ChildNode
                   where ChildNode.HIE_ID = Brands.HIE_ID
                     and ChildNode.HIN_IDPath like Brands.HIN_IDPath || '%'
                     and exists (select 1 
                                   from Prod2Hierarchy as ProductBrand
                                  where ProductBrand.HIE_ID = ChildNode.HIE_ID 
                                    and ProductBrand.HIN_ID = ChildNode.HIN_ID
                                    and (date(ProductBrand.P2H_VALIDFROM) <= date(@currentDateTimeBrand) or ProductBrand.P2H_VALIDFROM is Null) 
                                    and (date(ProductBrand.P2H_VALIDTILL) >= date(@currentDateTimeBrand) or ProductBrand.P2H_VALIDTILL is Null)
                                    and Exists (select 1
                                                  from TemporaryMonitoringAvailableProducts               
                                                 where TemporaryMonitoringAvailableProducts.GuID = @guId
                                                   and TemporaryMonitoringAvailableProducts.ProductID = ProductBrand.PRD_ID
                                                   and TemporaryMonitoringAvailableProducts.InitializedProduct = 1)
                                )
                 )";

        /// <summary>
        /// Same shape as the initial-products fragment, but it walks the subtree through
        /// HierarchyNode instead of BrandsHierarchyNode and requires InProductList = 1 on the
        /// session product row.
        /// </summary>
        private const string OnlyProductListMonitoringProductsStatement = /*lang=SQLite*/@"
      and exists (select 1
                    from HierarchyNode as ChildNode
                   where ChildNode.HIE_ID = Brands.HIE_ID
                     and ChildNode.HIN_IDPath like Brands.HIN_IDPath || '%'
                     and exists (select 1 
                                   from Prod2Hierarchy as ProductBrand
                                  where ProductBrand.HIE_ID = ChildNode.HIE_ID 
                                    and ProductBrand.HIN_ID = ChildNode.HIN_ID
                                    and (date(ProductBrand.P2H_VALIDFROM) <= date(@currentDateTimeBrand) or ProductBrand.P2H_VALIDFROM is Null) 
                                    and (date(ProductBrand.P2H_VALIDTILL) >= date(@currentDateTimeBrand) or ProductBrand.P2H_VALIDTILL is Null)
                                    and Exists (select 1
                                                  from TemporaryMonitoringAvailableProducts               
                                                 where TemporaryMonitoringAvailableProducts.GuID = @guId
                                                   and TemporaryMonitoringAvailableProducts.ProductID = ProductBrand.PRD_ID
                                                   and TemporaryMonitoringAvailableProducts.InProductList = 1)
                                )
                 )";

        /// <summary>
        /// Accepts a validly linked product in either of two cases. In the first, its session row
        /// has InProductList = 0. In the second, it has no session row at all. This makes it the
        /// union of the Added and NotAdded fragments below. For example, a product with a row where
        /// InProductList = 1 is rejected, while one absent from the temporary table is accepted.
        /// </summary>
        private const string OnlyAdditionalMonitoringProductsStatement = /*lang=SQLite*/@"
      and exists (select 1
                    from BrandsHierarchyNode as ChildNode
                   where ChildNode.HIE_ID = Brands.HIE_ID
                     and ChildNode.HIN_IDPath like Brands.HIN_IDPath || '%'
                     and exists (select 1 
                                   from Prod2Hierarchy as ProductBrand
                                  where ProductBrand.HIE_ID = ChildNode.HIE_ID 
                                    and ProductBrand.HIN_ID = ChildNode.HIN_ID
                                    and (date(ProductBrand.P2H_VALIDFROM) <= date(@currentDateTimeBrand) or ProductBrand.P2H_VALIDFROM is Null) 
                                    and (date(ProductBrand.P2H_VALIDTILL) >= date(@currentDateTimeBrand) or ProductBrand.P2H_VALIDTILL is Null)
                                    and ((Exists (select 1
                                                    from TemporaryMonitoringAvailableProducts               
                                                   where TemporaryMonitoringAvailableProducts.GuID = @guId
                                                     and TemporaryMonitoringAvailableProducts.ProductID = ProductBrand.PRD_ID
                                                     and TemporaryMonitoringAvailableProducts.InProductList = 0))
                                         or
                                         (not Exists (select 1
                                                        from TemporaryMonitoringAvailableProducts               
                                                       where TemporaryMonitoringAvailableProducts.GuID = @guId
                                                         and TemporaryMonitoringAvailableProducts.ProductID = ProductBrand.PRD_ID))
                                        )
                                )
                 )";

        /// <summary>
        /// Only the first branch of the additional-products test: the product must have a session
        /// row with InProductList = 0.
        /// </summary>
        private const string OnlyAdditionalAddedMonitoringProductsStatement = /*lang=SQLite*/@"
      and exists (select 1
                    from BrandsHierarchyNode as ChildNode
                   where ChildNode.HIE_ID = Brands.HIE_ID
                     and ChildNode.HIN_IDPath like Brands.HIN_IDPath || '%'
                     and exists (select 1 
                                   from Prod2Hierarchy as ProductBrand
                                  where ProductBrand.HIE_ID = ChildNode.HIE_ID 
                                    and ProductBrand.HIN_ID = ChildNode.HIN_ID
                                    and (date(ProductBrand.P2H_VALIDFROM) <= date(@currentDateTimeBrand) or ProductBrand.P2H_VALIDFROM is Null) 
                                    and (date(ProductBrand.P2H_VALIDTILL) >= date(@currentDateTimeBrand) or ProductBrand.P2H_VALIDTILL is Null)
                                    and Exists (select 1
                                                  from TemporaryMonitoringAvailableProducts               
                                                 where TemporaryMonitoringAvailableProducts.GuID = @guId
                                                   and TemporaryMonitoringAvailableProducts.ProductID = ProductBrand.PRD_ID
                                                   and TemporaryMonitoringAvailableProducts.InProductList = 0)
                               )
                 )";

        /// <summary>
        /// Only the second branch of the additional-products test: a validly linked product with no
        /// session row for this guId. The date validity on Prod2Hierarchy still applies, so links
        /// expired on the given date do not qualify.
        /// </summary>
        private const string OnlyAdditionalNotAddedMonitoringProductsStatement = /*lang=SQLite*/@"
      and exists (select 1
                    from BrandsHierarchyNode as ChildNode
                   where ChildNode.HIE_ID = Brands.HIE_ID
                     and ChildNode.HIN_IDPath like Brands.HIN_IDPath || '%'
                     and exists (select 1 
                                   from Prod2Hierarchy as ProductBrand
                                  where ProductBrand.HIE_ID = ChildNode.HIE_ID 
                                    and ProductBrand.HIN_ID = ChildNode.HIN_ID
                                    and (date(ProductBrand.P2H_VALIDFROM) <= date(@currentDateTimeBrand) or ProductBrand.P2H_VALIDFROM is Null) 
                                    and (date(ProductBrand.P2H_VALIDTILL) >= date(@currentDateTimeBrand) or ProductBrand.P2H_VALIDTILL is Null)
                                    and not Exists (select 1
                                                      from TemporaryMonitoringAvailableProducts               
                                                     where TemporaryMonitoringAvailableProducts.GuID = @guId
                                                       and TemporaryMonitoringAvailableProducts.ProductID = ProductBrand.PRD_ID)
                                 )
                 )";

        /// <summary>
        /// Same as the answered-question fragment without the QuestionID condition, so an answer to
        /// any question anywhere in the subtree is enough.
        /// </summary>
        private const string OnlyAtLeastOneAnsweredStatement = /*lang=SQLite*/@"
      and exists (select 1
                    from BrandsHierarchyNode as ChildNode
                   where ChildNode.HIE_ID = Brands.HIE_ID
                     and ChildNode.HIN_IDPath like Brands.HIN_IDPath || '%'
                     and exists (select 1 
                                   from TemporaryMonitoringAnswerProductBrandRows               
                                  where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId
                                    and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = ChildNode.HIE_ID
                                    and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = ChildNode.HIN_ID
                                    and (TemporaryMonitoringAnswerProductBrandRows.Answer is not null
                                         or TemporaryMonitoringAnswerProductBrandRows.AutomaticAnswer is not null)
                                )
                 )";

        public void FilterMonitoringProductBrandsWhereQuestionIsAnsweredInSubtree(MonitoringCategoryQuestion monitoringQuestion)
        {
            AddFilter(new Filter(OnlyWhereProductIsAnsweredStatement, new DbIntParameter("questionId", monitoringQuestion.MonitoringCategoryQuestionInternalId)));
        }

        /// <summary>
        /// Reuses the same SQL as the category-question overload. The MonitoringQuestion internal
        /// id is therefore compared against the same QuestionID column.
        /// </summary>
        public void FilterMonitoringProductBrandsWhereQuestionIsAnsweredOnCategoryInSubtree(MonitoringQuestion monitoringQuestion)
        {
            AddFilter(new Filter(OnlyWhereProductIsAnsweredStatement, new DbIntParameter("questionId", monitoringQuestion.MonitoringQuestionInternalId)));
        }

        public void FilterMonitoringProductBrandsWhereAtLeastOneQuestionIsAnsweredInSubtree()
        {
            AddFilter(new Filter(OnlyAtLeastOneAnsweredStatement));
        }

        /// <summary>
        /// Restricts to brands whose subtree has any currently linked product present in the
        /// session's available products, whatever its flags.
        /// </summary>
        public void FilterMonitoringProductsInMonitoring()
        {
            AddFilter(new Filter(OnlyMonitoringProductsInMonitoringStatement));
        }

        /// <summary>
        /// Restricts to brands whose subtree holds a session product flagged as initialized.
        /// </summary>
        public void FilterInitialMonitoringProducts()
        {
            AddFilter(new Filter(OnlyInitialMonitoringProductsStatement));
        }

        /// <summary>
        /// Restricts to brands whose subtree holds a session product flagged as being in the
        /// product list.
        /// </summary>
        public void FilterProductListMonitoringProducts()
        {
            AddFilter(new Filter(OnlyProductListMonitoringProductsStatement));
        }

        /// <summary>
        /// Covers both additional states at once, added or not yet added. It is equivalent to the
        /// union of the two cases the overload below can pick from.
        /// </summary>
        public void FilterAdditionalMonitoringProducts()
        {
            AddFilter(new Filter(OnlyAdditionalMonitoringProductsStatement));
        }

        /// <summary>
        /// Chooses one side of the additional-products split.
        /// </summary>
        public void FilterAdditionalMonitoringProducts(AdditionalMonitoringProductState state)
        {
            // Only NotAdded and Added add a filter. Any other value of state falls through the
            // switch without effect, leaving the query unrestricted by this call.
            switch (state)
            {
                case AdditionalMonitoringProductState.NotAdded: AddFilter(new Filter(OnlyAdditionalNotAddedMonitoringProductsStatement)); break;
                case AdditionalMonitoringProductState.Added: AddFilter(new Filter(OnlyAdditionalAddedMonitoringProductsStatement)); break;
            }
        }
    }
}
