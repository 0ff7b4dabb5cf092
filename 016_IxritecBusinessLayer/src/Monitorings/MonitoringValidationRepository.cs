/*
 * Validates monitoring answers held in temporary tables keyed by the answer's temporary GUID, and
 * records the outcome as HasErrors and HasWarnings flags on those rows. Custom validation
 * definitions are turned into SQL: each partial validation becomes a where condition plus the
 * joins and parameters it needs, gathered in two scratch dictionaries. The built statement is
 * cached per question and definition index, then used to flag matching rows and to report whether
 * any row matched. Mandatoriness and numeric-format checks add their own results and flag rows
 * directly. For Facings and LinearSpace questions, brand, category and codelist rows are
 * revalidated by summing child-node and product answers, writing the flags, then reading them back
 * as sums. The question list is loaded lazily once per instance, and the statement and type caches
 * live as long as the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
   internal class MonitoringValidationRepository
   {
      /// <summary>
      /// Base of every custom validation query. The alias AnswerRow is the name that all join
      /// fragments built in SetJoinStatement and the where clause built in
      /// ValidateValidationDefinition refer to, so it cannot change on its own. Joins, the GuID
      /// filter, the partial conditions and the question filter are appended to this text.
      /// </summary>
      private const string ValditationStatement = @"
         select 1 
           from TemporaryMonitoringAnswerRows as AnswerRow";

      /// <summary>
      /// Placeholder that ValidateValidationDefinition replaces with the built select-1 statement
      /// inside both UpdateValidationProductStatement and GetQuestionValidationResultStatement, so
      /// the same condition drives the flag update and the pass/fail answer.
      /// </summary>
      private const string ValidationStatementMacro = "%VALIDATION_STATEMENT%";

      /// <summary>
      /// Placeholder replaced with HasErrors when the definition's Type is Error and with
      /// HasWarnings otherwise; it appears twice in the update, once as the target column and once
      /// as the value that is OR-ed in.
      /// </summary>
      private const string ValidationFieldMacro = "%VALIDATION_FIELD%";

      /// <summary>
      /// Placeholder in the GetAll...ForAnswerValidation queries. It is replaced by an
      /// ancestor-of-product condition when a product is given, or by ' 1=1 ', which marks every
      /// row for revalidation.
      /// </summary>
      private const string OnlyProductNodesConditionMacro = "%PRODUCT_CONDITION%";

      private const string UpdateValidationProductStatement = @"
         update TemporaryMonitoringAnswerRows
         set %VALIDATION_FIELD% = (coalesce(( %VALIDATION_STATEMENT% and AnswerRow.ProductID = TemporaryMonitoringAnswerRows.ProductID), 0) or %VALIDATION_FIELD%)
         where TemporaryMonitoringAnswerRows.QuestionID = @questionToUpdate ";

      /// <summary>
      /// Placeholder in GetQuestionValidationResultStatement that receives the product filter, the
      /// non-null-answer filter or an empty string. Each path of ValidateValidationDefinition
      /// replaces it, so the literal text never reaches the database.
      /// </summary>
      private const string ProductFilterMacro = "%PRODUCT_FILTER%";

      /// <summary>
      /// Returns 1 when the built validation statement, with its filter, finds at least one row,
      /// and 0 otherwise. The caller reads it as a bool, so true means the definition's condition
      /// was met somewhere.
      /// </summary>
      private const string GetQuestionValidationResultStatement = @"
         select case
            when exists (%VALIDATION_STATEMENT%%PRODUCT_FILTER%) then 1
            else 0
         end";

      /// <summary>
      /// Reads the answer type of another question of the same monitoring definition;
      /// GetMonitoringQuestionType uses it when a partial validation refers to a question that is
      /// not yet in the type cache.
      /// </summary>
      private const string MonitoringRowStatement = @"
         select MonitoringDefRow.MTDR_AnsType as AnsType
         from MonitoringDefRow
         where MonitoringDefRow.MTD_ID = @monitoringId
           and MonitoringDefRow.MTDR_ID = @questionId";

      private const string UpdateBrandValidationStatusInTmpDb = @"
         update TemporaryMonitoringAnswerProductBrandRows
         set HasErrors = case when (
                     not coalesce(TemporaryMonitoringAnswerProductBrandRows.Answer, TemporaryMonitoringAnswerProductBrandRows.AutomaticAnswer) is null 
                     and @totalSpaceNode > cast(coalesce(TemporaryMonitoringAnswerProductBrandRows.Answer, TemporaryMonitoringAnswerProductBrandRows.AutomaticAnswer) as numeric)) then 1
                              else 0
                              end,
             HasWarnings = case when (
                     coalesce(TemporaryMonitoringAnswerProductBrandRows.Answer, TemporaryMonitoringAnswerProductBrandRows.AutomaticAnswer) is null 
                     and (select sum(cast(coalesce(ProductRow.Answer, ProductRow.AutomaticAnswer) as numeric))
                          from TemporaryMonitoringAnswerRows as ProductRow 
                               join TemporaryMonitoringAvailableProducts as TempMonAvProds
                                 on TempMonAvProds.ProductId = ProductRow.ProductId
                                and TempMonAvProds.GuID = ProductRow.GuID
                               join HierarchyNode as Brand
                                    on TempMonAvProds.BrandIdPath = Brand.HIN_IDPath
                          where ProductRow.GuID = @guId
                                and ProductRow.QuestionID = @questionId
                                and Brand.HIE_ID = TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID
                                and Brand.HIN_ID = TemporaryMonitoringAnswerProductBrandRows.ProductBrandID) >= 0) then 1
                              else 0
                              end
         where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId  
               and TemporaryMonitoringAnswerProductBrandRows.QuestionID = @questionId
               and exists (
                    select 1 
                    from MonitoringDefRow as SOSQuestion
                         join TemporaryMonitoringAnswer as Answer
                              on Answer.MonitoringID = SOSQuestion.MTD_ID
                                 and Answer.GuID = @guId
                    where SOSQuestion.MTDR_AnsType = @sosAnsType
                          and SOSQuestion.MTDR_InitType = @initType) 
               and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = @brandId 
               and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = @brandHierarchyId ";

      /// <summary>
      /// Codelist counterpart of the brand update. %PRODUCT_CODELIST_FIELD% must be replaced with
      /// the Product column that holds the codelist's key before execution, and the warning sum
      /// covers products whose column value equals the row's CodelistKey. The error rule, the
      /// warning rule and the monitoring-question guard work as in the brand version.
      /// </summary>
      private const string UpdateCodelistValidationStatusInTmpDb = @"
         update TemporaryMonitoringAnswerProductClassificationRows
         set HasErrors = case when (
                     not coalesce(TemporaryMonitoringAnswerProductClassificationRows.Answer, TemporaryMonitoringAnswerProductClassificationRows.AutomaticAnswer) is null 
                     and @totalSpaceNode > cast(coalesce(TemporaryMonitoringAnswerProductClassificationRows.Answer, TemporaryMonitoringAnswerProductClassificationRows.AutomaticAnswer) as numeric)) then 1
                              else 0
                              end,
             HasWarnings = case when (
                     coalesce(TemporaryMonitoringAnswerProductClassificationRows.Answer, TemporaryMonitoringAnswerProductClassificationRows.AutomaticAnswer) is null 
                     and (select sum(cast(coalesce(ProductRow.Answer, ProductRow.AutomaticAnswer) as numeric))
                          from TemporaryMonitoringAnswerRows as ProductRow 
                               join TemporaryMonitoringAvailableProducts as TempMonAvProds
                                 on TempMonAvProds.ProductId = ProductRow.ProductId
                                and TempMonAvProds.GuID = ProductRow.GuID
                               join Product on Product.PRD_ID = ProductRow.ProductID
                          where ProductRow.GuID = @guId
                                and ProductRow.QuestionID = @questionId
                                and %PRODUCT_CODELIST_FIELD% = TemporaryMonitoringAnswerProductClassificationRows.CodelistKey) >= 0) then 1
                              else 0
                              end
         where TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId  
               and TemporaryMonitoringAnswerProductClassificationRows.QuestionID = @questionId
               and exists (
                    select 1 
                    from MonitoringDefRow as SOSQuestion
                         join TemporaryMonitoringAnswer as Answer
                              on Answer.MonitoringID = SOSQuestion.MTD_ID
                                 and Answer.GuID = @guId
                    where SOSQuestion.MTDR_AnsType = @sosAnsType
                          and SOSQuestion.MTDR_InitType = @initType) 
               and TemporaryMonitoringAnswerProductClassificationRows.CodelistID = @codelistId 
               and TemporaryMonitoringAnswerProductClassificationRows.CodelistKey = @codelistKey ";

      /// <summary>
      /// Sums the brand flags for the temporary answer; the caller appends one of the brand
      /// filters. With no matching rows both sums are null, which the callers' int? comparisons
      /// treat as no warning and no error.
      /// </summary>
      private const string GetBrandValidation = @"
         select sum(BrandRow.HasErrors) as ErrorsSum, 
                sum(BrandRow.HasWarnings) as WarningsSum
         from TemporaryMonitoringAnswerProductBrandRows as BrandRow
         where BrandRow.GuID = @guId ";

      /// <summary>
      /// Same aggregate for codelist rows. Filters are appended by the caller, and null sums on no
      /// match are read as zero failures.
      /// </summary>
      private const string GetCodelistValidation = @"
         select sum(CodelistRow.HasErrors) as ErrorsSum, 
                sum(CodelistRow.HasWarnings) as WarningsSum
         from TemporaryMonitoringAnswerProductClassificationRows as CodelistRow
         where CodelistRow.GuID = @guId ";

      /// <summary>
      /// Narrows codelist rows to one question and one codelist item; used for per-node cached
      /// results and per-node counts.
      /// </summary>
      private const string FilterCodelistRowQuestionStatement = @"
               and CodelistRow.QuestionID = @questionId
               and CodelistRow.CodelistID = @codelistInternalId 
               and CodelistRow.CodelistKey = @codelistItemInternalId ";

      private const string FilterSubbrandsStatement = @"
               and exists (select 1
                           from HierarchyNode as CurrentBrand
                                join HierarchyNode as ChildBrand
                                     on not (CurrentBrand.HIN_ID = ChildBrand.HIN_ID)
                                        and CurrentBrand.HIE_ID = ChildBrand.HIE_ID
                                        and ChildBrand.HIN_IDPath like CurrentBrand.HIN_IDPath || '%'
                                        and ChildBrand.HIN_ID = BrandRow.ProductBrandID                                     
                           where CurrentBrand.HIE_ID = @brandHierarchyId                            
                                 and CurrentBrand.HIN_ID = @brandId)";

      /// <summary>
      /// Filters to one brand node of one question.
      /// </summary>
      private const string FilterBrandRowQuestionStatement = @"
               and BrandRow.QuestionID = @questionId
               and BrandRow.ProductBrandID = @brandId
               and BrandRow.ProductBrandHierarchyID = @brandHierarchyId";

      /// <summary>
      /// Filters to one brand node across every question of the temporary answer.
      /// </summary>
      private const string FilterBrandRowStatement = @"
               and BrandRow.ProductBrandID = @brandId
               and BrandRow.ProductBrandHierarchyID = @brandHierarchyId";

      private const string BrandWarningValidationCondition = @"
                     coalesce(TemporaryMonitoringAnswerProductBrandRows.Answer, TemporaryMonitoringAnswerProductBrandRows.AutomaticAnswer) is null 
                     and (select sum(cast(coalesce(ProductRow.Answer, ProductRow.AutomaticAnswer) as numeric))
                          from TemporaryMonitoringAnswerRows as ProductRow 
                               join TemporaryMonitoringAvailableProducts as TempMonAvProds
                                 on TempMonAvProds.ProductId = ProductRow.ProductId
                                and TempMonAvProds.GuID = ProductRow.GuID
                               join HierarchyNode as Brand
                                    on TempMonAvProds.BrandIdPath = Brand.HIN_IDPath
                          where ProductRow.GuID = @guId
                                and ProductRow.QuestionID = @questionId
                                and Brand.HIE_ID = TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID
                                and Brand.HIN_ID = TemporaryMonitoringAnswerProductBrandRows.ProductBrandID) >= 0";

      private const string CodelistTotalSpaceProductSumStatement = @"
                     select sum(cast(coalesce(ProductRow.Answer, ProductRow.AutomaticAnswer) as numeric))
                       from TemporaryMonitoringAnswerRows as ProductRow 
                       join TemporaryMonitoringAvailableProducts as TempMonAvProds
                         on TempMonAvProds.ProductId = ProductRow.ProductId
                        and TempMonAvProds.GuID = ProductRow.GuID
                       join Product on Product.PRD_ID = ProductRow.ProductID
                       join TemporaryMonitoringAnswerProductClassificationRows
                         on TemporaryMonitoringAnswerProductClassificationRows.GuID = ProductRow.GuID
                        and TemporaryMonitoringAnswerProductClassificationRows.QuestionID = ProductRow.QuestionID
                      where ProductRow.GuID = @guId
                        and ProductRow.QuestionID = @questionId
                        and %PRODUCT_CODELIST_FIELD% = TemporaryMonitoringAnswerProductClassificationRows.CodelistKey
                        and TemporaryMonitoringAnswerProductClassificationRows.CodelistID = @codelistId 
                        and TemporaryMonitoringAnswerProductClassificationRows.CodelistKey = @codelistKey";

      private const string CodelistWarningValidationCondition = @"
                     coalesce(TemporaryMonitoringAnswerProductClassificationRows.Answer, TemporaryMonitoringAnswerProductClassificationRows.AutomaticAnswer) is null 
                     and (select sum(cast(coalesce(ProductRow.Answer, ProductRow.AutomaticAnswer) as numeric))
                          from TemporaryMonitoringAnswerRows as ProductRow 
                               join TemporaryMonitoringAvailableProducts as TempMonAvProds
                                 on TempMonAvProds.ProductId = ProductRow.ProductId
                                and TempMonAvProds.GuID = ProductRow.GuID
                               join Product on Product.PRD_ID = ProductRow.ProductID
                          where ProductRow.GuID = @guId
                                and ProductRow.QuestionID = @questionId
                                and %PRODUCT_CODELIST_FIELD% = TemporaryMonitoringAnswerProductClassificationRows.CodelistKey) >= 0";

      private const string BrandErrorValidationCondition = @"
                     not coalesce(TemporaryMonitoringAnswerProductBrandRows.Answer, TemporaryMonitoringAnswerProductBrandRows.AutomaticAnswer) is null 
                     and @totalSpaceNode > cast(coalesce(TemporaryMonitoringAnswerProductBrandRows.Answer, TemporaryMonitoringAnswerProductBrandRows.AutomaticAnswer) as numeric)";

      private const string CodelistErrorValidationCondition = @"
                     not coalesce(TemporaryMonitoringAnswerProductClassificationRows.Answer, TemporaryMonitoringAnswerProductClassificationRows.AutomaticAnswer) is null 
                     and @totalSpaceNode > cast(coalesce(TemporaryMonitoringAnswerProductClassificationRows.Answer, TemporaryMonitoringAnswerProductClassificationRows.AutomaticAnswer) as numeric)";

      /// <summary>
      /// Sums answers of products whose brand path equals the path of the given node exactly, that
      /// is products linked to that node itself. Answers of products under descendant nodes are
      /// added by the recursion in GetTotalSpaceSumForBrandAsync.
      /// </summary>
      private const string BrandTotalSpaceProductSumStatement = @"
                     select sum(cast(coalesce(ProductRow.Answer, ProductRow.AutomaticAnswer) as numeric))
                          from TemporaryMonitoringAnswerRows as ProductRow
                               join TemporaryMonitoringAvailableProducts
                                 on TemporaryMonitoringAvailableProducts.ProductId = ProductRow.ProductId
                                and TemporaryMonitoringAvailableProducts.GuID = ProductRow.GuID 
                               join HierarchyNode as Brand
                                    on TemporaryMonitoringAvailableProducts.BrandIdPath = Brand.HIN_IDPath
                          where ProductRow.GuID = @guId
                                and ProductRow.QuestionID = @questionId
                                and Brand.HIE_ID = @brandHierarchyId
                                and Brand.HIN_ID = @brandId";

      /// <summary>
      /// Lists the direct child nodes (HIN_SuperID equal to the given node) that have a brand row
      /// for the question, with their answer cast to numeric, or null when neither a manual nor an
      /// automatic answer exists.
      /// </summary>
      private const string GetDirectChildBrandsWithAnswers = @"
                     select BrandRow.ProductBrandID as BrandId,
                            BrandRow.ProductBrandHierarchyID as HierarchyId,
                            cast(coalesce(BrandRow.Answer, BrandRow.AutomaticAnswer) as numeric) as Answer
                     from TemporaryMonitoringAnswerProductBrandRows as BrandRow 
                           join HierarchyNode as CurrentBrand
                              on BrandRow.ProductBrandID = CurrentBrand.HIN_ID
                                 and BrandRow.ProductBrandHierarchyID = CurrentBrand.HIE_ID
                           join HierarchyNode as ParentBrand
                              on ParentBrand.HIN_ID = CurrentBrand.HIN_SuperID
                                 and ParentBrand.HIE_ID = CurrentBrand.HIE_ID
                     where BrandRow.GuID = @guId
                           and BrandRow.QuestionID = @questionId
                           and ParentBrand.HIE_ID = @brandHierarchyId
                           and ParentBrand.HIN_ID = @brandId";

      /// <summary>
      /// Lists every brand row of the question together with a ShouldBeRevalidated flag computed
      /// from whatever replaced %PRODUCT_CONDITION%.
      /// </summary>
      private const string GetAllBrandsForAnswerValidation = @"
                     select BrandRow.ProductBrandID as BrandId,
                            BrandRow.ProductBrandHierarchyID as HierarchyId,
                            (case when %PRODUCT_CONDITION%
                                 then 1
                              else 0
                              end) as ShouldBeRevalidated
                     from TemporaryMonitoringAnswerProductBrandRows as BrandRow 
                     where BrandRow.GuID = @guId
                           and BrandRow.QuestionID = @questionId";

      /// <summary>
      /// Codelist version: lists every classification row of the question together with its
      /// revalidation flag.
      /// </summary>
      private const string GetAllCodelistsForAnswerValidation = @"
                     select CodelistRow.CodelistID as CodelistID,
                            CodelistRow.CodelistKey as CodelistKey,
                            (case when %PRODUCT_CONDITION%
                                 then 1
                              else 0
                              end) as ShouldBeRevalidated
                     from TemporaryMonitoringAnswerProductClassificationRows as CodelistRow 
                     where CodelistRow.GuID = @guId
                           and CodelistRow.QuestionID = @questionId";

      /// <summary>
      /// True when the brand row's node is a node the product is linked to through Prod2Hierarchy,
      /// or an ancestor of one; this is tested by the linked node's path starting with the row
      /// node's path.
      /// </summary>
      private const string OnlyAncestorBrandsOfProduct = @"
                           exists (select 1
                                    from HierarchyNode as CurrentBrand
                                          join HierarchyNode as BrandOfProduct
                                          on BrandOfProduct.HIN_IDPath like CurrentBrand.HIN_IDPath || '%'
                                          join Prod2Hierarchy
                                             on Prod2Hierarchy.HIN_ID = BrandOfProduct.HIN_ID
                                                and Prod2Hierarchy.HIE_ID = BrandOfProduct.HIE_ID
                                                and Prod2Hierarchy.PRD_ID = @productId
                                    where CurrentBrand.HIN_ID = BrandRow.ProductBrandID
                                          and CurrentBrand.HIE_ID = BrandRow.ProductBrandHierarchyID)";

      /// <summary>
      /// True when a Codelist entry exists with the row's CodelistID and CodelistKey.
      /// </summary>
      private const string OnlyAncestorCodelistOfProduct = @"
                           exists (select 1
                                    from Codelist as CurrentCodelist
                                    where CurrentCodelist.CL_ID = CodelistRow.CodelistID
                                          and CurrentCodelist.CL_KEY = CodelistRow.CodelistKey)";

      /// <summary>
      /// Sums answers of products whose PRC_ID is the given category itself; answers from
      /// subcategories are added by the recursion in GetTotalSpaceSumForCategoryAsync.
      /// </summary>
      private const string CategoryTotalSpaceProductSumStatement = @"
                     select sum(cast(coalesce(ProductRow.Answer, ProductRow.AutomaticAnswer) as numeric))
                          from TemporaryMonitoringAnswerRows as ProductRow 
                               join Product
                                    on ProductRow.ProductID = Product.PRD_ID
                               join ProdCat
                                    on ProdCat.PRC_ID = Product.PRC_ID
                          where ProductRow.GuID = @guId
                                and ProductRow.QuestionID = @questionId
                                and ProdCat.PRC_ID = @categoryId";

      private const string GetDirectChildCategoriesWithAnswers = @"
                     select CategoryRow.ProductCategoryID as CategoryId,
                            cast(coalesce(CategoryRow.Answer, CategoryRow.AutomaticAnswer) as numeric) as Answer
                     from TemporaryMonitoringAnswerProductCategoryRows as CategoryRow 
                           join ProdCat as CurrentCategory
                              on CategoryRow.ProductCategoryID = CurrentCategory.PRC_ID
                           join ProdCat as ParentCategory
                              on ParentCategory.PRC_ID = CurrentCategory.PRC_Super_ID
                     where CategoryRow.GuID = @guId
                           and CategoryRow.QuestionID = @questionId
                           and ParentCategory.PRC_ID = @categoryId";

      /// <summary>
      /// Lists every category row of the question together with its revalidation flag.
      /// </summary>
      private const string GetAllCategoriesForAnswerValidation = @"
                     select CategoryRow.ProductCategoryID as CategoryId,
                            (case when %PRODUCT_CONDITION%
                                 then 1
                              else 0
                              end) as ShouldBeRevalidated
                     from TemporaryMonitoringAnswerProductCategoryRows as CategoryRow 
                     where CategoryRow.GuID = @guId
                           and CategoryRow.QuestionID = @questionId";

      /// <summary>
      /// True when the row's category is the product's category or one of its ancestors, tested by
      /// the product category's path starting with the row category's path.
      /// </summary>
      private const string OnlyAncestorCategoriesOfProduct = @"
                           exists (select 1
                                    from ProdCat as CurrentCategory
                                          join ProdCat as CategoryOfProduct
                                          on CategoryOfProduct.PRC_IDPath like CurrentCategory.PRC_IDPath || '%'
                                          join Product
                                             on Product.PRD_ID = @productId
                                                and Product.PRC_ID = CategoryOfProduct.PRC_ID
                                    where CurrentCategory.PRC_ID = CategoryRow.ProductCategoryID)";

      private const string UpdateCategoryValidationStatusInTmpDb = @"
         update TemporaryMonitoringAnswerProductCategoryRows
         set HasErrors = case when (
                     not coalesce(TemporaryMonitoringAnswerProductCategoryRows.Answer, TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer) is null 
                     and @totalSpace > cast(coalesce(TemporaryMonitoringAnswerProductCategoryRows.Answer, TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer) as numeric)) then 1
                              else 0
                              end,
             HasWarnings = case when (
                     coalesce(TemporaryMonitoringAnswerProductCategoryRows.Answer, TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer) is null 
                     and (select sum(cast(coalesce(ProductRow.Answer, ProductRow.AutomaticAnswer) as numeric))
                          from TemporaryMonitoringAvailableProducts as TmpAvailProducts
                              join TemporaryMonitoringAnswerRows as ProductRow 
                                on ProductRow.GuID = TmpAvailProducts.GuID
                               and ProductRow.ProductID = TmpAvailProducts.ProductID
                              join ProdCat 
                                    on TmpAvailProducts.CategoryIdPath = ProdCat.PRC_IDPath
                          where TmpAvailProducts.GuID = @guId
                                and ProductRow.QuestionID = @questionId
                                and ProdCat.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID) >= 0) then 1
                              else 0
                              end
         where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId  
               and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @questionId
               and exists (
                    select 1 
                    from MonitoringDefRow as SOSQuestion
                         join TemporaryMonitoringAnswer as Answer
                              on Answer.MonitoringID = SOSQuestion.MTD_ID
                                 and Answer.GuID = @guId
                    where SOSQuestion.MTDR_AnsType = @sosAnsType
                          and SOSQuestion.MTDR_InitType = @initType) 
               and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = @categoryId";

      /// <summary>
      /// Sums category flags for the temporary answer; filters are appended by the callers.
      /// </summary>
      private const string GetCategoryValidation = @"
         select sum(CategoryRow.HasErrors) as ErrorsSum, 
                sum(CategoryRow.HasWarnings) as WarningsSum
         from TemporaryMonitoringAnswerProductCategoryRows as CategoryRow
         where CategoryRow.GuID = @guId ";

      /// <summary>
      /// Restricts to one category row of one question.
      /// </summary>
      private const string FilterCategoryRowQuestionStatement = @"
               and CategoryRow.QuestionID = @questionId
               and CategoryRow.ProductCategoryID = @categoryId ";

      /// <summary>
      /// Restricts to one category across all questions of the temporary answer.
      /// </summary>
      private const string FilterCategoryRowStatement = @"
               and CategoryRow.ProductCategoryID = @categoryId ";

      private const string FilterSubcategoriesStatement = @"
               and exists (select 1
                           from ProdCat as CurrentCat
                                join ProdCat as ParentCat
                                     on ParentCat.PRC_ID = @categoryId
                                        and not(ParentCat.PRC_ID = CurrentCat.PRC_ID)
                                        and CurrentCat.PRC_IDPath like ParentCat.PRC_IDPath || '%'
                           where CurrentCat.PRC_ID = CategoryRow.ProductCategoryID)";

      private const string CategoryWarningValidationCondition = @"
                     coalesce(TemporaryMonitoringAnswerProductCategoryRows.Answer, TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer) is null 
                     and (select sum(cast(coalesce(ProductRow.Answer, ProductRow.AutomaticAnswer) as numeric))
                          from TemporaryMonitoringAvailableProducts as TmpAvailProducts
                              join TemporaryMonitoringAnswerRows as ProductRow 
                                on ProductRow.GuID = TmpAvailProducts.GuID
                               and ProductRow.ProductID = TmpAvailProducts.ProductID
                              join ProdCat 
                                    on TmpAvailProducts.CategoryIdPath = ProdCat.PRC_IDPath
                          where TmpAvailProducts.GuID = @guId
                                and ProductRow.QuestionID = @questionId
                                and ProdCat.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID) >= 0";

      private const string CategoryErrorValidationCondition = @"
                     not coalesce(TemporaryMonitoringAnswerProductCategoryRows.Answer, TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer) is null 
                     and @totalSpace > cast(coalesce(TemporaryMonitoringAnswerProductCategoryRows.Answer, TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer) as numeric)";

      /// <summary>
      /// Sums product answer-row flags over the available products of the temporary answer, across
      /// every question. The left join keeps products without answer rows, whose null flags the sum
      /// ignores. Callers append a category, brand or codelist filter, or none.
      /// </summary>
      private const string GetProductValidationStatement = @"
         select sum(ProductRow.HasErrors) as ErrorsSum,
                sum(ProductRow.HasWarnings) as WarningsSum
         from TemporaryMonitoringAvailableProducts as TmpAvailProducts
         left outer join TemporaryMonitoringAnswerRows as ProductRow
                      on ProductRow.GuID = TmpAvailProducts.GuID
                     and ProductRow.ProductId = TmpAvailProducts.ProductId
         where TmpAvailProducts.GuID = @guId ";

      private const string FilterProductsInCategoryStatement = @"
               and exists (select 1
                           from ProdCat
                           where ProdCat.PRC_ID = @categoryId
                                 and TmpAvailProducts.CategoryIdPath like ProdCat.PRC_IDPath || '%')";

      private const string FilterProductsInBrandStatement = @"
               and exists (select 1
                           from Prod2Hierarchy
                                join HierarchyNode
                                     on Prod2Hierarchy.HIE_ID = HierarchyNode.HIE_ID
                                        and Prod2Hierarchy.HIN_ID = HierarchyNode.HIN_ID
                           where Prod2Hierarchy.HIN_ID = @brandId
                                 and Prod2Hierarchy.HIE_ID = @brandHierarchyId
                                 and TmpAvailProducts.BrandIdPath like HierarchyNode.HIN_IDPath || '%')";

      private static readonly string FilterProductsInCodelistStatement = @"
               and exists (select 1
                           from Product
                           where TmpAvailProducts.ProductId = Product.PRD_ID
                           and @codelistitemInternalId = (case(@codelistInternalId)
                                                               when " + (int)CodelistItemId.ProductCodelist1 + @" then Product.PRD_CL1
                                                               when " + (int)CodelistItemId.ProductCodelist2 + @" then Product.PRD_CL2
                                                               when " + (int)CodelistItemId.ProductCodelist3 + @" then Product.PRD_CL3
                                                               when " + (int)CodelistItemId.ProductCodelist4 + @" then Product.PRD_CL4
                                                               when " + (int)CodelistItemId.ProductCodelist5 + @" then Product.PRD_CL5
                                                               when " + (int)CodelistItemId.ProductCodelist6 + @" then Product.PRD_CL6
                                                               when " + (int)CodelistItemId.ProductCodelist7 + @" then Product.PRD_CL7
                                                               when " + (int)CodelistItemId.ProductCodelist8 + @" then Product.PRD_CL8
                                                               when " + (int)CodelistItemId.ProductCodelist9 + @" then Product.PRD_CL9
                                                               when " + (int)CodelistItemId.ProductCodelist10 + @" then Product.PRD_CL10
                                                               when " + (int)CodelistItemId.ProductCodelist11 + @" then Product.PRD_CL11
                                                               when " + (int)CodelistItemId.ProductCodelist12 + @" then Product.PRD_CL12
                                                     end))";

      private const string IsSOSCalculatedFromTypeQuestionStatement = @"
                    select 1 
                    from MonitoringDefRow as SOSQuestion
                         join TemporaryMonitoringAnswer as Answer
                              on Answer.MonitoringID = SOSQuestion.MTD_ID
                                 and Answer.GuID = @guId
                    where SOSQuestion.MTDR_AnsType = @sosAnsType
                          and SOSQuestion.MTDR_InitType = @initType";

      /// <summary>
      /// Clears both flags of the question's answer rows so the later OR-based updates start from
      /// null; ResetQuestionValidationInTmpTable appends a product filter when a single product is
      /// validated.
      /// </summary>
      private const string ResetQuestionValidationStatement = @"
         update TemporaryMonitoringAnswerRows
         set HasErrors = null,
             HasWarnings = null
         where TemporaryMonitoringAnswerRows.GuID = @guId
               and TemporaryMonitoringAnswerRows.QuestionID = @questionId ";

      /// <summary>
      /// Returns product id and effective answer, manual first and automatic otherwise, for the
      /// rows of one question that have an answer; used by format validation over all products.
      /// </summary>
      private const string AllMonitoringAnsweredRowsStatement = @"
         select TemporaryMonitoringAnswerRows.ProductID as ProductID,
                coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as Answer
           from TemporaryMonitoringAnswerRows
          where TemporaryMonitoringAnswerRows.GuID = @guId  
            and TemporaryMonitoringAnswerRows.QuestionID = @questionId
            and coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) is not null";


      private const string UpdateErrorsValidationProductStatement = @"
         update TemporaryMonitoringAnswerRows
            set HasErrors = @hasErrors or HasErrors
          where TemporaryMonitoringAnswerRows.GuID = @guId  
            and TemporaryMonitoringAnswerRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerRows.ProductID = @productId";

      private const string AllAnswersForQuestionAndAvailableProductsStatement = @"
         select TemporaryMonitoringAvailableProducts.ProductID as ProductID,
                TemporaryMonitoringAnswerRows.QuestionID as QuestionId,
                coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as Answer
           from TemporaryMonitoringAvailableProducts
left outer join TemporaryMonitoringAnswerRows
             on TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
            and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
            and TemporaryMonitoringAnswerRows.QuestionID = @questionId
          where TemporaryMonitoringAvailableProducts.GuID = @guId";

      /// <summary>
      /// Correlated condition meant to be placed inside a query that supplies
      /// TemporaryMonitoringAvailableProducts. It yields a row when a question of the monitoring
      /// with bit 1 of MTDR_Flags set has neither manual nor automatic answer for the product, and
      /// that question either has no parent or its MTDR_Condition, with spaces removed, equals the
      /// parent-answer condition text built from the parent row's effective answer.
      /// </summary>
      internal const string OnlyNotAnsweredProductsOfMandatoryQuestions = @"
         select 1
           from TemporaryMonitoringAnswer
           join MonitoringDefRow
             on MonitoringDefRow.MTD_ID = TemporaryMonitoringAnswer.MonitoringID
            and (MonitoringDefRow.MTDR_Flags & 1) = 1
left outer join TemporaryMonitoringAnswerRows
             on TemporaryMonitoringAnswerRows.Guid = TemporaryMonitoringAvailableProducts.GuID
            and TemporaryMonitoringAnswerRows.QuestionId = MonitoringDefRow.MTDR_ID 
            and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
left outer join MonitoringDefRow as MonitoringDefRowSuper
             on MonitoringDefRowSuper.MTD_ID = MonitoringDefRow.MTD_ID
            and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRow.MTDR_SuperID
left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
             on TmpMonitoringAnswerRows.Guid = TemporaryMonitoringAvailableProducts.GuID
            and TmpMonitoringAnswerRows.QuestionId = MonitoringDefRowSuper.MTDR_ID 
            and TmpMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
          where TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID
            and TemporaryMonitoringAnswerRows.Answer is null
            and TemporaryMonitoringAnswerRows.AutomaticAnswer is null
            and (    MonitoringDefRowSuper.MTDR_ID is null
                 or
                     replace(MonitoringDefRow.MTDR_Condition, ' ', '') = replace(' and  (%PARENT_ANSWER% = (''' || coalesce(TmpMonitoringAnswerRows.Answer,TmpMonitoringAnswerRows.AutomaticAnswer) || ''') ) ', ' ', '')
                )";

      /// <summary>
      /// Resolves a GenInfo type code and reference table to its internal id and answer format,
      /// taking the first match ordered by group and then description.
      /// </summary>
      private const string GetGenInfoQuestionTypeStatement = @"
         select GIT_ID as GiInternalId,
                GIT_Ans as Format
           from GenInfoT
          where GIT_Typ = @gitType
            and GIT_RefTab = @refTab
          order by GIT_Group asc, GIT_Desc asc limit 1";

      /// <summary>
      /// Keys for join fragments. The member names become SQL table names or alias prefixes through
      /// ToString and are matched with Equals or Contains in SetJoinStatement; the alias text must
      /// also match the column expressions built in GetColumnValueStatement, so renaming a member
      /// changes the generated SQL.
      /// </summary>
      private enum TableName
      {
         TemporaryMonitoringAnswerRows,
         MonitoringLastAnswer,
         Product,
         ProductST,
         ListedProducts,
         MinimumMustListProductsInternal,
         MarkActRow,
         GenInfo
      }

      /// <summary>
      /// Source of the current answer's context: temporary GUID, monitoring, user, customer, sales
      /// team and campaign ids, plus the temporary storage and the question-availability checks.
      /// </summary>
      private readonly EditableMonitoringAnswerStorageProxy _editableMonitoringAnswerStorageProxy;

      /// <summary>
      /// Scratch map from table alias to join SQL for the definition being built, keyed so that
      /// several partial validations reading the same table share one join. Cleared by
      /// ResetValidations at the start of each definition.
      /// </summary>
      private readonly Dictionary<string, string> _listJoinTableName;

      /// <summary>
      /// Scratch map from parameter name to parameter for the definition being built. Shared names
      /// such as guId or customerId are added once, guarded by ContainsKey; value parameters use
      /// Add directly and rely on names that are unique per question and partial index.
      /// </summary>
      private readonly Dictionary<string, DbParameter> _dbParamters;

      /// <summary>
      /// Cache from question id to data type, fed by GetQuestionValidation and by database lookups,
      /// so answers of referenced questions are cast by their own type.
      /// </summary>
      private readonly Dictionary<int, MonitoringQuestionDataType> _monitoringQuestionTypes;

      /// <summary>
      /// Built validation statement per key of the form Q{question}I{definition index}. It is kept
      /// for the instance's lifetime, so a definition's SQL, and the side calls made while building
      /// its joins, are produced only on its first evaluation.
      /// </summary>
      private readonly Dictionary<string, string> _questionsConditionStatement;

      /// <summary>
      /// Parameter list captured with each cached statement. Callers copy it before adding per-call
      /// parameters, so the stored list stays unchanged, and parameter values such as customer or
      /// campaign ids remain those current when the statement was first built.
      /// </summary>
      private readonly Dictionary<string, List<DbParameter>> _questionsDbParameterStatement;

      /// <summary>
      /// Questions of the monitoring, loaded on first access using the MonitoringId current at that
      /// moment and reused afterwards.
      /// </summary>
      private readonly Lazy<MonitoringQuestionCollection> _monitoringQuestionCollection;

      /// <summary>
      /// Only allocates the caches; no database access happens until a method first touches the
      /// question collection or runs a query.
      /// </summary>
      internal MonitoringValidationRepository(EditableMonitoringAnswerStorageProxy editableMonitoringAnswerStorageProxy)
      {
         _editableMonitoringAnswerStorageProxy = editableMonitoringAnswerStorageProxy;
         _listJoinTableName = new Dictionary<string, string>();
         _dbParamters = new Dictionary<string, DbParameter>();
         _monitoringQuestionTypes = new Dictionary<int, MonitoringQuestionDataType>();
         _questionsConditionStatement = new Dictionary<string, string>();
         _questionsDbParameterStatement = new Dictionary<string, List<DbParameter>>();
         _monitoringQuestionCollection = new Lazy<MonitoringQuestionCollection>(() =>
         {
            var result = new MonitoringQuestionCollection(_editableMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringId);
            result.LoadItems();
            return result;
         });
      }

      /// <summary>
      /// Validates every question that has validations or is mandatory, over all products, and
      /// folds the outcome into the given answer validation. At most one answer-level result is
      /// added: it starts as Warning and is upgraded to Error in place, and the first question
      /// whose Result is false stops the loop. For example, a warning on question A followed by an
      /// error on question B leaves one Error result, and the questions after B are not visited.
      /// </summary>
      internal MonitoringAnswerValidation GetAnswerValidationProducts(MonitoringAnswerValidation monitoringAnswerValidation)
      {
         MonitoringAnswerValidationResult monitoringAnswerValidationResult = null;
         // Questions that have no Validations and are not mandatory are skipped entirely, so their
         // format checks do not run on this path.
         foreach (var monitoringQuestion in _monitoringQuestionCollection.Value.Where(x => x != null && 
            (x.Validations != null || x.IsMandatory)))
         {
            // A null product validates every product row of the question and rewrites that
            // question's flags in the temporary table as a side effect.
            var monitoringQuestionValidation = GetQuestionValidation(monitoringQuestion, null);
            if (monitoringQuestionValidation.FailedValidations.Any())
            {
               // A false Result with failures is treated as an error; failures with a true Result
               // are treated as warnings.
               if (!monitoringQuestionValidation.Result)
               {
                  if (monitoringAnswerValidationResult == null)
                  {
                     monitoringAnswerValidationResult = new MonitoringAnswerValidationResult(ValidationResultType.Error, MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed);
                     monitoringAnswerValidation.AddFailedValidation(monitoringAnswerValidationResult);
                  }
                  else
                  {
                     // A warning result already exists, so it is promoted instead of adding a
                     // second result.
                     monitoringAnswerValidationResult.Type = ValidationResultType.Error;
                  }

                  // Stops at the first erroring question; later questions are neither validated
                  // nor have their temporary flags refreshed in this call.
                  break;
               }

               // Only the first warning creates a result; further warnings leave the single
               // Warning result as it is.
               if (monitoringAnswerValidationResult == null)
               {
                  monitoringAnswerValidationResult = new MonitoringAnswerValidationResult(ValidationResultType.Warning, MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed);
                  monitoringAnswerValidation.AddFailedValidation(monitoringAnswerValidationResult);
               }
            }
         }

         return monitoringAnswerValidation;
      }

      /// <summary>
      /// Validates Facings and LinearSpace questions on the nodes of the chosen hierarchy and adds
      /// one answer-level result per question with failures, Error when Result is false and Warning
      /// otherwise. Unlike GetAnswerValidationProducts it neither merges results nor stops early. A
      /// non-null product limits recalculation to that product's nodes, while the stored flags of
      /// every node are still read back.
      /// </summary>
      internal MonitoringAnswerValidation GetAnswerValidationHierarchy(MonitoringDefaultHierarchyType hierarchyType, Product product)
      {
         var monitoringAnswerValidation = new MonitoringAnswerValidation();
         foreach (var question in _monitoringQuestionCollection.Value
            .Where(q => q != null && 
                       (q.DataType == MonitoringQuestionDataType.Facings ||
                        q.DataType == MonitoringQuestionDataType.LinearSpace)))
         {
            var questionValidation = GetQuestionValidationOnHierarchyNodes(question, hierarchyType, product);
            if (questionValidation.FailedValidations.Any())
            {
               if (!questionValidation.Result)
               {
                  monitoringAnswerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(
                     ValidationResultType.Error,
                     MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
               }
               else
               {
                  monitoringAnswerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(
                     ValidationResultType.Warning,
                     MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
               }
            }
         }

         return monitoringAnswerValidation;
      }

      /// <summary>
      /// Evaluates one question for one product, or for all products when monitoringProduct is
      /// null, and returns the failures found. The order matters: flags are reset first, then each
      /// custom definition ORs its flag in, then mandatoriness and numeric format may set
      /// HasErrors, so nothing written by the later steps is wiped by the reset.
      /// </summary>
      internal MonitoringQuestionValidation GetQuestionValidation(MonitoringQuestion question, EditableMonitoringProduct monitoringProduct)
      {
         var productInternalId = monitoringProduct?.ProductInternalId;
         // Registers the type so partial validations of other questions that reference this one
         // resolve it without a database lookup.
         if (!_monitoringQuestionTypes.ContainsKey(question.MonitoringQuestionInternalId))
         {
            _monitoringQuestionTypes.Add(question.MonitoringQuestionInternalId, question.DataType);
         }

         var monitoringQuestionValidation = new MonitoringQuestionValidation();
         // Definition index, part of the statement cache key; definitions must keep the same order
         // between calls for cached statements to line up with them. The first definition gets
         // index 0 because of the post-increment.
         var indexValidation = 0;
         // Clears flags before the definitions run; without it a flag set by an earlier validation
         // would survive, because each definition's update only ORs new matches in.
         ResetQuestionValidationInTmpTable(question, productInternalId);

         foreach (var monitoringQuestionCustomValidationDefinition in question.MonitoringQuestionCustomValidationDefinitions)
         {
            // True means the definition's condition matched at least one row, which is recorded as
            // a custom failure carrying the definition's type, text and partial validations.
            if (ValidateValidationDefinition(question, productInternalId, 
                                             monitoringQuestionCustomValidationDefinition, indexValidation++))
            {
               MonitoringQuestionValidationResult monitoringQuestionValidationResult =
                  new MonitoringQuestionValidationResult(monitoringQuestionCustomValidationDefinition.Type,
                     MonitoringQuestionValidationFailure.Custom,
                     monitoringQuestionCustomValidationDefinition.ValidationText,
                     monitoringQuestionCustomValidationDefinition.PartialValidations);

               monitoringQuestionValidation.AddFailedValidation(monitoringQuestionValidationResult);
            }
         }

         // Both checks add results to the same object and may insert or update answer rows with
         // HasErrors set.
         ValidateQuestionMandatoriness(question, monitoringProduct, monitoringQuestionValidation);
         ValidateAnswerFormat(question, monitoringProduct, monitoringQuestionValidation);

         return monitoringQuestionValidation;
      }

      /// <summary>
      /// Recomputes the flags of one brand row of a Facings or LinearSpace question against
      /// totalSpaceForNode; other data types are ignored and nothing is written.
      /// </summary>
      internal void UpdateCachedQuestionValidationOnBrand(MonitoringQuestion question, int brandInternalId, int brandHierarchyId, decimal totalSpaceForNode)
      {
         if (question.DataType == MonitoringQuestionDataType.Facings ||
             question.DataType == MonitoringQuestionDataType.LinearSpace)
         {
            // 6 for Facings and 7 for LinearSpace, the only two types that reach here; the value
            // is compared with MTDR_InitType in the update's guard.
            int initType = question.DataType == MonitoringQuestionDataType.Facings ? 6 : 7;

            var dbParams = new DbParameter[] {
               new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("sosAnsType", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
               new DbIntParameter("initType", initType),
               new DbDecimalParameter("totalSpaceNode", totalSpaceForNode),
               new DbIntParameter("brandId", brandInternalId),
               new DbIntParameter("brandHierarchyId", brandHierarchyId) };

            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBrandValidationStatusInTmpDb,
               cacheCommand: true,
               parameters: dbParams);
         }
      }

      /// <summary>
      /// Codelist counterpart of the brand update. The codelist id is cast to CodelistItemId and
      /// mapped to the Product column that holds its keys, which is substituted textually into the
      /// statement before execution.
      /// </summary>
      internal void UpdateCachedQuestionValidationOnCodelist(
         MonitoringQuestion question, int codelistInternalId, int codelistItemInternalId, decimal totalSpaceForNode)
      {
         if (question.DataType == MonitoringQuestionDataType.Facings ||
             question.DataType == MonitoringQuestionDataType.LinearSpace)
         {
            int initType = question.DataType == MonitoringQuestionDataType.Facings ? 6 : 7;

            var dbParams = new DbParameter[] {
               new DbGuidParameter("guId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("sosAnsType", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
               new DbIntParameter("initType", initType),
               new DbDecimalParameter("totalSpaceNode", totalSpaceForNode),
               new DbIntParameter("codelistId", codelistInternalId),
               new DbIntParameter("codelistKey", codelistItemInternalId) };

            // The mapped column name is spliced into the SQL text, not passed as a parameter, so
            // it must be a valid column of Product.
            var productCodelistColumn = ((CodelistItemId)codelistInternalId).ToProductCodelistColumn();
            var codelistStament = UpdateCodelistValidationStatusInTmpDb.Replace("%PRODUCT_CODELIST_FIELD%", productCodelistColumn);

            DatabaseContext.Current.Database.ExecuteNonQuery(codelistStament,
               cacheCommand: true,
               parameters: dbParams);
         }
      }

      /// <summary>
      /// Reads the stored flags of one brand node for one question and turns them into
      /// question-level failures: a positive warning sum adds TotalSpaceNotDefined as Warning, a
      /// positive error sum adds TotalSpaceSumNotValid as Error, and both can be present. For other
      /// data types, or when the sums are null, the returned validation has no failures.
      /// </summary>
      internal MonitoringQuestionValidation GetCachedQuestionValidationOnBrand(
         MonitoringQuestion question,
         int brandInternalId,
         int brandHierarchyId)
      {
         MonitoringQuestionValidation questionValidation = new MonitoringQuestionValidation();
         if (question.DataType == MonitoringQuestionDataType.Facings ||
             question.DataType == MonitoringQuestionDataType.LinearSpace)
         {
            var dbParams = new DbParameter[] {
               new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("brandId", brandInternalId),
               new DbIntParameter("brandHierarchyId", brandHierarchyId) };

            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetBrandValidation + FilterBrandRowQuestionStatement,
               cacheCommand: false,
               parameters: dbParams))
            {
               if (row != null)
               {
                  // GetIntValue yields int?, and the lifted comparison null > 0 is false, so a
                  // node without rows produces no failure.
                  var warnings = row.GetIntValue("WarningsSum");
                  var validationWarning = (warnings > 0);
                  var errors = row.GetIntValue("ErrorsSum");
                  var validationError = (errors > 0);

                  if (validationWarning)
                  {
                     questionValidation.AddFailedValidation(new MonitoringQuestionValidationResult(ValidationResultType.Warning,
                                                            MonitoringQuestionValidationFailure.TotalSpaceNotDefined,
                                                            string.Empty,
                                                            new List<MonitoringQuestionPartialValidation>()));
                  }

                  if (validationError)
                  {
                     questionValidation.AddFailedValidation(new MonitoringQuestionValidationResult(ValidationResultType.Error,
                                                            MonitoringQuestionValidationFailure.TotalSpaceSumNotValid,
                                                            string.Empty,
                                                            new List<MonitoringQuestionPartialValidation>()));
                  }
               }
            }
         }
         return questionValidation;
      }

      /// <summary>
      /// Codelist version of GetCachedQuestionValidationOnBrand, filtered by codelist id, codelist
      /// item and question.
      /// </summary>
      internal MonitoringQuestionValidation GetCachedQuestionValidationOnCodelist(
         MonitoringQuestion question,
         int codelistInternalId,
         int codelistItemInternalId)
      {
         MonitoringQuestionValidation questionValidation = new MonitoringQuestionValidation();
         if (question.DataType == MonitoringQuestionDataType.Facings ||
             question.DataType == MonitoringQuestionDataType.LinearSpace)
         {
            var dbParams = new DbParameter[] {
               new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("codelistInternalId", codelistInternalId),
               new DbIntParameter("codelistItemInternalId", codelistItemInternalId) };

            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetCodelistValidation + FilterCodelistRowQuestionStatement,
               cacheCommand: false,
               parameters: dbParams))
            {
               if (row != null)
               {
                  var warnings = row.GetIntValue("WarningsSum");
                  var validationWarning = (warnings > 0);
                  var errors = row.GetIntValue("ErrorsSum");
                  var validationError = (errors > 0);

                  if (validationWarning)
                  {
                     questionValidation.AddFailedValidation(new MonitoringQuestionValidationResult(ValidationResultType.Warning,
                                                            MonitoringQuestionValidationFailure.TotalSpaceNotDefined,
                                                            string.Empty,
                                                            new List<MonitoringQuestionPartialValidation>()));
                  }

                  if (validationError)
                  {
                     questionValidation.AddFailedValidation(new MonitoringQuestionValidationResult(ValidationResultType.Error,
                                                            MonitoringQuestionValidationFailure.TotalSpaceSumNotValid,
                                                            string.Empty,
                                                            new List<MonitoringQuestionPartialValidation>()));
                  }
               }
            }
         }
         return questionValidation;
      }

      /// <summary>
      /// Category version of GetCachedQuestionValidationOnBrand, filtered by category and question.
      /// </summary>
      internal MonitoringQuestionValidation GetCachedQuestionValidationOnCategory(
         MonitoringQuestion question,
         int categoryInternalId)
      {
         MonitoringQuestionValidation questionValidation = new MonitoringQuestionValidation();
         if (question.DataType == MonitoringQuestionDataType.Facings ||
             question.DataType == MonitoringQuestionDataType.LinearSpace)
         {
            var dbParams = new DbParameter[] {
               new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("categoryId", categoryInternalId) };

            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetCategoryValidation + FilterCategoryRowQuestionStatement,
               cacheCommand: true,
               parameters: dbParams))
            {
               if (row != null)
               {
                  var warnings = row.GetIntValue("WarningsSum");
                  var validationWarning = (warnings > 0);
                  var errors = row.GetIntValue("ErrorsSum");
                  var validationError = (errors > 0);

                  if (validationWarning)
                  {
                     questionValidation.AddFailedValidation(new MonitoringQuestionValidationResult(ValidationResultType.Warning,
                                                            MonitoringQuestionValidationFailure.TotalSpaceNotDefined,
                                                            string.Empty,
                                                            new List<MonitoringQuestionPartialValidation>()));
                  }

                  if (validationError)
                  {
                     questionValidation.AddFailedValidation(new MonitoringQuestionValidationResult(ValidationResultType.Error,
                                                            MonitoringQuestionValidationFailure.TotalSpaceSumNotValid,
                                                            string.Empty,
                                                            new List<MonitoringQuestionPartialValidation>()));
                  }
               }
            }
         }

         return questionValidation;
      }

      /// <summary>
      /// Aggregates the stored flags of one category's rows across all questions into at most two
      /// answer-level results, one Warning and one Error.
      /// </summary>
      internal MonitoringAnswerValidation GetValidationOnCategory(int categoryInternalId)
      {
         MonitoringAnswerValidation answerValidation = new MonitoringAnswerValidation();
         var dbParams = new DbParameter[] {
            new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("categoryId", categoryInternalId) };

         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetCategoryValidation + FilterCategoryRowStatement,
            cacheCommand: true,
            parameters: dbParams))
         {
            // An aggregate without GROUP BY returns exactly one row, so the row is read without a
            // null check; with no matching rows both sums are null and nothing is added.
            var warnings = row.GetIntValue("WarningsSum");
            var validationWarning = (warnings > 0);
            var errors = row.GetIntValue("ErrorsSum");
            var validationError = (errors > 0);

            if (validationWarning)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Warning,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }

            if (validationError)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Error,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }
         }

         return answerValidation;
      }

      /// <summary>
      /// Recomputes the flags of one category row of a Facings or LinearSpace question against
      /// totalSpaceNode, with the same type guard and init-type choice as the brand version.
      /// </summary>
      internal void UpdateCachedQuestionValidationOnCategory(MonitoringQuestion question, int categoryInternalId, decimal totalSpaceNode)
      {
         if (question.DataType == MonitoringQuestionDataType.Facings ||
             question.DataType == MonitoringQuestionDataType.LinearSpace)
         {
            int initType = question.DataType == MonitoringQuestionDataType.Facings ? 6 : 7;

            var statement = UpdateCategoryValidationStatusInTmpDb;
            var dbParams = new DbParameter[] {
               new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("sosAnsType", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
               new DbDecimalParameter("totalSpace", totalSpaceNode),
               new DbIntParameter("initType", initType),
               new DbIntParameter("categoryId", categoryInternalId) };

            DatabaseContext.Current.Database.ExecuteNonQuery(statement,
               cacheCommand: true,
               parameters: dbParams);
         }
      }

      /// <summary>
      /// Same aggregation as GetValidationOnCategory, but over the strict subcategories of the
      /// given category and not the category itself.
      /// </summary>
      internal MonitoringAnswerValidation GetHierarchyValidationOnCategory(int categoryInternalId)
      {
         MonitoringAnswerValidation answerValidation = new MonitoringAnswerValidation();
         var dbParams = new DbParameter[] {
            new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("categoryId", categoryInternalId) };

         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetCategoryValidation + FilterSubcategoriesStatement,
            cacheCommand: true,
            parameters: dbParams))
         {
            var warnings = row.GetIntValue("WarningsSum");
            var validationWarning = (warnings > 0);
            var errors = row.GetIntValue("ErrorsSum");
            var validationError = (errors > 0);

            if (validationWarning)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Warning,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }

            if (validationError)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Error,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }
         }

         return answerValidation;
      }

      /// <summary>
      /// Aggregates product answer-row flags, across all questions, for available products in the
      /// category or any of its subcategories.
      /// </summary>
      internal MonitoringAnswerValidation GetProductValidationOnCategory(int categoryInternalId)
      {
         MonitoringAnswerValidation answerValidation = new MonitoringAnswerValidation();
         var dbParams = new DbParameter[] {
            new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("categoryId", categoryInternalId) };

         var statementStatus = GetProductValidationStatement + FilterProductsInCategoryStatement;

         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(statementStatus,
            cacheCommand: true,
            parameters: dbParams))
         {
            var warnings = row.GetIntValue("WarningsSum");
            var validationWarning = (warnings > 0);
            var errors = row.GetIntValue("ErrorsSum");
            var validationError = (errors > 0);

            if (validationWarning)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Warning,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }

            if (validationError)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Error,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }
         }

         return answerValidation;
      }

      /// <summary>
      /// Aggregates the flags of one brand node's rows across all questions.
      /// </summary>
      internal MonitoringAnswerValidation GetValidationOnBrand(int brandInternalId, int brandHierarchyInternalId)
      {
         MonitoringAnswerValidation answerValidation = new MonitoringAnswerValidation();
         var dbParams = new DbParameter[] {
            new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("brandId", brandInternalId),
            new DbIntParameter("brandHierarchyId", brandHierarchyInternalId) };

         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetBrandValidation + FilterBrandRowStatement,
            cacheCommand: true,
            parameters: dbParams))
         {
            var warnings = row.GetIntValue("WarningsSum");
            var validationWarning = (warnings > 0);
            var errors = row.GetIntValue("ErrorsSum");
            var validationError = (errors > 0);

            if (validationWarning)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Warning,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }

            if (validationError)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Error,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));

            }
         }

         return answerValidation;
      }

      /// <summary>
      /// Aggregates the flags of brand rows lying strictly below the given node in its hierarchy.
      /// </summary>
      internal MonitoringAnswerValidation GetHierarchyValidationOnBrand(int brandInternalId, int brandHierarchyInternalId)
      {
         MonitoringAnswerValidation answerValidation = new MonitoringAnswerValidation();
         var dbParams = new DbParameter[] {
            new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("brandId", brandInternalId),
            new DbIntParameter("brandHierarchyId", brandHierarchyInternalId) };

         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetBrandValidation + FilterSubbrandsStatement,
            cacheCommand: true,
            parameters: dbParams))
         {
            var warnings = row.GetIntValue("WarningsSum");
            var validationWarning = (warnings > 0);
            var errors = row.GetIntValue("ErrorsSum");
            var validationError = (errors > 0);

            if (validationWarning)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Warning,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }

            if (validationError)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Error,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }
         }

         return answerValidation;
      }

      /// <summary>
      /// Aggregates the flags of the given codelist item's rows across all questions, using an
      /// inline filter on codelist id and key.
      /// </summary>
      internal MonitoringAnswerValidation GetHierarchyValidationOnCodelist(int codelistId, int codelistItemInternalId)
      {
         MonitoringAnswerValidation answerValidation = new MonitoringAnswerValidation();
         var dbParams = new DbParameter[] {
            new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("codelistInternalId", codelistId),
            new DbIntParameter("codelistItemInternalId", codelistItemInternalId) };

         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetCodelistValidation + " and CodelistRow.CodelistID = @codelistInternalId and CodelistRow.CodelistKey = @codelistItemInternalId ", 
            cacheCommand: true,
            parameters: dbParams))
         {
            var warnings = row.GetIntValue("WarningsSum");
            var validationWarning = (warnings > 0);
            var errors = row.GetIntValue("ErrorsSum");
            var validationError = (errors > 0);

            if (validationWarning)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Warning,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }

            if (validationError)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Error,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }
         }

         return answerValidation;
      }

      /// <summary>
      /// Aggregates product answer-row flags for available products under the brand node, across
      /// all questions.
      /// </summary>
      internal MonitoringAnswerValidation GetProductValidationOnBrand(int brandInternalId, int brandHierarchyInternalId)
      {
         MonitoringAnswerValidation answerValidation = new MonitoringAnswerValidation();
         var dbParams = new DbParameter[] {
            new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("brandId", brandInternalId),
            new DbIntParameter("brandHierarchyId", brandHierarchyInternalId) };

         var statementStatus = GetProductValidationStatement + FilterProductsInBrandStatement;
         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(statementStatus,
            cacheCommand: false,
            parameters: dbParams))
         {
            var warnings = row.GetIntValue("WarningsSum");
            var validationWarning = (warnings > 0);
            var errors = row.GetIntValue("ErrorsSum");
            var validationError = (errors > 0);

            if (validationWarning)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Warning,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }

            if (validationError)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Error,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }
         }

         return answerValidation;
      }

      /// <summary>
      /// Aggregates product answer-row flags for available products whose codelist column, selected
      /// by codelistInternalId, holds codelistItemInternalId.
      /// </summary>
      internal MonitoringAnswerValidation GetProductValidationOnCodelist(int codelistInternalId, int codelistItemInternalId)
      {
         MonitoringAnswerValidation answerValidation = new MonitoringAnswerValidation();
         var dbParams = new DbParameter[] {
            new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("codelistInternalId", codelistInternalId),
            new DbIntParameter("codelistItemInternalId", codelistItemInternalId) };

         var statementStatus = GetProductValidationStatement + FilterProductsInCodelistStatement;
         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(statementStatus,
            cacheCommand: false,
            parameters: dbParams))
         {
            var warnings = row.GetIntValue("WarningsSum");
            var validationWarning = (warnings > 0);
            var errors = row.GetIntValue("ErrorsSum");
            var validationError = (errors > 0);

            if (validationWarning)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Warning,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }

            if (validationError)
            {
               answerValidation.AddFailedValidation(new MonitoringAnswerValidationResult(ValidationResultType.Error,
                                                    MonitoringAnswerValidationFailure.OneOrMoreQuestionValidationsFailed));
            }
         }

         return answerValidation;
      }

      /// <summary>
      /// Counts flagged product answer rows of the temporary answer as error rows plus warning
      /// rows, so a row with both flags counts twice. For example 3 error rows and 2 warning rows,
      /// one of them shared, give 5.
      /// </summary>
      internal int GetProductValidationCount()
      {
         int count;
         var dbParams = new DbParameter[] {
            new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId)};

         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetProductValidationStatement,
            cacheCommand: false,
            parameters: dbParams))
         {
            // Null sums, as when no available product has a flagged row, count as 0.
            var warnings = row.GetIntValue("WarningsSum").GetValueOrDefault(0);
            var errors = row.GetIntValue("ErrorsSum").GetValueOrDefault(0);

            count = warnings + errors;
         }

         return count;
      }
      /// <summary>
      /// Sums per-node failure counts for every Facings and LinearSpace question. Each per-question
      /// call recalculates the flags of every node row of that question before counting.
      /// </summary>
      internal int GetHierarchyValidationCount(MonitoringDefaultHierarchyType hierarchyType)
      {
         int count = 0;
         foreach (var question in _monitoringQuestionCollection.Value
            .Where(q => q != null &&
                       (q.DataType == MonitoringQuestionDataType.Facings ||
                        q.DataType == MonitoringQuestionDataType.LinearSpace)))
         {
            // Anything other than Brand or Category falls to the codelist branch.
            if (hierarchyType == MonitoringDefaultHierarchyType.Brand)
            {
               count += GetHierarchyValidationCountOnBrands(question);
            }
            else if (hierarchyType == MonitoringDefaultHierarchyType.Category)
            {
               count += GetHierarchyValidationCountOnCategories(question);
            }
            else
            {
               count += GetHierarchyValidationCountOnCodelist(question);
            }
         }

         return count;
      }
      /// <summary>
      /// Dispatches to the validator of the chosen hierarchy and flattens the per-node validations
      /// into one object that holds all their failures.
      /// </summary>
      private MonitoringQuestionValidation GetQuestionValidationOnHierarchyNodes(MonitoringQuestion question, MonitoringDefaultHierarchyType hierarchyType, Product product)
      {
         MonitoringQuestionValidation monitoringQuestionValidation = new MonitoringQuestionValidation();
         List<MonitoringQuestionValidation> questionValidationNodes = new List<MonitoringQuestionValidation>();

         if (hierarchyType == MonitoringDefaultHierarchyType.Brand)
         {
            questionValidationNodes = ValidateQuestionOnBrands(question, product);
         }
         else if (hierarchyType == MonitoringDefaultHierarchyType.Category)
         {
            questionValidationNodes = ValidateQuestionOnCategories(question, product);
         }
         else // Codelist hierarchy type
         {
            questionValidationNodes = ValidateQuestionOnCodelist(question, product);
         }

         foreach (var monitoringQuestionValidationOnBrand in questionValidationNodes)
         {
            foreach (var failedValidation in monitoringQuestionValidationOnBrand.FailedValidations)
            {
               monitoringQuestionValidation.AddFailedValidation(failedValidation);
            }
         }

         return monitoringQuestionValidation;
      }

      private bool ValidateValidationDefinition(
         MonitoringQuestion question,
         int? productInternalId,
         MonitoringQuestionCustomValidationDefinition monitoringQuestionCustomValidationDefinition,
         int index)
      {
         // The key mixes the validated question id with the definition index, for example question
         // 42 and third definition give Q42I2, so definitions of different questions never share a
         // cached statement.
         var questionIndex = "Q" + question.MonitoringQuestionInternalId.ToString() + "I" + index.ToString();

         // Runs on both paths, so the scratch maps never carry joins or parameters from the
         // previous definition into this one.
         ResetValidations();
         string questionValidationStatement;
         List<DbParameter> commandParams;
         if (!_questionsConditionStatement.ContainsKey(questionIndex))
         {
            questionValidationStatement = ValditationStatement;
            string whereStatement = " where AnswerRow.GuID = @guId ";
            // guId is registered before any partial, since the where clause needs it; join
            // builders then only add parameters not yet present.
            if (!_dbParamters.ContainsKey("guId"))
            {
               _dbParamters.Add("guId", new DbGuidParameter("guId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId));
            }
            var partialValidationCount = 0;
            // Each partial appends an ' and ...' condition, so all partial validations must hold
            // at once for a row to match; building them also fills _listJoinTableName and
            // _dbParamters.
            foreach (var monitoringQuestionPartialValidation in monitoringQuestionCustomValidationDefinition.PartialValidations)
            {
               whereStatement += GetConditionPartialValidation(question, 
                                                               monitoringQuestionPartialValidation, 
                                                               partialValidationCount++);
            }

            // Joins belong between the from clause and the where clause, so they are appended
            // after all partials have registered theirs.
            foreach (var joinStatement in _listJoinTableName.Values)
            {
               questionValidationStatement += joinStatement;
            }

            questionValidationStatement += whereStatement;
            questionValidationStatement += " and AnswerRow.QuestionID = @actualQuestion";
            if (!_dbParamters.ContainsKey("actualQuestion"))
            {
               _dbParamters.Add("actualQuestion", new DbIntParameter("actualQuestion", question.MonitoringQuestionInternalId));
            }
            // Two separate lists are built, so the cached one is independent of the list this call
            // goes on to extend.
            _questionsConditionStatement.Add(questionIndex, questionValidationStatement);
            commandParams = _dbParamters.Values.ToList();
            _questionsDbParameterStatement.Add(questionIndex, _dbParamters.Values.ToList());
         }
         else
         {
            questionValidationStatement = _questionsConditionStatement[questionIndex];
            // Copied because questionToUpdate and productId are added below and must not
            // accumulate in the cache.
            commandParams = _questionsDbParameterStatement[questionIndex].ToList();
         }

         // The same condition text is spliced into the update and into the exists query, so the
         // flags written and the returned result agree.
         string updateValidationProductStatament = UpdateValidationProductStatement.Replace(ValidationStatementMacro, questionValidationStatement);
         updateValidationProductStatament = updateValidationProductStatament.Replace(ValidationFieldMacro,
            monitoringQuestionCustomValidationDefinition.Type == ValidationResultType.Error ? "HasErrors" : "HasWarnings");

         var getQuestionValidationResultStatement = GetQuestionValidationResultStatement.Replace(ValidationStatementMacro, questionValidationStatement);
         // questionToUpdate scopes the update's outer where; its value equals actualQuestion, the
         // question whose rows the condition reads.
         commandParams.Add(new DbIntParameter("questionToUpdate", question.MonitoringQuestionInternalId));

         // With a product, both the update and the result query are limited to that product's row.
         if (productInternalId.HasValue)
         {
            updateValidationProductStatament += @" and TemporaryMonitoringAnswerRows.ProductID = @productId";
            getQuestionValidationResultStatement = getQuestionValidationResultStatement.Replace(ProductFilterMacro, " and AnswerRow.ProductID = @productId");

            commandParams.Add(new DbIntParameter("productId", productInternalId));
         }
         else if (monitoringQuestionCustomValidationDefinition.PartialValidations.All(partialValidation => partialValidation.Comparator != MonitoringQuestionValidationComparator.Empty))
         {
            // Without a product and with no Empty comparator, rows without an answer are excluded
            // from both statements. When a partial uses Empty, unanswered rows must stay in scope
            // for 'is null' to match, so the else branch adds no filter.
            updateValidationProductStatament += " and coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) is not null ";
            getQuestionValidationResultStatement = getQuestionValidationResultStatement.Replace(ProductFilterMacro, " and coalesce(AnswerRow.Answer, AnswerRow.AutomaticAnswer) is not null ");
         }
         else
         {
            getQuestionValidationResultStatement = getQuestionValidationResultStatement.Replace(ProductFilterMacro, string.Empty);
         }

         // The update runs before the result query; the result does not read the flags, it
         // re-evaluates the same condition.
         DatabaseContext.Current.Database.ExecuteNonQuery(updateValidationProductStatament, cacheCommand: true, parameters: commandParams.ToArray());
         return DatabaseContext.Current.Database.ExecuteScalar<bool>(getQuestionValidationResultStatement, cacheCommand: true, parameters: commandParams.ToArray());
      }

      /// <summary>
      /// Produces one ' and &lt;column&gt; &lt;comparator&gt; &lt;value&gt;' condition and
      /// registers the joins and parameters it needs. Parameter names carry the outer question id
      /// and the partial index, such as value1Q42I0, which keeps them unique inside one definition;
      /// the scratch map is cleared between definitions, so the same name can recur in another one.
      /// </summary>
      private string GetConditionPartialValidation(MonitoringQuestion question, 
                                                   MonitoringQuestionPartialValidation monitoringQuestionPartialValidation, 
                                                   int index)
      {
         // A missing or non-positive referenced question id means the partial reads the question
         // being validated.
         var questionId = monitoringQuestionPartialValidation.QuestionInternalId is null || 
                          monitoringQuestionPartialValidation.QuestionInternalId <= 0 ?
                          question.MonitoringQuestionInternalId : monitoringQuestionPartialValidation.QuestionInternalId.Value;

         MonitoringQuestionTypeParams monitoringQuestionType = GetQuestionType(monitoringQuestionPartialValidation, questionId, question);
         string columnStatement = GetColumnValueStatement(monitoringQuestionPartialValidation.Column, questionId, monitoringQuestionType);

         // Stays empty for Empty and NotEmpty, whose comparator text ' is null ' or ' is not null
         // ' needs no right-hand side.
         string columnToCompare = string.Empty;
         string value1 = monitoringQuestionPartialValidation.Value1;
         string value1ParameterName = "value1Q" + question.MonitoringQuestionInternalId.ToString() + "I" + index.ToString();
         string value2 = monitoringQuestionPartialValidation.Value2;
         string value2ParameterName = "value2Q" + question.MonitoringQuestionInternalId.ToString() + "I" + index.ToString();

         if (monitoringQuestionPartialValidation.Comparator != MonitoringQuestionValidationComparator.Empty &&
             monitoringQuestionPartialValidation.Comparator != MonitoringQuestionValidationComparator.NotEmpty)
         {
            // Comparison with another column: the right side is that column's expression, built
            // with the same type information as the left side.
            if (monitoringQuestionPartialValidation.ColumnToCompare != null)
            {
               // A missing or zero compared-to id refers to the question being validated.
               columnToCompare = GetColumnValueStatement(monitoringQuestionPartialValidation.ColumnToCompare.Value,
                  monitoringQuestionPartialValidation.QuestionComparedToInternalId is null || 
                  monitoringQuestionPartialValidation.QuestionComparedToInternalId == 0 ?
                  question.MonitoringQuestionInternalId :
                  monitoringQuestionPartialValidation.QuestionComparedToInternalId.Value,
                  monitoringQuestionType);

               if (monitoringQuestionType.Type == MonitoringQuestionDataType.Decimal ||
                   monitoringQuestionType.Type == MonitoringQuestionDataType.Integer ||
                   monitoringQuestionType.Type == MonitoringQuestionDataType.Facings ||
                   monitoringQuestionType.Type == MonitoringQuestionDataType.Date ||
                   monitoringQuestionType.Type == MonitoringQuestionDataType.Price)
               {
                  // For numeric and date types the other column is scaled by Value1, and by Value2
                  // for Between, each defaulting to 1. For example Between with 0.9 and 1.1 gives
                  // 'between (col * @v1) and (col * @v2)', a band from 90% to 110% of the other
                  // column.
                  value1 = value1 ?? "1";
                  value2 = value2 ?? "1";

                  if (monitoringQuestionPartialValidation.Comparator == MonitoringQuestionValidationComparator.Between)
                  {
                     columnToCompare =  "(" + columnToCompare + " * " + "@" + value1ParameterName + ") and (" + columnToCompare + " * " + "@" + value2ParameterName + ")";
                     // Values are parsed as decimal with the invariant culture, text that does not
                     // parse also becomes 1, and the result is passed as a double parameter.
                     var value2Decimal = decimal.TryParse(value2, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal parsedValue2) ? parsedValue2 : decimal.One;
                     _dbParamters.Add(value2ParameterName, new DbDoubleParameter(value2ParameterName, (double)value2Decimal));
                  }
                  else
                  {
                     columnToCompare = "(" + columnToCompare + " * " + "@" + value1ParameterName + ")";
                  }

                  var value1Decimal = decimal.TryParse(value1, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal parsedValue1) ? parsedValue1 : decimal.One;
                  _dbParamters.Add(value1ParameterName, new DbDoubleParameter(value1ParameterName, (double)value1Decimal));
               }
               else if (monitoringQuestionType.Type == MonitoringQuestionDataType.Text &&
                        monitoringQuestionPartialValidation.Comparator == MonitoringQuestionValidationComparator.Contains)
               {
                  // Text Contains against a column builds a like pattern from that column; the
                  // trailing 'is not null' test joins the where clause as a separate condition.
                  // Other type and comparator pairs keep the bare column expression.
                  columnToCompare = "'%' || cast(" + columnToCompare + " as varchar) || '%' and " + columnToCompare + " is not null ";
               }
            }
            else
            {
               // Comparison with constants: numeric and date types compare with parsed Value1, and
               // Value2 for Between, each becoming 1 when missing or unparseable.
               if (monitoringQuestionType.Type == MonitoringQuestionDataType.Decimal ||
                   monitoringQuestionType.Type == MonitoringQuestionDataType.Integer ||
                   monitoringQuestionType.Type == MonitoringQuestionDataType.Facings ||
                   monitoringQuestionType.Type == MonitoringQuestionDataType.Date ||
                   monitoringQuestionType.Type == MonitoringQuestionDataType.Price)
               {
                  if (monitoringQuestionPartialValidation.Comparator == MonitoringQuestionValidationComparator.Between)
                  {
                     columnToCompare = "(@" + value1ParameterName + ") and (@" + value2ParameterName + ")";
                     var value2Decimal = decimal.TryParse(value2, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal parsedValue2) ? parsedValue2 : decimal.One;
                     _dbParamters.Add(value2ParameterName, new DbDoubleParameter(value2ParameterName, (double)value2Decimal));
                  }
                  else
                  {
                     columnToCompare = "(@" + value1ParameterName + ")";
                  }

                  var value1Decimal = decimal.TryParse(value1, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal parsedValue1) ? parsedValue1 : decimal.One;
                  _dbParamters.Add(value1ParameterName, new DbDoubleParameter(value1ParameterName, (double)value1Decimal));
               }
               else if (monitoringQuestionType.Type == MonitoringQuestionDataType.Text)
               {
                  // Text is passed as a string parameter; Contains wraps it in % wildcards at
                  // execution, so 'abc' matches any answer containing abc.
                  if (monitoringQuestionPartialValidation.Comparator == MonitoringQuestionValidationComparator.Contains)
                  {
                     columnToCompare = "'%' || @" + value1ParameterName + " || '%'";
                  }
                  else
                  {
                     columnToCompare = "@" + value1ParameterName;
                  }

                  _dbParamters.Add(value1ParameterName, new DbStringParameter(value1ParameterName, value1, true));
               }
               else if (monitoringQuestionType.Type == MonitoringQuestionDataType.Logical)
               {
                  columnToCompare = "@" + value1ParameterName;
                  // Only a value that parses as the integer 1 is true: '1' gives true, while '0',
                  // '2' and 'true' give false.
                  bool booleanValue = int.TryParse(value1, out int intValue) && intValue == 1;
                  _dbParamters.Add(value1ParameterName, new DbBoolParamter(value1ParameterName, booleanValue));
               }
               else
               {
                  // Any other type, including OneFromMany, compares with Value1 as a string
                  // parameter.
                  columnToCompare = "@" + value1ParameterName;
                  _dbParamters.Add(value1ParameterName, new DbStringParameter(value1ParameterName, value1, true));
               }
            }
         }
      
         // The comparator text carries its own spaces, so the pieces join directly; a comparator
         // without a mapping contributes no text.
         return " and " + columnStatement +
                         GetComparator(monitoringQuestionPartialValidation.Comparator) +
                         columnToCompare;
      }

      /// <summary>
      /// Clears only the per-definition scratch state; the statement, parameter and type caches are
      /// kept.
      /// </summary>
      private void ResetValidations()
      {
         _listJoinTableName.Clear();
         _dbParamters.Clear();
      }

      /// <summary>
      /// Returns the SQL expression for a validation column and registers the join it reads from.
      /// Answer and LastAnswer use an alias per question, such as TemporaryMonitoringAnswerRows42,
      /// prefer the manual answer over the automatic one, and cast by type: numeric(14,4) for
      /// numbers, dates and facings, bool for logical, out-of-stock and distribution, text
      /// otherwise. A column with no case yields the literal null and adds no join.
      /// </summary>
      private string GetColumnValueStatement(MonitoringQuestionValidationColumn column, int questionId, MonitoringQuestionTypeParams monitoringQuestionTypeParams)
      {
         var columnName = "null";
         switch (column)
         {
            case MonitoringQuestionValidationColumn.Answer:
               {
                  switch (monitoringQuestionTypeParams.Type)
                  {
                     case MonitoringQuestionDataType.Decimal:
                     case MonitoringQuestionDataType.Integer:
                     case MonitoringQuestionDataType.Date:
                     case MonitoringQuestionDataType.Facings:
                        // numeric(14,4) holds up to 14 digits with 4 after the point, so numeric
                        // answers are compared as exact decimals.
                        columnName = "cast(coalesce(TemporaryMonitoringAnswerRows" + questionId.ToString() +
                           ".Answer, TemporaryMonitoringAnswerRows" + questionId.ToString() + ".AutomaticAnswer) as numeric(14,4))";
                        break;
                     case MonitoringQuestionDataType.Logical:
                     case MonitoringQuestionDataType.OutOfStock:
                     case MonitoringQuestionDataType.Distribution:
                        columnName = "cast(coalesce(TemporaryMonitoringAnswerRows" + questionId.ToString() +
                           ".Answer, TemporaryMonitoringAnswerRows" + questionId.ToString() + ".AutomaticAnswer) as bool)";
                        break;
                     default:
                        columnName = "coalesce(TemporaryMonitoringAnswerRows" + questionId.ToString() +
                           ".Answer, TemporaryMonitoringAnswerRows" + questionId.ToString() + ".AutomaticAnswer)";
                        break;
                  }

                  // The join is registered under the same alias text used in the expression above;
                  // the two must stay identical or the SQL names an unknown table.
                  SetJoinStatement(TableName.TemporaryMonitoringAnswerRows.ToString() + questionId.ToString(), questionId, monitoringQuestionTypeParams);
                  break;
               }
            case MonitoringQuestionValidationColumn.LastAnswer:
               {
                  switch (monitoringQuestionTypeParams.Type)
                  {
                     case MonitoringQuestionDataType.Decimal:
                     case MonitoringQuestionDataType.Integer:
                     case MonitoringQuestionDataType.Date:
                     case MonitoringQuestionDataType.Facings:
                        columnName = "cast(MonitoringLastAnswer" + questionId.ToString() + ".MLA_LastAnswer as numeric(14,4))";
                        break;
                     case MonitoringQuestionDataType.Logical:
                     case MonitoringQuestionDataType.OutOfStock:
                     case MonitoringQuestionDataType.Distribution:
                        columnName = "cast(MonitoringLastAnswer" + questionId.ToString() + ".MLA_LastAnswer as bool)";
                        break;
                     default:
                        columnName = "MonitoringLastAnswer" + questionId.ToString() + ".MLA_LastAnswer";
                        break;
                  }

                  SetJoinStatement(TableName.MonitoringLastAnswer.ToString() + questionId.ToString(), questionId, monitoringQuestionTypeParams);
                  break;
               }

            // Product columns read from a single left join on Product by product id, shared by all
            // Product-based partials of the definition.
            case MonitoringQuestionValidationColumn.ProductPrice:
               columnName = "Product.PRD_PRICE"; 
               SetJoinStatement(TableName.Product.ToString()); 
               break;

            case MonitoringQuestionValidationColumn.ProductPrice2:
               columnName = "Product.PRD_Price2";
               SetJoinStatement(TableName.Product.ToString());
               break;

            case MonitoringQuestionValidationColumn.ProductID:
               columnName = "Product.PRD_REALID";
               SetJoinStatement(TableName.Product.ToString());
               break;

            case MonitoringQuestionValidationColumn.ProductShortProductName:
               columnName = "Product.PRD_NAME";
               SetJoinStatement(TableName.Product.ToString());
               break;

            case MonitoringQuestionValidationColumn.ProductCategory:
               columnName = "Product.PRC_ID";
               SetJoinStatement(TableName.Product.ToString());
               break;

            // Flag columns test one bit of the product or sales-team flags and yield 1 or 0,
            // compared later as logical values.
            case MonitoringQuestionValidationColumn.ProductFractional:
               columnName = "(case when((Product.PRD_FLAGS & 64) = 64) then 1 else 0 end)";
               SetJoinStatement(TableName.Product.ToString());
               break;

            case MonitoringQuestionValidationColumn.ProductOutOfStock:
               columnName = "(case when((Product.PRD_FLAGS & 128) = 128) then 1 else 0 end)";
               SetJoinStatement(TableName.Product.ToString());
               break;

            case MonitoringQuestionValidationColumn.ProductPOS:
               columnName = "(case when((Product.PRD_FLAGS & 4) = 4) then 1 else 0 end)";
               SetJoinStatement(TableName.Product.ToString());
               break;

            case MonitoringQuestionValidationColumn.ProductHighlighted:
               columnName = "(case when((ProductST.PST_FLAGS & 16) = 16) then 1 else 0 end)";
               SetJoinStatement(TableName.ProductST.ToString());
               break;

            case MonitoringQuestionValidationColumn.ProductPromo:
               columnName = "(case when((ProductST.PST_FLAGS & 256) = 256) then 1 else 0 end)";
               SetJoinStatement(TableName.ProductST.ToString());
               break;

            case MonitoringQuestionValidationColumn.ProductService:
               columnName = "(case when((Product.PRD_FLAGS & 2048) = 2048) then 1 else 0 end)";
               SetJoinStatement(TableName.Product.ToString());
               break;

            case MonitoringQuestionValidationColumn.ProductDiscounted:
               columnName = "(case when((Product.PRD_FLAGS & 16384) = 16384) then 1 else 0 end)";
               SetJoinStatement(TableName.Product.ToString());
               break;

            case MonitoringQuestionValidationColumn.ProductCompetitive:
               columnName = "(case when((Product.PRD_FLAGS & 512) = 512) then 1 else 0 end)";
               SetJoinStatement(TableName.Product.ToString());
               break;

            case MonitoringQuestionValidationColumn.ProductVirtual:
               columnName = "(case when((Product.PRD_FLAGS & 32768) = 32768) then 1 else 0 end)";
               SetJoinStatement(TableName.Product.ToString());
               break;

            // Listing, minimum-must-list and campaign columns come from left joins, so a product
            // absent from them yields a null column, or 0 for the 'is in' tests.
            case MonitoringQuestionValidationColumn.ListingIsListed:
               columnName = "(case when(ListedProducts.ProductId is not null) then 1 else 0 end)";
               SetJoinStatement(TableName.ListedProducts.ToString());
               break;

            case MonitoringQuestionValidationColumn.ListingSuggestedPrice:
               columnName = "ListedProducts.RecommendedPrice";
               SetJoinStatement(TableName.ListedProducts.ToString());
               break;

            case MonitoringQuestionValidationColumn.ListingMinPrice:
               columnName = "ListedProducts.RecommendedPriceMin";
               SetJoinStatement(TableName.ListedProducts.ToString());
               break;

            case MonitoringQuestionValidationColumn.ListingMaxPrice:
               columnName = "ListedProducts.RecommendedPriceMax";
               SetJoinStatement(TableName.ListedProducts.ToString());
               break;

            case MonitoringQuestionValidationColumn.ListingMustList:
               columnName = "ListedProducts.MustList";
               SetJoinStatement(TableName.ListedProducts.ToString());
               break;

            case MonitoringQuestionValidationColumn.MmlIsInMml:
               columnName = "(case when(MinimumMustListProductsInternal.ProductId is not null) then 1 else 0 end)";
               SetJoinStatement(TableName.MinimumMustListProductsInternal.ToString());
               break;

            case MonitoringQuestionValidationColumn.CampaignIsInCampaign:
               columnName = "(case when(MarkActRow.PRD_ID is not null) then 1 else 0 end)";
               SetJoinStatement(TableName.MarkActRow.ToString());
               break;

            case MonitoringQuestionValidationColumn.CampaignPrice:
               columnName = "MarkActRow.MAR_RecommendedPrice";
               SetJoinStatement(TableName.MarkActRow.ToString());
               break;

            case MonitoringQuestionValidationColumn.GenInfoProduct:
            case MonitoringQuestionValidationColumn.GenInfoProductAtCustomer:
               {
                  // Without a resolved GenInfo id the column stays the literal null and no join is
                  // added.
                  if (monitoringQuestionTypeParams.GenInfoId.HasValue)
                  {
                     // The alias combines table, reference kind and GenInfo id, such as
                     // GenInfoProduct17 or GenInfoProductAtCustomer17, so different GenInfo types
                     // get separate joins.
                     var genInfoTable = TableName.GenInfo.ToString() + (column == MonitoringQuestionValidationColumn.GenInfoProduct ? GenInfoReference.Product.ToString() : GenInfoReference.ProductAtCustomer.ToString()) + monitoringQuestionTypeParams.GenInfoId;
                     switch (monitoringQuestionTypeParams.Type)
                     {
                        case MonitoringQuestionDataType.Decimal:
                        case MonitoringQuestionDataType.Integer:
                        case MonitoringQuestionDataType.Facings:
                           columnName = "cast(" + genInfoTable + ".GI_Info as numeric(14,4))";
                           break;
                        case MonitoringQuestionDataType.Logical:
                        case MonitoringQuestionDataType.OutOfStock:
                        case MonitoringQuestionDataType.Distribution:
                           columnName = "cast(" + genInfoTable + ".GI_Info as bool)";
                           break;
                        default:
                           columnName = genInfoTable + ".GI_Info";
                           break;
                     }

                     SetJoinStatement(genInfoTable, null, monitoringQuestionTypeParams);
                  }
                  break;
               }
         }

         return columnName;
      }

      /// <summary>
      /// Determines the data type that governs casting and comparison for a partial validation.
      /// Answer and LastAnswer of another question take that question's type; product, listing,
      /// minimum-must-list and campaign columns have fixed types; GenInfo columns take their type
      /// and id from GenInfoT. Any other column keeps the validated question's type.
      /// </summary>
      private MonitoringQuestionTypeParams GetQuestionType(
         MonitoringQuestionPartialValidation partialValidation, 
         int? questionId,
         MonitoringQuestion question)
      {
         var monitoringQuestionTypeParams = new MonitoringQuestionTypeParams { Type = question.DataType };
         switch (partialValidation.Column)
         {
            case MonitoringQuestionValidationColumn.Answer:
            case MonitoringQuestionValidationColumn.LastAnswer:
               // The lookup runs only when the referenced question differs from the validated one;
               // otherwise the question's own type is used.
               monitoringQuestionTypeParams.Type = questionId.HasValue && questionId != question.MonitoringQuestionInternalId ? GetMonitoringQuestionType(questionId.Value, monitoringQuestionTypeParams.Type): monitoringQuestionTypeParams.Type;
               break;

            case MonitoringQuestionValidationColumn.ProductPrice:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Decimal;
               break;

            case MonitoringQuestionValidationColumn.ProductPrice2:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Decimal;
               break;

            case MonitoringQuestionValidationColumn.ProductID:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Text;
               break;

            case MonitoringQuestionValidationColumn.ProductShortProductName:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Text;
               break;

            case MonitoringQuestionValidationColumn.ProductCategory:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Integer;
               break;

            case MonitoringQuestionValidationColumn.ProductFractional:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
               break;

            case MonitoringQuestionValidationColumn.ProductOutOfStock:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
               break;

            case MonitoringQuestionValidationColumn.ProductPOS:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
               break;

            case MonitoringQuestionValidationColumn.ProductHighlighted:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
               break;

            case MonitoringQuestionValidationColumn.ProductPromo:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
               break;

            case MonitoringQuestionValidationColumn.ProductService:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
               break;

            case MonitoringQuestionValidationColumn.ProductDiscounted:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
               break;

            case MonitoringQuestionValidationColumn.ProductCompetitive:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
               break;

            case MonitoringQuestionValidationColumn.ProductVirtual:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
               break;

            case MonitoringQuestionValidationColumn.ListingIsListed:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
               break;

            case MonitoringQuestionValidationColumn.ListingSuggestedPrice:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Decimal;
               break;

            case MonitoringQuestionValidationColumn.ListingMinPrice:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Decimal;
               break;

            case MonitoringQuestionValidationColumn.ListingMaxPrice:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Decimal;
               break;

            case MonitoringQuestionValidationColumn.ListingMustList:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
               break;

            case MonitoringQuestionValidationColumn.MmlIsInMml:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
               break;

            case MonitoringQuestionValidationColumn.CampaignIsInCampaign:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
               break;

            case MonitoringQuestionValidationColumn.CampaignPrice:
               monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Decimal;
               break;

            case MonitoringQuestionValidationColumn.GenInfoProduct:
            case MonitoringQuestionValidationColumn.GenInfoProductAtCustomer:
               // GenInfo columns replace the whole type params, including GenInfoId, which
               // GetColumnValueStatement needs to build the alias.
               monitoringQuestionTypeParams = GetGenInfoMonitoringQuestionData(partialValidation, question, monitoringQuestionTypeParams.Type);
               break;
         }

         return monitoringQuestionTypeParams;
      }

      /// <summary>
      /// Adds the join for a table alias once per definition, together with the parameters it
      /// needs; later calls for the same alias do nothing. Answer-row and last-answer aliases are
      /// matched with Contains because they carry a question-id suffix, while Product and ProductST
      /// use Equals since ProductST contains Product.
      /// </summary>
      private void SetJoinStatement(string tableName, int? questionId = null, MonitoringQuestionTypeParams monitoringQuestionTypeParams = null)
      {
         if (!_listJoinTableName.ContainsKey(tableName))
         {
            string joinStatement = null;
            string id;
            if (tableName.Contains(TableName.TemporaryMonitoringAnswerRows.ToString()))
            {
               // Each referenced question gets its own parameter questionId{n}, so joins for
               // different questions never share a value.
               id = "questionId" + questionId.ToString();
              
               // Left outer self-join on GuID and ProductID: the referenced question's answer for
               // the same product, or nulls when that product has no row for it.
               joinStatement = " left outer join TemporaryMonitoringAnswerRows as " + tableName;
               joinStatement += "     on " + tableName + ".GuID = AnswerRow.GuID";
               joinStatement += "    and " + tableName + ".ProductID = AnswerRow.ProductID";
               joinStatement += "    and " + tableName + ".QuestionID = @" + id;

               if (!_dbParamters.ContainsKey(id))
               {
                  _dbParamters.Add(id, new DbIntParameter(id, questionId));
               }
            }
            else if (tableName.Contains(TableName.MonitoringLastAnswer.ToString()))
            {
               var idQuestion = "lastQuestionId" + questionId.ToString();
               // Last answers are matched on the monitoring, user, customer and product of the
               // current answer.
               joinStatement = " left outer join MonitoringLastAnswer as " + tableName;
               joinStatement += "    on " + tableName + ".MTDR_ID = @" + idQuestion;
               joinStatement += "   and " + tableName + ".MTD_ID = @monitoringId ";
               joinStatement += "   and " + tableName + ".USR_ID = @userId ";
               joinStatement += "   and " + tableName + ".CUS_ID = @customerId ";
               joinStatement += "   and " + tableName + ".PRD_ID = AnswerRow.ProductID";

               if (!_dbParamters.ContainsKey("monitoringId"))
               {
                  _dbParamters.Add("monitoringId", new DbIntParameter("monitoringId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringId));
               }

               if (!_dbParamters.ContainsKey(idQuestion))
               {
                  _dbParamters.Add(idQuestion, new DbIntParameter(idQuestion, questionId));
               }

               if (!_dbParamters.ContainsKey("userId"))
               {
                  _dbParamters.Add("userId", new DbIntParameter("userId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.UserId));
               }

               if (!_dbParamters.ContainsKey("customerId"))
               {
                  _dbParamters.Add("customerId", new DbIntParameter("customerId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId));
               }
            }
            else if (tableName.Equals(TableName.Product.ToString()))
            {
               // Left outer join, so answer rows whose product has no Product row still evaluate,
               // with null columns.
               joinStatement = " left outer join Product\r\n                                      on Product.PRD_ID = AnswerRow.ProductID";
            }
            else if (tableName.Equals(TableName.ProductST.ToString()))
            {
               // Sales-team product data is matched on the monitoring definition's sales team and
               // the answer row's product.
               joinStatement = " left outer join ProductST\r\n                                      on ProductST.ST_ID = @salesTeamId\r\n                                     and ProductST.PRD_ID = AnswerRow.ProductID";

               if (!_dbParamters.ContainsKey("salesTeamId"))
               {
                  _dbParamters.Add("salesTeamId", new DbIntParameter("salesTeamId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId));
               }
            }
            else if (tableName.Equals(TableName.ListedProducts.ToString()))
            {
               joinStatement = @" left outer join ListedProducts
                                      on ListedProducts.CustomerId = @customerId
                                     and ListedProducts.SalesTeamId = @salesTeamId
                                     and ListedProducts.ProductId = AnswerRow.ProductID ";
               // Called when this join is first registered for a definition; because statements
               // are cached, this happens only when the statement is first built.
               _editableMonitoringAnswerStorageProxy.MonitoringAnswer.SetListedProductsForMonitorings(false);

               if (!_dbParamters.ContainsKey("customerId"))
               {
                  _dbParamters.Add("customerId", new DbIntParameter("customerId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId));
               }

               if (!_dbParamters.ContainsKey("salesTeamId"))
               {
                  _dbParamters.Add("salesTeamId", new DbIntParameter("salesTeamId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId));
               }
            }
            else if (tableName.Equals(TableName.MinimumMustListProductsInternal.ToString()))
            {
               joinStatement = @" left outer join MinimumMustListProductsInternal
                                      on MinimumMustListProductsInternal.CustomerId = @customerId
                                     and MinimumMustListProductsInternal.SalesTeamId = @salesTeamId
                                     and MinimumMustListProductsInternal.ProductId = AnswerRow.ProductID";
               // Called with the customer id when this join is first registered, before the
               // statement that reads MinimumMustListProductsInternal runs; as with listings, this
               // happens only on the first build of a cached statement.
               MinimumMustListProducts.InsertMinimumMustListProducts(_editableMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId);

               if (!_dbParamters.ContainsKey("customerId"))
               {
                  _dbParamters.Add("customerId", new DbIntParameter("customerId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId));
               }

               if (!_dbParamters.ContainsKey("salesTeamId"))
               {
                  _dbParamters.Add("salesTeamId", new DbIntParameter("salesTeamId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId));
               }
            }
            else if (tableName.Equals(TableName.MarkActRow.ToString()))
            {
               // Campaign rows are matched on the answer's campaign id and the answer row's
               // product.
               joinStatement = " left outer join MarkActRow\r\n                                      on MarkActRow.PRD_ID = AnswerRow.ProductID\r\n                                     and MarkActRow.MA_ID = @campaignId";

               if (!_dbParamters.ContainsKey("campaignId"))
               {
                  _dbParamters.Add("campaignId", new DbIntParameter("campaignId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.CampaignId));
               }
            }
            else if (tableName.Contains(TableName.GenInfo.ToString() + GenInfoReference.ProductAtCustomer.ToString()))
            {
               // This branch is tested before the GenInfoProduct one because an alias such as
               // GenInfoProductAtCustomer17 also contains GenInfoProduct. GenInfo references are
               // stored as text, so GI_Ref2 is cast to match the product and GI_Ref to match the
               // customer.
               id = "gitId" + monitoringQuestionTypeParams.GenInfoId.ToString();
               joinStatement = @" left outer join GenInfo as " + tableName + @"
                                    on " + tableName + ".GIT_ID = @" + id + @"
                                   and cast(" + tableName + ".GI_Ref2 as int) = AnswerRow.ProductId and cast(" + tableName + ".GI_Ref as int) = @customerId";

               if (!_dbParamters.ContainsKey(id))
               {
                  _dbParamters.Add(id, new DbIntParameter(id, monitoringQuestionTypeParams.GenInfoId));
               }

               if (!_dbParamters.ContainsKey("customerId"))
               {
                  _dbParamters.Add("customerId", new DbIntParameter("customerId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.Customer.CustomerInternalId));
               }
            }
            else if (tableName.Contains(TableName.GenInfo.ToString() + GenInfoReference.Product.ToString()))
            {
               // Product-level GenInfo matches GI_Ref, cast to int, against the answer row's
               // product id.
               id = "gitId" + monitoringQuestionTypeParams.GenInfoId.ToString();
               joinStatement += @" left outer join GenInfo as " + tableName + @"
                                      on " + tableName + ".GIT_ID = @" + id + @"
                                     and cast(" + tableName + ".GI_Ref as int) = AnswerRow.ProductId";

               if (!_dbParamters.ContainsKey(id))
               {
                  _dbParamters.Add(id, new DbIntParameter(id, monitoringQuestionTypeParams.GenInfoId));
               }
            }

            // Stored even when no branch matched, as null, which marks the alias as handled and
            // adds nothing when the joins are concatenated.
            _listJoinTableName.Add(tableName, joinStatement);
         }
      }

      /// <summary>
      /// Maps a comparator to SQL operator text padded with spaces. Contains maps to like, so the
      /// right side must carry the % wildcards; an unmapped value returns an empty string.
      /// </summary>
      private string GetComparator(MonitoringQuestionValidationComparator monitoringQuestionValidationComparator)
      {
         var comparator = string.Empty;
         switch (monitoringQuestionValidationComparator)
         {
            case MonitoringQuestionValidationComparator.Equals:
               comparator = " = ";
               break;
            case MonitoringQuestionValidationComparator.NotEquals:
               comparator = " <> ";
               break;
            case MonitoringQuestionValidationComparator.Contains:
               comparator = " like ";
               break;
            case MonitoringQuestionValidationComparator.GreaterThan:
               comparator = " > ";
               break;
            case MonitoringQuestionValidationComparator.GreaterThanOrEqual:
               comparator = " >= ";
               break;
            case MonitoringQuestionValidationComparator.LessThan:
               comparator = " < ";
               break;
            case MonitoringQuestionValidationComparator.LessThanOrEqual:
               comparator = " <= ";
               break;
            case MonitoringQuestionValidationComparator.Between:
               comparator = " between ";
               break;
            case MonitoringQuestionValidationComparator.Empty:
               comparator = " is null ";
               break;
            case MonitoringQuestionValidationComparator.NotEmpty:
               comparator = " is not null ";
               break;
         }

         return comparator;
      }

      /// <summary>
      /// Returns the cached type of a referenced question, otherwise reads it from MonitoringDefRow
      /// and caches it. When no row exists the default is returned and nothing is cached, so the
      /// next call queries again; a null AnsType becomes type 0.
      /// </summary>
      private MonitoringQuestionDataType GetMonitoringQuestionType(int questionInternalId, MonitoringQuestionDataType defaultMonitoringQuestionType)
      {
         var monitoringQuestionType = defaultMonitoringQuestionType;
         if (_monitoringQuestionTypes.ContainsKey(questionInternalId))
         {
            monitoringQuestionType = _monitoringQuestionTypes[questionInternalId];
         }
         else
         {
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
               MonitoringRowStatement,
               cacheCommand: true,
               parameters: new DbParameter[] { new DbIntParameter("@monitoringId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringId),
                                               new DbIntParameter("@questionId", questionInternalId) }))

            {
               // No row means the referenced question is not in this monitoring definition, so the
               // default type stands.
               if (row != null)
               {
                  monitoringQuestionType = (MonitoringQuestionDataType)(row.GetIntValue("AnsType") ?? 0);
                  _monitoringQuestionTypes.Add(questionInternalId, monitoringQuestionType);
               }
            }
         }

         return monitoringQuestionType;
      }

      /// <summary>
      /// Resolves a GenInfo column's internal id and type. An empty GenInfoId, no GenInfoT row, or
      /// a null id leave GenInfoId null and the default type, which makes the column expression
      /// null. The format's text before the first ':' selects the type, for example a format
      /// starting NUM: gives Decimal; the format is expected to contain ':', and an unknown code
      /// keeps the default type.
      /// </summary>
      private MonitoringQuestionTypeParams GetGenInfoMonitoringQuestionData(
         MonitoringQuestionPartialValidation partialValidation, 
         MonitoringQuestion question, 
         MonitoringQuestionDataType defaultMonitoringQuestionType)
      {
         var monitoringQuestionTypeParams = new MonitoringQuestionTypeParams { Type = defaultMonitoringQuestionType };
         if (!string.IsNullOrEmpty(partialValidation.GenInfoId))
         {
            // The reference table value separates customer-specific GenInfo from plain product
            // GenInfo.
            var refTab = partialValidation.Column.Equals(MonitoringQuestionValidationColumn.GenInfoProductAtCustomer) ? (int)GenInfoReference.ProductAtCustomer : (int)GenInfoReference.Product;
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
               GetGenInfoQuestionTypeStatement,
               cacheCommand: true,
               parameters: new DbParameter[] { new DbStringParameter("@gitType", partialValidation.GenInfoId, true),
                                               new DbIntParameter("@refTab", refTab) }))
            {
               if (row != null)
               {
                  monitoringQuestionTypeParams.GenInfoId = row.GetIntValue("GiInternalId");
                  if (monitoringQuestionTypeParams.GenInfoId != null)
                  {
                     var format = row.GetStringValue("Format", true);
                     var formatType = format.Substring(0, format.IndexOf(':'));
                     switch (formatType)
                     {
                        case "DAT": // Date
                           monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Date;
                           break;
                        case "NUM": // Number
                           monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Decimal;
                           break;
                        case "LOG": // Logical (Yes/ No)
                           monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Logical;
                           break;
                        case "CMB": // One from many
                           monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.OneFromMany;
                           break;
                        case "TXT": // Text
                           monitoringQuestionTypeParams.Type = MonitoringQuestionDataType.Text;
                           break;
                        default:
                           break;
                     }
                  }
               }
            }
         }

         return monitoringQuestionTypeParams;
      }

      /// <summary>
      /// Recalculates and reads back the flags of the question's brand rows. With a product, only
      /// that product's nodes and their ancestors are recalculated; without one, every row is. Each
      /// row's stored flags are then read, so nodes that were not recalculated report their earlier
      /// state.
      /// </summary>
      private List<MonitoringQuestionValidation> ValidateQuestionOnBrands(MonitoringQuestion question, Product product)
      {
         var getBadBrandsStatement = GetAllBrandsForAnswerValidation;

         List<DbParameter> listDbParameter = new List<DbParameter>
         {
            new DbGuidParameter("guId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("questionId", question.MonitoringQuestionInternalId)
         };

         // productId is added only with a product, since only the ancestor condition references
         // it.
         if (product != null)
         {
            getBadBrandsStatement = getBadBrandsStatement.Replace(OnlyProductNodesConditionMacro, 
                                                                  OnlyAncestorBrandsOfProduct);
            listDbParameter.Add(new DbIntParameter("productId", product.ProductInternalId));
         }
         else
         {
            getBadBrandsStatement = getBadBrandsStatement.Replace(OnlyProductNodesConditionMacro, " 1=1 ");
         }

         List<MonitoringQuestionValidation> listMonitoringQuestionValidationOnBrand = new List<MonitoringQuestionValidation>();
         using (var rows = DatabaseContext.Current.Database.ExecuteQuery(getBadBrandsStatement,
            cacheCommand: true,
            parameters: listDbParameter.ToArray()))
         {
            // Rows are copied into a list first, so the reader is fully consumed before the
            // updates and the further queries for each node run.
            var rowsWithRevalidation = new List<(bool toBeRevalidated, int brandId, int hierarchyId)>();
            foreach (var row in rows)
            {
               var brandId = row.GetIntValue("BrandId") ?? 0;
               var hierarchyId = row.GetIntValue("HierarchyId") ?? 0;
               var shouldRevalidate = row.GetBoolValue("ShouldBeRevalidated") ?? false;
               rowsWithRevalidation.Add(new ValueTuple<bool, int, int>(shouldRevalidate, brandId, hierarchyId));
            }

            foreach(var rowWithRevalidation in rowsWithRevalidation)
            {
               if (rowWithRevalidation.toBeRevalidated)
               {
                  // The total is computed before the update, which compares it with the node's own
                  // answer.
                  var value = GetTotalSpaceSumForBrandAsync(
                     rowWithRevalidation.brandId,
                     rowWithRevalidation.hierarchyId,
                     question.MonitoringQuestionInternalId);

                  UpdateCachedQuestionValidationOnBrand(question, 
                                                        rowWithRevalidation.brandId, 
                                                        rowWithRevalidation.hierarchyId,
                                                        value);
               }

               listMonitoringQuestionValidationOnBrand.Add(
                  GetCachedQuestionValidationOnBrand(question, 
                                                     rowWithRevalidation.brandId, 
                                                     rowWithRevalidation.hierarchyId));
            }
         }

         return listMonitoringQuestionValidationOnBrand;
      }

      /// <summary>
      /// Computes the total space below a brand node for one question, synchronously and
      /// recursively. Each direct child with an answer contributes that answer and is not descended
      /// into; an unanswered child in the same hierarchy is replaced by its own total. Products
      /// linked directly to the node are added last. For example a child answered 5, an unanswered
      /// child whose products sum to 3, and 2 on the node itself give 10.
      /// </summary>
      private decimal GetTotalSpaceSumForBrandAsync(int brandId, int hierarchyId, int questionId)
      {
         decimal result = 0;
         var listOfChildBrandsId = new List<int>();
         using (var row = DatabaseContext.Current.Database.ExecuteQuery(GetDirectChildBrandsWithAnswers,
               cacheCommand: true,
               parameters: new DbParameter[] {
                  new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
                  new DbIntParameter("questionId", questionId),
                  new DbIntParameter("brandId", brandId),
                  new DbIntParameter("brandHierarchyId", hierarchyId) }))
         {
            foreach(var item in row)
            {
               var answer = item.GetDecimalValue("Answer");
               // A null answer means the child has neither a manual nor an automatic answer, so
               // its own subtree must supply the figure.
               if (answer == null)
               {
                  var brandRowId = item.GetIntValue("BrandId");
                  // Unanswered children are collected only when they belong to the same hierarchy
                  // as the node being totalled.
                  if (item.GetIntValue("HierarchyId").Value == hierarchyId)
                  {
                     listOfChildBrandsId.Add(brandRowId.Value);
                  }
               }
               else
               {
                  result += answer.Value;
               }
            }
         }

         // Recursion into unanswered children happens after the reader is disposed, so each level
         // opens its own query.
         foreach (var childBrandId in listOfChildBrandsId)
         {
            result += GetTotalSpaceSumForBrandAsync(childBrandId, hierarchyId, questionId);
         }

         // Adds answers of products linked directly to this node, whether or not child nodes
         // exist.
         var totalSpaceSumOfProducts = DatabaseContext.Current.Database.ExecuteScalar<decimal>(BrandTotalSpaceProductSumStatement,
               cacheCommand: true,
               parameters: new DbParameter[] {
                  new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
                  new DbIntParameter("questionId", questionId),
                  new DbIntParameter("brandId", brandId),
                  new DbIntParameter("brandHierarchyId", hierarchyId) });
         return result + totalSpaceSumOfProducts;
      }

      /// <summary>
      /// Total space for a codelist item: the sum of product answers whose codelist column equals
      /// the key, with no child-node recursion.
      /// </summary>
      private decimal GetTotalSpaceSumForCodelistAsync(int codelistId, int codelistKey, int questionId)
      {
         var productCodelistColumn = ((CodelistItemId)codelistId).ToProductCodelistColumn();
         var statementTotal = CodelistTotalSpaceProductSumStatement.Replace("%PRODUCT_CODELIST_FIELD%", productCodelistColumn);

         return DatabaseContext.Current.Database.ExecuteScalar<decimal>(statementTotal,
               cacheCommand: true,
               parameters: new DbParameter[] {
                  new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
                  new DbIntParameter("questionId", questionId),
                  new DbIntParameter("codelistId", codelistId),
                  new DbIntParameter("codelistKey", codelistKey) });
      }

      /// <summary>
      /// Codelist counterpart of ValidateQuestionOnBrands; here the update and read for each row
      /// run while the row reader is still open.
      /// </summary>
      private List<MonitoringQuestionValidation> ValidateQuestionOnCodelist(MonitoringQuestion question, Product product)
      {
         var getBadCodelistsStatement = GetAllCodelistsForAnswerValidation;

         List<DbParameter> listDbParameter = new List<DbParameter>
         {
            new DbGuidParameter("guId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("questionId", question.MonitoringQuestionInternalId)
         };

         if (product != null)
         {
            getBadCodelistsStatement = getBadCodelistsStatement.Replace(OnlyProductNodesConditionMacro, OnlyAncestorCodelistOfProduct);
            listDbParameter.Add(new DbIntParameter("productId", product.ProductInternalId));
         }
         else
         {
            getBadCodelistsStatement = getBadCodelistsStatement.Replace(OnlyProductNodesConditionMacro, " 1=1 ");
         }

         List<MonitoringQuestionValidation> listMonitoringQuestionValidationOnCodelist = new List<MonitoringQuestionValidation>();
         using (var rows = DatabaseContext.Current.Database.ExecuteQuery(getBadCodelistsStatement,
            cacheCommand: true,
            parameters: listDbParameter.ToArray()))
         {
            foreach (var row in rows)
            {
               var codelistInternalId = row.GetIntValue("CodelistID");
               var codelistItemInternalId = row.GetIntValue("CodelistKey");
               // The revalidation flag and both ids are read with Value, so rows are expected to
               // carry non-null values for them.
               var shouldBeRevalidated = row.GetBoolValue("ShouldBeRevalidated").Value;
               if (shouldBeRevalidated)
               {
                  var value = GetTotalSpaceSumForCodelistAsync(
                     codelistInternalId.Value,
                     codelistItemInternalId.Value,
                     question.MonitoringQuestionInternalId);

                  UpdateCachedQuestionValidationOnCodelist(question, codelistInternalId.Value, codelistItemInternalId.Value, value);
               }

               listMonitoringQuestionValidationOnCodelist.Add(
                  GetCachedQuestionValidationOnCodelist(question, codelistInternalId.Value, codelistItemInternalId.Value));
            }
         }

         return listMonitoringQuestionValidationOnCodelist;
      }

      /// <summary>
      /// Category counterpart: with a product, only the product's category and its ancestors are
      /// recalculated, and every row's stored flags are then read back.
      /// </summary>
      private List<MonitoringQuestionValidation> ValidateQuestionOnCategories(MonitoringQuestion question, Product product)
      {
         var getBadCategoriesStatement = GetAllCategoriesForAnswerValidation;

         List<DbParameter> listDbParameter = new List<DbParameter>
         {
            new DbGuidParameter("guId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("questionId", question.MonitoringQuestionInternalId)
         };

         if (product != null)
         {
            getBadCategoriesStatement = getBadCategoriesStatement.Replace(OnlyProductNodesConditionMacro, 
                                                                          OnlyAncestorCategoriesOfProduct);
            listDbParameter.Add(new DbIntParameter("productId", product.ProductInternalId));
         }
         else
         {
            getBadCategoriesStatement = getBadCategoriesStatement.Replace(OnlyProductNodesConditionMacro, " 1=1 ");
         }

         List<MonitoringQuestionValidation> listMonitoringQuestionValidationOnCategory = new List<MonitoringQuestionValidation>();
         using (var rows = DatabaseContext.Current.Database.ExecuteQuery(getBadCategoriesStatement,
            cacheCommand: true,
            parameters: listDbParameter.ToArray()))
         {
            foreach (var row in rows)
            {
               var categoryId = row.GetIntValue("CategoryId");
               if (row.GetBoolValue("ShouldBeRevalidated").Value)
               {
                  var value = GetTotalSpaceSumForCategoryAsync(
                     categoryId.Value,
                     question.MonitoringQuestionInternalId);

                  UpdateCachedQuestionValidationOnCategory(question, categoryId.Value, value);
               }

               listMonitoringQuestionValidationOnCategory.Add(
                  GetCachedQuestionValidationOnCategory(question, categoryId.Value));
            }
         }

         return listMonitoringQuestionValidationOnCategory;
      }

      /// <summary>
      /// Same recursion as the brand total: answered subcategories contribute their answer,
      /// unanswered ones their own total, and products whose category is exactly this one are added
      /// last.
      /// </summary>
      private decimal GetTotalSpaceSumForCategoryAsync(int categoryId, int questionId)
      {
         decimal result = 0;
         var listOfChildCategoriesId = new List<int>();
         using (var row = DatabaseContext.Current.Database.ExecuteQuery(GetDirectChildCategoriesWithAnswers,
               cacheCommand: true,
               parameters: new DbParameter[] {
                  new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
                  new DbIntParameter("questionId", questionId),
                  new DbIntParameter("categoryId", categoryId) }))
         {
            foreach (var item in row)
            {
               var answer = item.GetDecimalValue("Answer");
               // An unanswered subcategory is recursed into without a hierarchy test, as
               // categories carry no separate hierarchy id.
               if (answer == null)
               {
                  var categoryRowId = item.GetIntValue("CategoryId");
                  listOfChildCategoriesId.Add(categoryRowId.Value);
               }
               else
               {
                  result += answer.Value;
               }
            }
         }

         foreach (var childCategoryId in listOfChildCategoriesId)
         {
            result += GetTotalSpaceSumForCategoryAsync(childCategoryId, questionId);
         }

         var totalSpaceSumOfProducts = DatabaseContext.Current.Database.ExecuteScalar<decimal>(CategoryTotalSpaceProductSumStatement,
               cacheCommand: true,
               parameters: new DbParameter[] {
                  new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
                  new DbIntParameter("questionId", questionId),
                  new DbIntParameter("categoryId", categoryId) });
         return result + totalSpaceSumOfProducts;
      }

      /// <summary>
      /// Clears both flags for the question, for one product when productInternalId has a value;
      /// productId is always passed but referenced only when the filter is appended.
      /// </summary>
      private void ResetQuestionValidationInTmpTable(MonitoringQuestion question, int? productInternalId)
      {
         string queryStatemnet = ResetQuestionValidationStatement;
         if (productInternalId.HasValue)
         {
            queryStatemnet += " and TemporaryMonitoringAnswerRows.ProductID = @productId ";
         }

         DatabaseContext.Current.Database.ExecuteNonQuery(queryStatemnet,
            cacheCommand: true,
            parameters: new DbParameter[] {
               new DbGuidParameter("guId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("productId", productInternalId) });
      }

      /// <summary>
      /// Checks range, decimal places and digit count for Decimal questions, and range and digit
      /// count for Integer questions; other data types are not checked here. With a product its
      /// in-memory answer is checked, otherwise every answered row of the question in the temporary
      /// table.
      /// </summary>
      private void ValidateAnswerFormat(MonitoringQuestion question, EditableMonitoringProduct monitoringProduct, MonitoringQuestionValidation monitoringQuestionValidation)
      {
         switch (question.DataType)
         {
            case MonitoringQuestionDataType.Decimal:
               if (question is DecimalMonitoringQuestion decimalMonitoringQuestion)
               {
                  if (monitoringProduct != null)
                  {
                     var value = monitoringProduct.GetAnswer(decimalMonitoringQuestion);
                     ValidateNumericAnswerFormat(decimalMonitoringQuestion, value, monitoringProduct.ProductInternalId, monitoringQuestionValidation);
                  }
                  else
                  {
                     // The rows come from the temporary table, so answers saved there but not held
                     // in memory are validated too.
                     using (var rows = DatabaseContext.Current.Database.ExecuteQuery(
                        AllMonitoringAnsweredRowsStatement,
                        cacheCommand: false,
                        parameters: new DbParameter[] {
                  new DbGuidParameter("@guId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
                  new DbIntParameter("@questionId", question.MonitoringQuestionInternalId) }))
                     {
                        foreach (var row in rows)
                        {
                           // Stored answers are text and are parsed with the invariant culture, so
                           // 3.5 is read from '3.5'; text that is not a number makes decimal.Parse
                           // throw a FormatException.
                           var stringValue = row.GetStringValue("Answer", true);
                           var value = new decimal?(decimal.Parse(stringValue, CultureInfo.InvariantCulture));
                           int productId = row.GetIntValue("ProductID") ?? 0;

                           ValidateNumericAnswerFormat(decimalMonitoringQuestion, value, productId, monitoringQuestionValidation);
                        }
                     }
                  }
               }
               break;

            case MonitoringQuestionDataType.Integer:
               if (question is IntegerMonitoringQuestion integerMonitoringQuestion)
               {
                  if (monitoringProduct != null)
                  {
                     var value = monitoringProduct.GetAnswer(integerMonitoringQuestion);
                     // The int answer is widened to decimal, keeping null as null.
                     ValidateNumericAnswerFormat(integerMonitoringQuestion, value == null ? (decimal?)null : (decimal)value.GetValueOrDefault(), monitoringProduct.ProductInternalId, monitoringQuestionValidation);
                  }
                  else
                  {
                     using (var rows = DatabaseContext.Current.Database.ExecuteQuery(
                        AllMonitoringAnsweredRowsStatement,
                        cacheCommand: false,
                        parameters: new DbParameter[] {
                  new DbGuidParameter("@guId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
                  new DbIntParameter("@questionId", question.MonitoringQuestionInternalId) }))
                     {
                        foreach (var row in rows)
                        {
                           var value = row.GetDecimalValue("Answer");
                           int productId = row.GetIntValue("ProductID") ?? 0;

                           ValidateNumericAnswerFormat(integerMonitoringQuestion, value, productId, monitoringQuestionValidation);
                        }
                     }
                  }
               }
               break;
         }
      }

      /// <summary>
      /// Each failed check adds its own Error result, so one value can add up to three. Any failure
      /// marks the product's answer row with HasErrors, inserting the row when the temporary
      /// storage asks for it.
      /// </summary>
      private void ValidateNumericAnswerFormat(
         MonitoringQuestion monitoringQuestion,
         decimal? value,
         int productInternalId,
         MonitoringQuestionValidation monitoringQuestionValidation)
      {
         bool invalidFormat = false;

         DecimalMonitoringQuestion decimalMonitoringQuestion = monitoringQuestion as DecimalMonitoringQuestion;
         IntegerMonitoringQuestion integerMonitoringQuestion = monitoringQuestion as IntegerMonitoringQuestion;

         // The range check applies to both question kinds.
         if ((decimalMonitoringQuestion != null && !decimalMonitoringQuestion.HasAnswerValidRange(value)) ||
             (integerMonitoringQuestion != null && !integerMonitoringQuestion.HasAnswerValidRange(value)))
         {
            MonitoringQuestionValidationResult monitoringQuestionValidationResult =
               new MonitoringQuestionValidationResult(ValidationResultType.Error,
               MonitoringQuestionValidationFailure.NumericAnswerNotValidRange,
               string.Empty,
               new List<MonitoringQuestionPartialValidation>());

            monitoringQuestionValidation.AddFailedValidation(monitoringQuestionValidationResult);
            invalidFormat = true;
         }

         // Decimal places are checked only for decimal questions.
         if (decimalMonitoringQuestion != null && !decimalMonitoringQuestion.HasValidDecimalPlaces(value))
         {
            MonitoringQuestionValidationResult monitoringQuestionValidationResult =
               new MonitoringQuestionValidationResult(ValidationResultType.Error,
                  MonitoringQuestionValidationFailure.NumericAnswerNotValidDecimalPlaces,
                  string.Empty,
                  new List<MonitoringQuestionPartialValidation>());

            monitoringQuestionValidation.AddFailedValidation(monitoringQuestionValidationResult);
            invalidFormat = true;
         }

         if ((decimalMonitoringQuestion != null && !decimalMonitoringQuestion.HasValidNumbeOfDigits(value)) ||
             (integerMonitoringQuestion != null && !integerMonitoringQuestion.HasValidNumbeOfDigits(value)))
         {
            MonitoringQuestionValidationResult monitoringQuestionValidationResult =
               new MonitoringQuestionValidationResult(ValidationResultType.Error,
                  MonitoringQuestionValidationFailure.NumericAnswerNotValidNumbeOfDigits,
                  string.Empty,
                  new List<MonitoringQuestionPartialValidation>());

            monitoringQuestionValidation.AddFailedValidation(monitoringQuestionValidationResult);
            invalidFormat = true;
         }

         // The row is flagged once even when several checks failed.
         if (invalidFormat)
         {
            UpdateErrorsValidationProduct(
               _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId,
               _editableMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringId,
               monitoringQuestion.MonitoringQuestionInternalId,
               productInternalId,
               hasErrors: true);
         }
      }

      /// <summary>
      /// For a mandatory question, adds one MandatoryQuestionNotAnswered error per product for
      /// which the question is available but unanswered, and flags those rows. Non-mandatory
      /// questions add nothing.
      /// </summary>
      private void ValidateQuestionMandatoriness(MonitoringQuestion question, EditableMonitoringProduct monitoringProduct, MonitoringQuestionValidation monitoringQuestionValidation)
      {
         if (question.IsMandatory)
         {
            if (monitoringProduct != null)
            {
               // Availability uses the question's condition, so a question hidden for this product
               // cannot count as missing.
               if (_editableMonitoringAnswerStorageProxy.GetQuestionIsAvailableForMonitoringProduct(question.MonitoringQuestionInternalId, question.Condition, monitoringProduct.ProductInternalId) &&
                   !monitoringProduct.HasManualAnswer(question) &&
                   !monitoringProduct.HasAutomaticAnswer(question))
               {
                  MonitoringQuestionValidationResult monitoringQuestionValidationResult =
                     new MonitoringQuestionValidationResult(ValidationResultType.Error,
                        MonitoringQuestionValidationFailure.MandatoryQuestionNotAnswered,
                        string.Empty,
                        new List<MonitoringQuestionPartialValidation>());

                  monitoringQuestionValidation.AddFailedValidation(monitoringQuestionValidationResult);

                  UpdateErrorsValidationProduct(
                     _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId,
                     _editableMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringId,
                     question.MonitoringQuestionInternalId,
                     monitoringProduct.ProductInternalId,
                     hasErrors: true);
               }
            }
            else
            {
               // Collected ids are flagged after the reader is disposed, all in one transaction.
               List<int> productIdsRowWithErrorsInTmpTable = new List<int>();
               using (var rows = DatabaseContext.Current.Database.ExecuteQuery(
                  AllAnswersForQuestionAndAvailableProductsStatement,
                  cacheCommand: true,
                  parameters: new DbParameter[] {
                     new DbIntParameter("@questionId", question.MonitoringQuestionInternalId),
                     new DbGuidParameter("@guId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId) }))
               {
                  // Availability for all products is fetched once with a null id list and then
                  // tested per row.
                  List<int> productIdsQuestionAvailableForMonitoring =
                     _editableMonitoringAnswerStorageProxy.GetQuestionIsAvailableForMonitoringProducts(
                        question.MonitoringQuestionInternalId, 
                        question.Condition,
                        productInternalIds: null);

                  foreach (var row in rows)
                  {
                     var productId = row.GetIntValue("ProductID") ?? 0;
                     // An empty string counts as unanswered, like the null produced by the outer
                     // join.
                     var isAnswered = !string.IsNullOrEmpty(row.GetStringValue("Answer", true));

                     if (productIdsQuestionAvailableForMonitoring.Contains(productId) && !isAnswered)
                     {
                        MonitoringQuestionValidationResult monitoringQuestionValidationResult =
                           new MonitoringQuestionValidationResult(ValidationResultType.Error,
                              MonitoringQuestionValidationFailure.MandatoryQuestionNotAnswered,
                              string.Empty,
                              new List<MonitoringQuestionPartialValidation>());

                        monitoringQuestionValidation.AddFailedValidation(monitoringQuestionValidationResult);

                        productIdsRowWithErrorsInTmpTable.Add(productId);
                     }
                  }
               }

               UpdateErrorsValidationProducts(
                  _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId,
                  _editableMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringId,
                  question.MonitoringQuestionInternalId,
                  productIdsRowWithErrorsInTmpTable,
                  hasErrors: true);
            }
         }
      }
      /// <summary>
      /// Marks one product's answer row with the error flag. When CheckIfAnswerRowShouldBeAdded
      /// returns true, a row is inserted with HasWarnings false, plus target description and value
      /// taken from the highest-valued facings target of the product, provided the question's
      /// answer type is Facings; otherwise those scalar subqueries find no row and store null. An
      /// existing row is updated by OR-ing HasErrors.
      /// </summary>
      private void UpdateErrorsValidationProduct(Guid temporaryAnswerInternalId, int monitoringId, int monitoringQuestionInternalId, int productInternalId, bool hasErrors)
      {
         if (_editableMonitoringAnswerStorageProxy.MonitoringAnswerTemporaryStorage.CheckIfAnswerRowShouldBeAdded(
            temporaryAnswerInternalId,
            monitoringQuestionInternalId,
            productInternalId))
         {
            // Converts the facings target type to the identifier stored in
            // TemporaryMonitoringTargets.Type for the @MtFacings comparison.
            MonitoringTargetTypeToDbValueConvertor monitoringTargetTypeToDbValueConvertor = new MonitoringTargetTypeToDbValueConvertor();
            // insert basic
            DatabaseContext.Current.Database.ExecuteNonQuery(@"
         insert into TemporaryMonitoringAnswerRows(
         GuID,
         QuestionID,
         ProductID,
         HasErrors,
         HasWarnings,
         TargetDescription,
         TargetValue
         )
         values(
         @guId,
         @questionId,
         @productId,
         @hasErrors,
         @hasWarnings,
         (
         select TemporaryMonitoringTargets.Description
           from TemporaryMonitoringTargets
                join MonitoringTargetValuePRD
                  on MonitoringTargetValuePRD.MT_ID = TemporaryMonitoringTargets.MonitoringTargetId
                 and MonitoringTargetValuePRD.PRD_ID = @productId
          where TemporaryMonitoringTargets.GuID = @guId
            and TemporaryMonitoringTargets.Type = @MtFacings
            and exists (select 1
                          from MonitoringDefRow
                         where MonitoringDefRow.MTD_ID = @monitoringId
                           and MonitoringDefRow.MTDR_ID = @questionId
                           and MonitoringDefRow.MTDR_AnsType = @QFacings)
          order by MonitoringTargetValuePRD.MTTVPRD_TargetValue desc limit 1),
         (
         select MonitoringTargetValuePRD.MTTVPRD_TargetValue
           from TemporaryMonitoringTargets
                join MonitoringTargetValuePRD
                  on MonitoringTargetValuePRD.MT_ID = TemporaryMonitoringTargets.MonitoringTargetId
                 and MonitoringTargetValuePRD.PRD_ID = @productId
          where TemporaryMonitoringTargets.GuID = @guId
            and TemporaryMonitoringTargets.Type = @MtFacings
            and exists (select 1
                          from MonitoringDefRow
                         where MonitoringDefRow.MTD_ID = @monitoringId
                           and MonitoringDefRow.MTDR_ID = @questionId
                           and MonitoringDefRow.MTDR_AnsType = @QFacings)
          order by MonitoringTargetValuePRD.MTTVPRD_TargetValue desc limit 1))",
               cacheCommand: true,
               parameters: new DbParameter[] {
               new DbGuidParameter("@guId", temporaryAnswerInternalId),
               new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
               new DbStringParameter("@MtFacings", monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings), true),
               new DbIntParameter("@monitoringId", monitoringId),
               new DbIntParameter("@questionId", monitoringQuestionInternalId),
               new DbIntParameter("@productId", productInternalId),
               new DbBoolParamter("hasErrors", hasErrors),
               new DbBoolParamter("hasWarnings", false)});

         }
         else
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateErrorsValidationProductStatement,
            cacheCommand: true,
            parameters: new DbParameter[] {
               new DbBoolParamter("hasErrors", hasErrors),
               new DbGuidParameter("@guId", temporaryAnswerInternalId),
               new DbIntParameter("@questionId", monitoringQuestionInternalId),
               new DbIntParameter("@productId", productInternalId) });
         }
      }

      /// <summary>
      /// Flags several products inside one transaction, each through the insert-or-update logic of
      /// UpdateErrorsValidationProduct; an empty list runs an empty transaction body.
      /// </summary>
      private void UpdateErrorsValidationProducts(Guid temporaryAnswerInternalId, int monitoringId, int monitoringQuestionInternalId, IEnumerable<int> productInternalIds, bool hasErrors)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {
            foreach (var productInternalId in productInternalIds)
            {
               UpdateErrorsValidationProduct(temporaryAnswerInternalId, monitoringId, monitoringQuestionInternalId, productInternalId, hasErrors);
            }
         });
      }

      /// <summary>
      /// Recalculates every brand row of the question and sums the per-node failure counts; the
      /// revalidation condition becomes 1=1, so no row is skipped.
      /// </summary>
      private int GetHierarchyValidationCountOnBrands(MonitoringQuestion question)
      {
         int count = 0;
         var getBadBrandsStatement = GetAllBrandsForAnswerValidation.Replace(OnlyProductNodesConditionMacro, " 1=1 ");

         using (var rows = DatabaseContext.Current.Database.ExecuteQuery(getBadBrandsStatement,
           cacheCommand: true,
           parameters: new DbParameter[] {
                 new DbGuidParameter("guId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
                 new DbIntParameter("questionId", question.MonitoringQuestionInternalId) }))
         {

            foreach (var row in rows)
            {
               var brandId = row.GetIntValue("BrandId") ?? 0;
               var hierarchyId = row.GetIntValue("HierarchyId") ?? 0;
               var shouldRevalidate = row.GetBoolValue("ShouldBeRevalidated") ?? false;

               if (shouldRevalidate)
               {
                  var value = GetTotalSpaceSumForBrandAsync(brandId,
                                                            hierarchyId,
                                                            question.MonitoringQuestionInternalId);

                  UpdateCachedQuestionValidationOnBrand(question,
                                                        brandId,
                                                        hierarchyId,
                                                        value);
               }

               count += GetCachedQuestionValidationCountOnBrand(question,
                                                               brandId,
                                                               hierarchyId);
            }
         }

         return count;
      }

      /// <summary>
      /// Failure count of one brand node: warning sum plus error sum of its rows for the question,
      /// so a row with both flags counts 2. Other data types give 0.
      /// </summary>
      private int GetCachedQuestionValidationCountOnBrand(
         MonitoringQuestion question,
         int brandInternalId,
         int brandHierarchyId)
      {
         int count = 0;
         if (question.DataType == MonitoringQuestionDataType.Facings ||
             question.DataType == MonitoringQuestionDataType.LinearSpace)
         {
            var dbParams = new DbParameter[] {
               new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("brandId", brandInternalId),
               new DbIntParameter("brandHierarchyId", brandHierarchyId) };

            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetBrandValidation + FilterBrandRowQuestionStatement,
               cacheCommand: false,
               parameters: dbParams))
            {
               if (row != null)
               {
                  var warnings = row.GetIntValue("WarningsSum").GetValueOrDefault(0);
                  var errors = row.GetIntValue("ErrorsSum").GetValueOrDefault(0);

                  count = warnings + errors;
               }
            }
         }

         return count;
      }

      /// <summary>
      /// Category counterpart: recalculates every category row of the question and adds up the
      /// per-node counts.
      /// </summary>
      private int GetHierarchyValidationCountOnCategories(MonitoringQuestion question)
      {
         int count = 0;
         var getBadCategoriesStatement = GetAllCategoriesForAnswerValidation.Replace(OnlyProductNodesConditionMacro, " 1=1 ");

         using (var rows = DatabaseContext.Current.Database.ExecuteQuery(getBadCategoriesStatement,
           cacheCommand: true,
           parameters: new DbParameter[] {
                 new DbGuidParameter("guId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
                 new DbIntParameter("questionId", question.MonitoringQuestionInternalId) }))
         {
            foreach (var row in rows)
            {
               var categoryId = row.GetIntValue("CategoryId") ?? 0;

               // GetValueOrDefault treats a null revalidation flag as false, and a null id has
               // already become 0.
               if (row.GetBoolValue("ShouldBeRevalidated").GetValueOrDefault())
               {
                  var value = GetTotalSpaceSumForCategoryAsync(categoryId,
                                                            question.MonitoringQuestionInternalId);

                  UpdateCachedQuestionValidationOnCategory(question,
                                                           categoryId,
                                                           value);
               }

               count += GetCachedQuestionValidationCountOnCategory(question,
                                                                  categoryId);
            }
         }

         return count;
      }

      /// <summary>
      /// Category node count, computed the same way as the brand one.
      /// </summary>
      private int GetCachedQuestionValidationCountOnCategory(
         MonitoringQuestion question,
         int categoryInternalId)
      {
         int count = 0;
         if (question.DataType == MonitoringQuestionDataType.Facings ||
             question.DataType == MonitoringQuestionDataType.LinearSpace)
         {
            var dbParams = new DbParameter[] {
               new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("categoryId", categoryInternalId) };

            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetCategoryValidation + FilterCategoryRowQuestionStatement, 
               cacheCommand: true,
               parameters: dbParams))
            {
               if (row != null)
               {
                  var warnings = row.GetIntValue("WarningsSum").GetValueOrDefault(0);
                  var errors = row.GetIntValue("ErrorsSum").GetValueOrDefault(0);

                  count = warnings + errors;
               }
            }
         }

         return count;
      }

      /// <summary>
      /// Codelist counterpart: recalculates every classification row of the question and adds up
      /// the per-node counts; null ids become 0.
      /// </summary>
      private int GetHierarchyValidationCountOnCodelist(MonitoringQuestion question)
      {
         int count = 0;
         var getBadCodelistsStatement = GetAllCodelistsForAnswerValidation.Replace(OnlyProductNodesConditionMacro, " 1=1 ");

         using (var rows = DatabaseContext.Current.Database.ExecuteQuery(getBadCodelistsStatement,
           cacheCommand: true,
           parameters: new DbParameter[] {
                 new DbGuidParameter("guId", _editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
                 new DbIntParameter("questionId", question.MonitoringQuestionInternalId) }))
         {
            foreach (var row in rows)
            {
               var codelistInternalId = row.GetIntValue("CodelistID") ?? 0;
               var codelistItemInternalId = row.GetIntValue("CodelistKey") ?? 0;

               if (row.GetBoolValue("ShouldBeRevalidated").GetValueOrDefault())
               {
                  var value = GetTotalSpaceSumForCodelistAsync(
                     codelistInternalId,
                     codelistItemInternalId,
                     question.MonitoringQuestionInternalId);

                  UpdateCachedQuestionValidationOnCodelist(question,
                                                           codelistInternalId,
                                                           codelistItemInternalId, 
                                                           value);
               }

               count += GetCachedQuestionValidationCountOnCodelist(question,
                                                                   codelistInternalId,
                                                                   codelistItemInternalId);
            }
         }

         return count;
      }

      /// <summary>
      /// Codelist node count: warning sum plus error sum for one codelist item of the question, 0
      /// for other data types.
      /// </summary>
      private int GetCachedQuestionValidationCountOnCodelist(
         MonitoringQuestion question,
         int codelistInternalId,
         int codelistItemInternalId)
      {
         int count = 0;
         if (question.DataType == MonitoringQuestionDataType.Facings ||
             question.DataType == MonitoringQuestionDataType.LinearSpace)
         {
            var dbParams = new DbParameter[] {
               new DbGuidParameter("guId",_editableMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("codelistInternalId", codelistInternalId),
               new DbIntParameter("codelistItemInternalId", codelistItemInternalId) };

            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetCodelistValidation + FilterCodelistRowQuestionStatement, 
               cacheCommand: false,
               parameters: dbParams))
            {
               if (row != null)
               {
                  var warnings = row.GetIntValue("WarningsSum").GetValueOrDefault(0);
                  var errors = row.GetIntValue("ErrorsSum").GetValueOrDefault(0);

                  count = warnings + errors;
               }
            }
         }

         return count;
      }
   }
}
